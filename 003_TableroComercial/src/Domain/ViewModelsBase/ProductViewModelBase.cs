/*
 * Collects the cell arrays for a product's inventory and history exports, and sends the inventory
 * result to the JSON export. CreatePrintProductInventory reads the product's movements sorted by
 * date. A movement that passes EvaluateMes, or whose warehouse record is missing, adds an 11-cell
 * row to ListOfArraysRows plus complement and lot rows; any other movement adds summary rows to
 * ArrayDataInventory. CreatePrintProductHistory turns history records into heading and detail row
 * pairs filtered by ModePrintProduct. AcceptButton runs the inventory build and packs its lists
 * with fixed header lists into one object for PrintProduct.ExportJson. The methods shown only
 * append to the shared lists, so each run adds to whatever earlier runs left in them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Domain.Helpers;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Inventory.InventoryReport;
using Microsoft.Office.Interop.Excel;
using System.Threading.Tasks;
using System.Windows.Controls;
using Tablero_Comercial.Model;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;
using System.Dynamic;
using System.Windows;

namespace Tablero_Comercial.Domain.ViewModelsBase
{
    abstract partial class ProductViewModelBase
    {
        #region Worksheets of the export
        /// <summary>
        /// Sheets of the report being exported, each with its rows, columns and style coordinates;
        /// the last one receives the rows being written.
        /// </summary>
        protected List<WorksheetProperties> WSpList = new List<WorksheetProperties>();

        /// <summary>
        /// First row of the values of a sheet: the heading takes rows 1 to 5, the column bands row
        /// 6 and the column titles row 7.
        /// </summary>
        protected int RowInitialValues { get; } = 8;

        /// <summary>
        /// Times each step of the export, reported on the console.
        /// </summary>
        protected System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Parallelism of the styling: the share of processors of the preferences, stopped by the
        /// cancel of the run.
        /// </summary>
        protected ParallelOptions options
        {
            // Every read calls the helper again and attaches the global token to the options it
            // returns, so a cancel of CancelTokenGlobal reaches every loop that reads this
            // property.
            get
            {
                ParallelOptions parallelOptions = UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor();
                parallelOptions.CancellationToken = CancelTokenGlobal.Token;
                return parallelOptions;
            }
        }
        #endregion

        #region PrintProductInventory
        /// <summary>
        /// Returns (ArrayDataInventory, ListOfArraysRows) once all movements are processed. Item1
        /// is null when the query returns null or an exception is caught. Lot and complement rows
        /// go only to ListOfArraysLot and ListOfArraysComplements, which AcceptButton reads
        /// directly.
        /// </summary>
        protected async Task<(List<object[]>, List<object[]>)> CreatePrintProductInventory()
        {
            // Holds the message of the per-row warehouse query; the value "No Existe Registro"
            // sends a row to the detail branch even when EvaluateMes rejects it.
            var meserec = "";

            // Name of the last product whose heading rows went into ArrayDataInventory; the
            // heading is written again only when the name changes from one summary row to the
            // next.
            var namePage = "";
            //Obtiene los datos de la consulta inventario
            var productInventoryList = await ProductModel.ProductInventory(ProductPrintItem);
            // The inventory query is awaited before this try, so a failure there reaches the
            // caller instead of being logged here.
            try
            {
                if (productInventoryList != null)
                {
                    //Ordena la lista por fecha
                    productInventoryList = productInventoryList.OrderBy(x => x.DateOfMoviment).ToList();
                    //Obtiene la informacion de las columnas que estaran visibles
                    var controllerColumnVisible = ControllerOfColumnsVisible(productInventoryList);
                    // False until the first detail row is written, so CreatePageLot runs before
                    // every detail row except the first.
                    bool createNextSheet = false;
                    foreach (var row in productInventoryList)
                    {
                        // One awaited warehouse query per movement, so the run takes one round
                        // trip per row.
                        meserec = (await ProductModel.ProductDataWareHouse(ProductPrintItem.CodeProduct, row.WareHouseCode)).Message;
                        if (EvaluateMes(row, ModePrint.Individually) || meserec == "No Existe Registro")
                        {
                            //Transforma la columna tipo movimiento a texto
                            var movement = TransformColumnToTextPrint(row.TypeMovement);

                            // Detail row layout: code, name, warehouse code, warehouse name,
                            // initial stock with unit, movement text, quantity, date, initial
                            // cost, amount, control type. The later search rows extend this layout
                            // to 16 cells.
                            this.ListOfArraysRows.Add(new object[] { UtilitiesForExcel.NormaliceTextCodesForExcel(row.ProductCode),
                                row.ProductName, UtilitiesForExcel.NormaliceTextCodesForExcel(row.WareHouseCode), row.WareHouseName,
                                $"{row.InitialExistence} {row.Abbreviation}", movement, row.Quantity, row.DateOfMoviment,
                                row.InitialCost, row.Amount, row.ExistenceControl});

                            #region Controll columns
                            // CreatePageLot is empty in this class, so this call has an effect
                            // only in an override.
                            if (createNextSheet && controllerColumnVisible.Item1)
                            {
                                CreatePageLot();
                            }

                            createNextSheet = true;
                            //Pagina Ingresos
                            if (movement == "Ingreso")
                            {
                                // Keeps the movement under its own name for the route loop that
                                // follows.
                                var itemRow = row;
                                // Loads the income routes for the product's date range in this
                                // movement's warehouse. The same query runs again for every income
                                // row.
                                var dataSortIncomeInventory = await ProductModel.ProductDataIncomeInventory(ProductPrintItem.CodeProduct,
                                    ProductPrintItem.InitialDate, ProductPrintItem.FinishDate, row.WareHouseCode);
                                if (dataSortIncomeInventory != null)
                                {
                                    //Ordena la lista



                                    dataSortIncomeInventory = dataSortIncomeInventory.OrderBy(x => x.OrigenDocument).ToList();
                                    // A route belongs to this movement only when its operation
                                    // equals the movement's origin folio and its origin document
                                    // matches.
                                    foreach (var route in dataSortIncomeInventory)
                                    {
                                        if (route.Operacion == itemRow.FolioOrigenDocument && route.OrigenDocument == itemRow.OrigenDocument)
                                        {
                                            // Route complement row with 17 cells. It leaves the
                                            // first cell empty where the fallback rows put the
                                            // product code, and takes sector, route and date from
                                            // the route.
                                            this.ListOfArraysComplements.Add(new object[] { "", route.OrigenDocument, itemRow.SerieMoviment,
                                            itemRow.FolioOrigenDocument, route.Sector, route.Ruta, route.Fecha, itemRow.Charact1, itemRow.Charact2,  itemRow.Charact3,  itemRow.NoLote,  itemRow.FechaExpiracion,  itemRow.Serie,
                                            itemRow.Pedimento, itemRow.FechaPedimento, itemRow.Aduana, itemRow.ClaveSAT });

                                            // When the visibility flag is set, each matching route
                                            // of a non-controllable income row adds a lot row with
                                            // raw dates; a controllable one gets its lot row only
                                            // from the block further down.
                                            if (controllerColumnVisible.Item1 && itemRow.ExistenceControl == "NO CONTROLABLE")
                                            {
                                                this.ListOfArraysLot.Add(new object[] { "", "", $"{itemRow.InitialExistence} {itemRow.Abbreviation}", itemRow.Quantity, itemRow.DateOfMoviment, itemRow.NoLote, itemRow.FechaExpiracion,
                                    itemRow.Pedimento, itemRow.FechaPedimento });
                                            }

                                        }

                                    }
                                }
                                // The fallback row is added only when there are no routes at all.
                                // If routes exist but none match, this movement adds no complement
                                // row, so the complement list can be shorter than the detail rows.
                                if(dataSortIncomeInventory == null || dataSortIncomeInventory.Count == 0)
                                {
                                    this.ListOfArraysComplements.Add(new object[] { row.ProductCode, row.OrigenDocument, row.SerieMoviment,
                                            row.FolioOrigenDocument, "", "", "", row.Charact1, row.Charact2,  row.Charact3,  row.NoLote,  row.FechaExpiracion,  row.Serie,
                                            row.Pedimento, row.FechaPedimento, "", "" });
                                }
                            }
                            else
                            {
                                // Every non-income movement, including one whose type maps to an
                                // empty string, gets a fallback complement row without route data.
                                this.ListOfArraysComplements.Add(new object[] { row.ProductCode, row.OrigenDocument, row.SerieMoviment,
                                        row.FolioOrigenDocument, "", "", "", row.Charact1, row.Charact2,  row.Charact3,  row.NoLote,  row.FechaExpiracion,  row.Serie,
                                        row.Pedimento, row.FechaPedimento, "", "" });
                            }
                            #endregion

                            // Controllable income rows get one lot row each. Their dates are
                            // written as Excel formulas: the "yyyy,MM,dd" format turns a date into
                            // =DATE(year,month,day) with zero-padded month and day.
                            if (controllerColumnVisible.Item1 && movement == "Ingreso" && row.ExistenceControl != "NO CONTROLABLE")
                            {
                                this.ListOfArraysLot.Add(new object[] { "", "", $"{row.InitialExistence} {row.Abbreviation}", row.Quantity, row.DateOfMoviment, row.NoLote, $"=DATE({row.FechaExpiracion:yyyy,MM,dd})",
                            row.Pedimento, $"=DATE({row.FechaPedimento:yyyy,MM,dd})"});
                            }
                        }
                        else
                        {
                            // Summary branch for movements that neither pass EvaluateMes nor lack
                            // a warehouse record.
                            if (namePage != row.ProductName)
                            {
                                namePage = row.ProductName;
                                this.ArrayDataInventory.Add(new object[] { "Producto", $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row.ProductCode)}", "", "", "", "" });
                                this.ArrayDataInventory.Add(new object[] { "Nombre", $"{row.ProductName}", "", "", "", "" });
                                // Column heading of the summary block, with 11 cells matching the
                                // value rows below it.
                                this.ArrayDataInventory.Add(new object[] { "Códido", "Descripción", "Abr", "Existencias Iniciales", "Entradas", "Salidas", "Total", "Costo Inicial" , "Cargos",  "Precio",  "Importe Total"});
                            }

                            // Type 1 puts the quantity under Entradas and type 2 under Salidas,
                            // and Total adds or subtracts it. For example, initial 10 with a type
                            // 2 movement of 3 gives Entradas 0, Salidas 3 and Total 7. Any other
                            // type leaves Total at the initial value. Costs follow the same rule
                            // using Amount.
                            this.ArrayDataInventory.Add(new object[] { row.WareHouseCode, row.WareHouseName, row.Abbreviation, row.InitialExistence, (row.TypeMovement == 1 ? row.Quantity : 0),
                                (row.TypeMovement == 2 ? row.Quantity : 0), row.InitialExistence + (row.TypeMovement == 1 ? row.Quantity : (row.TypeMovement == 2 ? -row.Quantity : 0)), row.InitialCost,
                                (row.TypeMovement == 1 ? row.Amount : 0), (row.TypeMovement == 2 ? row.Amount : 0), (row.InitialCost + (row.TypeMovement == 1 ? row.Amount : (row.TypeMovement == 2 ? -row.Amount : 0)))});


                        }
                        // Search mode looks at every type 1 movement, whether or not it was
                        // written above.
                        if (ProductPrintItem.DetailInventory == DetailInventory.Search && row.TypeMovement == 1)
                        {
                            var ItemRow = row;
                            // The same income route query runs once more for this movement.
                            var dataSortIncomeInventory = await ProductModel.ProductDataIncomeInventory(ProductPrintItem.CodeProduct,
                                    ProductPrintItem.InitialDate, ProductPrintItem.FinishDate, row.WareHouseCode);

                            //Ordena la lista
                            if (dataSortIncomeInventory != null)
                            {
                                dataSortIncomeInventory = dataSortIncomeInventory.OrderBy(x => x.OrigenDocument).ToList();

                                foreach (var route in dataSortIncomeInventory)
                                {
                                    // Only routes that are not this movement's own operation are
                                    // candidates for a created row.
                                    if (route.Operacion != ItemRow.FolioOrigenDocument || route.OrigenDocument != ItemRow.OrigenDocument)
                                    {
                                        // Set when an existing search row already covers this
                                        // route; it is reset for each route.
                                        bool exist = false;
                                        foreach (var page in this.ListOfArraysRows)
                                        {
                                            // Only the 16-cell search rows carry a route: its
                                            // operation at 12, origin document at 13 and creating
                                            // warehouse at 14; the 11-cell rows are skipped.
                                            if (page.Length > 15 && (page[0].ToString() == Controller.FolioSearch || page[2].ToString() == "traspaso") && page[12].ToString() == route.Operacion && page[13].ToString() == route.OrigenDocument)
                                            {
                                                // A transfer row already written as an exit counts
                                                // as covering the route.
                                                if (page[2].ToString() == "traspaso" && page[6].ToString() == "Egreso")
                                                {
                                                    exist = true;
                                                }
                                                // A row for the same warehouse name and origin
                                                // document also counts as covering it.
                                                if (page[14].ToString() == row.WareHouseName && route.OrigenDocument == row.OrigenDocument)
                                                {
                                                    exist = true;
                                                }

                                            }
                                        }
                                        if (!exist)
                                        {
                                            // Appends a 16-cell row marked "SE CREO CON BUSQUEDA"
                                            // in cell 11. Rows added here are scanned again for
                                            // later routes and movements, so they take part in the
                                            // duplicate check.
                                            this.ListOfArraysRows.Add(new object[] { UtilitiesForExcel.NormaliceTextCodesForExcel(row.ProductCode), row.ProductName, UtilitiesForExcel.NormaliceTextCodesForExcel(route.WareHouseCode), route.WareHouseName,
                                       "", "", route.QuantityA, route.Fecha, "", route.AmountD, "", "SE CREO CON BUSQUEDA", route.Operacion, route.OrigenDocument, row.WareHouseName, row.OrigenDocument});
                                        }
                                        else
                                        {
                                            exist = false;
                                        }
                                    }
                                }
                            }

                        }


                    }
                    // Both lists are returned as references, so later appends to these fields also
                    // change the arrays the caller received.
                    return (this.ArrayDataInventory, this.ListOfArraysRows);
                }
                else
                {
                    // Placeholder row when the query gives no data.
                    this.ListOfArraysRows.Add(new object[] { "", "", "Información no disponible", "", "", "", "", "", "", "", "",
        ""});
                    return (null, this.ListOfArraysRows);
                }
            }
            catch (Exception e)
            {
                // The error is logged and the rows collected before the failure are still
                // returned.
                CatchError.CatchTxt("Creación libro: " + e);
                return (null, this.ListOfArraysRows);
            }
        }
        #endregion

        #region PrintProductHistory
        /// <summary>
        /// Adds two rows for each selected history record: a 3-cell heading naming document, series
        /// and folio, and an 18-cell detail row. Lot and serial numbers go through the Excel text
        /// normalizer; all other fields are interpolated as strings.
        /// </summary>
        protected async Task CreatePrintProductHistory()
        {
            //Obtiene la informacion de historial

            var query = await ProductModel.QueryHistoryProduct();
            try
            {
                if (query != null)
                {
                    //Columna historial
                    switch (ProductPrintItem.ModePrintProduct)
                    {
                        //Historial: Entradas
                        case ModePrintProduct.OnlyEntrances:
                            {
                                foreach (var row in query)
                                {
                                    // Entrance document types. "Traspaso Almacén" and "Remisión"
                                    // also appear in the exit list below.
                                    if (row["OriginDocument"].ToString() == "Ajuste de Entrada" || row["OriginDocument"].ToString() == "Cambio Caract. Entrada" ||
                                        row["OriginDocument"].ToString() == "Traspaso Almacén" || row["OriginDocument"].ToString() == "Remisión" ||
                                        row["OriginDocument"].ToString() == "Compra")
                                    {
                                        this.ListOfArraysRows.Add(new object[] {$"{row["OriginDocument"]}  -----  {row["SerieMoviment"]}  -----  Folio {row["FolioMovimiento"]}" , "", ""});
                                            
                                        this.ListOfArraysRows.Add(new object[] { $@"{row["DateMovimiento"]}",
                                        $"{row["ProductCode"]}", $"{row["ProductName"]}" , $"{row["Characteristic1"]}", $"{row["Characteristic2"]}", $"{row["Characteristic3"]}", $"{row["AlmAmbioCode"]}",
                                         $"{row["AlmAmbioName"]}",  $"{row["Quantity"]} {row["Abreviation"]}", $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["LotNumber"]?.ToString())}",
                                           $"{row["ExpirationDate"]}" , $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["NumberSerie"]?.ToString())}", $"{row["Pedimento"]}", $"{row["PetitionDate"]}", $"{row["CustumsNumber"]}",
                                           $"{row["Customs"]}", $"{row["CustomsName"]}", $"{row["ExchangeRate"]}"
                                        });
                                    }
                                }
                                    break;
                            }
                        //Historial: Salidas
                        case ModePrintProduct.OnlyExits:
                            {
                                foreach (var row in query)
                                {
                                    // Exit document types; unlike the combined mode, this list
                                    // includes "Consumo" and "RMA" but not "Venta".
                                    if (row["OriginDocument"].ToString() == "Ajuste de Salida" || row["OriginDocument"].ToString() == "Cambio Caract. Salida" ||
                                    row["OriginDocument"].ToString() == "Traspaso Almacén" || row["OriginDocument"].ToString() == "Remisión" ||
                                    row["OriginDocument"].ToString() == "Consumo" || row["OriginDocument"].ToString() == "RMA" || row["OriginDocument"].ToString() == "Préstamo")
                                    {
                                        this.ListOfArraysRows.Add(new object[] {$"{row["OriginDocument"]}  -----  {row["SerieMoviment"]}  -----  Folio {row["FolioMovimiento"]}" , "", ""});

                                        this.ListOfArraysRows.Add(new object[] { $@"{row["DateMovimiento"]}",
                                        $"{row["ProductCode"]}", $"{row["ProductName"]}" , $"{row["Characteristic1"]}", $"{row["Characteristic2"]}", $"{row["Characteristic3"]}", $"{row["AlmAmbioCode"]}",
                                         $"{row["AlmAmbioName"]}",  $"{row["Quantity"]} {row["Abreviation"]}", $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["LotNumber"]?.ToString())}",
                                           $"{row["ExpirationDate"]}" , $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["NumberSerie"]?.ToString())}", $"{row["Pedimento"]}", $"{row["PetitionDate"]}", $"{row["CustumsNumber"]}",
                                           $"{row["Customs"]}", $"{row["CustomsName"]}", $"{row["ExchangeRate"]}"
                                        });
                                    }
                                 }
                                    break;
                            }
                        //Historial: Ventas y Existencia
                        case ModePrintProduct.IncomeAndStock:
                            {
                                foreach (var row in query)
                                {
                                    // Entrances are tested first, so a shared type such as
                                    // "Remisión" adds its pair here and the else-if does not add
                                    // it a second time.
                                    if (row["OriginDocument"].ToString() == "Ajuste de Entrada" || row["OriginDocument"].ToString() == "Cambio Caract. Entrada" ||
                                        row["OriginDocument"].ToString() == "Traspaso Almacén" || row["OriginDocument"].ToString() == "Remisión" ||
                                        row["OriginDocument"].ToString() == "Compra")
                                    {
                                        this.ListOfArraysRows.Add(new object[] {$"{row["OriginDocument"]}  -----  {row["SerieMoviment"]}  -----  Folio {row["FolioMovimiento"]}" , "", ""});

                                        this.ListOfArraysRows.Add(new object[] { $@"{row["DateMovimiento"]}",
                                        $"{row["ProductCode"]}", $"{row["ProductName"]}" , $"{row["Characteristic1"]}", $"{row["Characteristic2"]}", $"{row["Characteristic3"]}", $"{row["AlmAmbioCode"]}",
                                         $"{row["AlmAmbioName"]}",  $"{row["Quantity"]} {row["Abreviation"]}", $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["LotNumber"]?.ToString())}",
                                           $"{row["ExpirationDate"]}" , $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["NumberSerie"]?.ToString())}", $"{row["Pedimento"]}", $"{row["PetitionDate"]}", $"{row["CustumsNumber"]}",
                                           $"{row["Customs"]}", $"{row["CustomsName"]}", $"{row["ExchangeRate"]}"
                                        });
                                    }
                                    else if(row["OriginDocument"].ToString() == "Ajuste de Salida" || row["OriginDocument"].ToString() == "Cambio Caract. Salida" ||
                                        row["OriginDocument"].ToString() == "Traspaso Almacén" || row["OriginDocument"].ToString() == "Remisión" ||
                                        row["OriginDocument"].ToString() == "Venta" || row["OriginDocument"].ToString() == "Préstamo")
                                    {
                                        this.ListOfArraysRows.Add(new object[] {$"{row["OriginDocument"]}  -----  {row["SerieMoviment"]}  -----  Folio {row["FolioMovimiento"]}" , "", ""});

                                        this.ListOfArraysRows.Add(new object[] { $@"{row["DateMovimiento"]}",
                                        $"{row["ProductCode"]}", $"{row["ProductName"]}" , $"{row["Characteristic1"]}", $"{row["Characteristic2"]}", $"{row["Characteristic3"]}", $"{row["AlmAmbioCode"]}",
                                         $"{row["AlmAmbioName"]}",  $"{row["Quantity"]} {row["Abreviation"]}", $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["LotNumber"]?.ToString())}",
                                           $"{row["ExpirationDate"]}" , $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["NumberSerie"]?.ToString())}", $"{row["Pedimento"]}", $"{row["PetitionDate"]}", $"{row["CustumsNumber"]}",
                                           $"{row["Customs"]}", $"{row["CustomsName"]}", $"{row["ExchangeRate"]}"
                                        });
                                    }
                                }
                                break;
                            }
                        //Historial: Todo
                        case ModePrintProduct.All:

                            // No filter: every record adds its pair.
                            foreach (var row in query)
                            {
                                this.ListOfArraysRows.Add(new object[] {$"{row["OriginDocument"]}  -----  {row["SerieMoviment"]}  -----  Folio {row["FolioMovimiento"]}" , "", ""});

                                this.ListOfArraysRows.Add(new object[] { $@"{row["DateMovimiento"]}",
                                        $"{row["ProductCode"]}", $"{row["ProductName"]}" , $"{row["Characteristic1"]}", $"{row["Characteristic2"]}", $"{row["Characteristic3"]}", $"{row["AlmAmbioCode"]}",
                                         $"{row["AlmAmbioName"]}",  $"{row["Quantity"]} {row["Abreviation"]}", $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["LotNumber"]?.ToString())}",
                                           $"{row["ExpirationDate"]}" , $"{UtilitiesForExcel.NormaliceTextCodesForExcel(row["NumberSerie"]?.ToString())}", $"{row["Pedimento"]}", $"{row["PetitionDate"]}", $"{row["CustumsNumber"]}",
                                           $"{row["Customs"]}", $"{row["CustomsName"]}", $"{row["ExchangeRate"]}"
                                });

                            }
                            break;
                    }
                }
                else
                {
                    // Placeholder row when the history query returns null.
                    this.ListOfArraysRows.Add(new object[] { "", "", "No se encontró información de historial" });
                }
            }
            catch (Exception e)
            {
                // The error is logged and the method returns normally, keeping the rows added
                // before the failure.
                CatchError.CatchTxt("Creación libro: " + e);
            }
        }
        #endregion



        #region Methods
        /// <summary>
        /// Transforma el numero de tipo movimiento al string correspondiente.
        /// </summary>
        /// <param name="columnToTransform">Numero de tipo movimiento.</param>
        protected string TransformColumnToTextPrint(int columnToTransform)
        {
            // Type 1 maps to "Ingreso" and type 2 to "Egreso". Type 3 depends on the print
            // settings, not on the row, so all transfers in one run map the same way. Every other
            // value gives an empty string, which the inventory builder treats as a non-income
            // movement.
            switch (columnToTransform)
            {
                //Ajuste de entrada
                case 1:
                    return "Ingreso";

                //Ajuste de salida
                case 2:
                    return "Egreso";

                //Transpaso
                case 3:

                    switch (ProductPrintItem.TypeOfTransfer)
                    {
                        //Entrada
                        case 13:
                            return "Ingreso";
                        //Salida
                        case 14:
                            return "Egreso";
                        default:
                            return string.Empty;
                    }
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// async void: a failure of the query or the export is shown in a message, not thrown.
        /// </summary>
        internal async void AcceptButton()
        {
            // Nothing runs while Turning is true. CancelButton flips the flag, so pressing it
            // twice enables the button again.
            try
            {
                //Obtiene la informacion de la consulta
                if (this.Turning == false)
                {
                    // Any exception from the query inside this call is caught below.
                    var inventory = await CreatePrintProductInventory();
                    dynamic inventory1 = new ExpandoObject();
                    inventory1.headersData = new List<string> { "Producto", "Nombre", "", "", "", "", };
                    inventory1.headersLot = new List<object> { "Código", "", "Abr", "Existencias Iniciales", "Entradas", "Salidas", "Total", "Costo Inicial", "Cargos", "Importe Total", "Precio" };

                    inventory1.headersComplement = new List<object> { "OP", "", "Cod/Serie", "Folio Origen", "Sector", "Ruta", "Fecha Origen", "Característica 1", "Característica 2",
                                "Característica 3", "No. Lote", "Fecha Cad", "Serie", "Pedimento", "Fecha Ped", "Aduana", "Clave SAT"};
                    inventory1.headersDataIn = new List<string> { "Código", "Descripción", "Abr.", "Existencias Iniciales", "Entradas", "Salidas", "Total", "Costo Inicial", "Cargos", "Precio", "Importe Total" };

                    inventory1.headersDataOut = new List<string> { "Código", "Codificación", "Almacén", "Desripción", "Unidad de Medida.",
                                "Tipo de Movimiento", "Cantidad de Movimiento", "Fecha de Movimiento", "Costo", "Importe", "Status", "ALMACEN OPERACION ORIGEN", "FOLIO OPERACION ORIGEN", "ALMACEN CREACION" };
                    // Item1 is null when there was no data or an error occurred.
                    inventory1.arrayDataInventory = inventory.Item1;
                    inventory1.arrayTotal = inventory.Item2;
                    inventory1.arrayLot = ListOfArraysLot;
                    inventory1.arraydataOut = ListOfArraysComplements;
                    // The lap text is built from the inventory print settings, the date range and
                    // the selected warehouse.
                    inventory1.jsonDataInventory = PrintProduct.ToLap(PrintProducts.prodinv, ProductPrintItem.InitialDate, ProductPrintItem.FinishDate, ProductPrintItem.Almacene);
                    // The second argument to ExportJson is the fixed value 1.
                    PrintProduct.ExportJson(inventory1, 1);
                }
            }
            catch (Exception e)
            {
                // A failed query or export is shown instead of escaping the async void.
                MessageBox.Show(e.Message);
            }
        }

        internal void CancelButton()
        {
            // Toggles rather than sets the flag, so each press reverses the previous one.
            this.Turning = !this.Turning;
        }
        #endregion

        #region Procedures
        /// <summary>
        /// Determina si el movimiento evaluado debe ser impreso acorde el modo de impresión del total.
        /// </summary>
        /// <param name="row">Información del movimiento</param>
        protected bool EvaluateMes(ProductInventory row, ModePrint modeer)
        {
            // Both print modes apply the same rules. IncomeAndStock accepts any type up to 2,
            // including zero and negative values. For example, OnlyExits with a type 3 movement
            // gives false.
            switch (modeer)
            {
                case ModePrint.Total:
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.All)
                    {
                        return true;
                    }
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyEntrances)
                    {
                        return row.TypeMovement == 1;
                    }
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyExits)
                    {
                        return row.TypeMovement == 2;
                    }
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.IncomeAndStock)
                    {
                        return row.TypeMovement <= 2;
                    }
                    break;
                case ModePrint.Individually:

                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.All)
                    {
                        return true;
                    }
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyEntrances)
                    {
                        return row.TypeMovement == 1;
                    }
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyExits)
                    {
                        return row.TypeMovement == 2;
                    }
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.IncomeAndStock)
                    {
                        return row.TypeMovement <= 2;
                    }
                    break;
            }

            // Print modes not handled above accept every movement.
            return true;
        }




        /// <summary>
        /// Función para crear la página de lote.
        /// </summary>
        protected virtual void CreatePageLot()
        {

        }
        #endregion
    }
}
