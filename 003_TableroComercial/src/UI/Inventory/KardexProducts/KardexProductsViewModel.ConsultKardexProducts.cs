/*
 * Builds a stock movement workbook for the kardex items by filling rows of six-cell object arrays
 * in ListOfArraysRows and then sending a worksheet to Export_Excel. ConsultKardexProducts and
 * ConsultKardexProducts01 follow the same path with different header layouts. They build the
 * header label rows first, then one title block per store with its warehouses, then the per-item
 * imports and kardex rows, and finally one copy of the rows per entry in ListFormat. Each step is
 * awaited before the next, because title coordinates are derived from how many rows already exist
 * and the format copies read the finished rows. Row lists, coordinate lists and column counters
 * are fields shared by all of these steps.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Domain.Constants;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    partial class KardexProductsViewModel : ProductViewModelBase
    {
        #region Datos del reporte de productos
        /// <summary>
        /// Entities of the report (the company of the session; those whose name holds "Sede" get a
        /// title block per warehouse), the warehouses (by id, as text), the tax id printed with the
        /// opening and entry labels, and the column counters of the layout.
        /// </summary>
        List<string> mTipoEmpresa = new List<string> { Settings.Default.CompanyName };
        int cantEmpresas => mTipoEmpresa.Count;
        List<string> mWharehouse = new List<string>();
        int cantWharehouse => mWharehouse.Count;
        string mNit = string.Empty;
        int column;
        int columnIWd;

        /// <summary>
        /// Dates of the heading: the working day and the period queried.
        /// </summary>
        DateTime mWorkingDate => DateTime.Today;
        string DateSelected => $"{InitialDate:dd/MM/yyyy} - {FinalDate:dd/MM/yyyy}";

        /// <summary>
        /// Visibility of the percent bar once the heading is built.
        /// </summary>
        string showBarPorcentaje = "Hidden";

        /// <summary>
        /// Formats the report is copied into, each copy built in ListOfDefaultValues at the same
        /// index, and the product rows that the copies take.
        /// </summary>
        List<string> ListFormat = new List<string> { "PrintProducts", "WarehouseReport", "WarehouseProduct" };
        List<List<object[]>> ListOfDefaultValues = new List<List<object[]>>();
        List<object[]> ProductRows = new List<object[]>();

        /// <summary>
        /// Adds the row of a product's totals: its units (opening, purchases, sales) from the column
        /// columnInUnits and its amounts (opening, purchases, sales) from the column columnInImports;
        /// a column not placed yet (-1) puts its block first. Called from parallel workers.
        /// </summary>
        void AddArrayImports(double InitialBalance_imports, double InitialBalance, double Total_Money_Purchases, double Total_Money_Sales, double PurchaseBalance, double SalesBalance, int columnInUnits, int columnInImports)
        {
            int units = Math.Max(columnInUnits, 0), imports = Math.Max(columnInImports, 0);
            object[] row = new object[Math.Max(units, imports) + 3];
            (row[imports], row[imports + 1], row[imports + 2]) = (InitialBalance_imports, Total_Money_Purchases, Total_Money_Sales);
            (row[units], row[units + 1], row[units + 2]) = (InitialBalance, PurchaseBalance, SalesBalance);
            lock (ListOfArraysRows) { ListOfArraysRows.Add(row); ProductRows.Add(row); }
        }

        /// <summary>
        /// Adds the kardex row of a product with the values in the order given. Called from parallel
        /// workers.
        /// </summary>
        void AddArrayKardex(params object[] values)
        {
            lock (ListOfArraysRows) { ListOfArraysRows.Add(values); ProductRows.Add(values); }
        }

        /// <summary>
        /// Labels, in the copy of the PrintProducts format, the three rows below each store title:
        /// its opening inventory, its amount totals and its characteristics.
        /// </summary>
        Task AddArrayPrintProducts(List<int> CoordinatesRowInitialInv, List<(int, int)> CoordinatesImportsTotEntityOrWareH, List<(int, int)> CoordinatesCharact)
        {
            List<object[]> format = ListOfDefaultValues[ListOfDefaultValues.Count - 1];
            CoordinatesRowInitialInv.ForEach(row => format[row][0] = "Inventario inicial");
            CoordinatesImportsTotEntityOrWareH.ForEach(cell => format[cell.Item1][cell.Item2] = "Total importes");
            CoordinatesCharact.ForEach(cell => format[cell.Item1][cell.Item2] = "Caract.");
            return Task.CompletedTask;
        }

        Task AddArrayPrintProducts01(List<int> CoordinatesRowInitialInv, List<(int, int)> CoordinatesImportsTotEntityOrWareH, List<(int, int)> CoordinatesCharact) =>
            AddArrayPrintProducts(CoordinatesRowInitialInv, CoordinatesImportsTotEntityOrWareH, CoordinatesCharact);

        /// <summary>
        /// Adds to the copy of the WarehouseReport format (its heading rows) the characteristics row
        /// of each store.
        /// </summary>
        Task AddArrayPrintWarehouse(List<(int, int)> CoordinatesCharact)
        {
            ListOfDefaultValues[ListOfDefaultValues.Count - 1].AddRange(CoordinatesCharact.Select(cell => (object[])ListOfArraysRows[cell.Item1].Clone()));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds to the copy of the WarehouseProduct format (its product label rows) the product rows.
        /// </summary>
        Task AddArrayWarehouseProduct()
        {
            ListOfDefaultValues[ListOfDefaultValues.Count - 1].AddRange(ProductRows);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the rows built on the first sheet from A1, and each format copy on a sheet of its
        /// own, named after its format, added after the last one.
        /// </summary>
        void Export_Excel(List<WorksheetProperties> WSpList)
        {
            if (ListOfArraysRows.Count > 0)
                WriteDataRange(WSpList[0].Worksheet.Name, ListOfArraysRows, "A1");
            for (int i = 0; i < ListOfDefaultValues.Count; i++)
            {
                Worksheet sheet = (Worksheet)wb.Worksheets.Add(After: wb.Worksheets[wb.Worksheets.Count]);
                sheet.Name = ListFormat[i];
                if (ListOfDefaultValues[i].Count > 0)
                    WriteDataRange(sheet.Name, ListOfDefaultValues[i], "A1");
            }
        }
        #endregion

        #region Función para Generar el Reporte de inventario
        #region Función general
        /// <summary>
        /// funcion encargada de consultar el kardex
        /// </summary>
        /// <param name="ListKardex">lsita de kardex</param>
        /// <param name="RowInitialValues">fila donde iniciaran los valores del reporte</param>
        public async Task ConsultKardexProducts(List<Kardex> ListKardex , bool IsCheked_PrintProduct_OnlyProductsWithMovement, int RowInitialValues
            ,bool IsChecked_ProductState_All,bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct)
        {
            //Creation of worksheets
            #region evalua creación de hojas
            List<WorksheetProperties> WSpList = new List<WorksheetProperties>();
            // columnInUnits and columnInImports start at -1 and are only reassigned inside the
            // kardex loop, when an item's warehouse and entity match. AddArrayImports receives
            // whatever they hold at that moment.
            int columnInUnits = -1;
            int columnInImports = -1;
            // Only one worksheet entry is built, wrapping the workbook's first sheet (Excel sheets
            // are indexed from 1), and every later column setting writes to WSpList[0].
            WSpList.Add(new WorksheetProperties((Worksheet)(wb.Worksheets[1])));
            #endregion

            #region juego de reglas de la consulta
            await Task.Run(() =>
            {
                while (!CancelTokenGlobal.IsCancellationRequested)
                {
                    CancelTokenGlobal.Cancel();
                    break;
                }

            }, CancelTokenGlobal.Token);
          
            // Updates the shared column counter from the store and warehouse counts before any
            // rows are built.
            await OrderByQuantityKardex();
            
            // InputsColumns runs before ValoresIniciales so the header rows already occupy the
            // start of ListOfArraysRows; the title coordinates recorded later are counted from the
            // current row count.
            await InputsColumns();
            
            await ValoresIniciales(RowInitialValues);
            #endregion

            // The degree of parallelism comes from the processor-percentage helper, and the global
            // token is attached so the Parallel.ForEach in the kardex step shares the report's
            // cancellation.
            ParallelOptions options = UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor();
            options.CancellationToken = CancelTokenGlobal.Token;
           
            // At this point the header rows and store title rows are complete. This step appends
            // the item data and then builds each format's copy of the rows.
            await ForeachKardexAddImports();
            // Dispatcher.Invoke runs Export_Excel synchronously on the application's dispatcher
            // thread, after every row and format copy has been awaited.
            System.Windows.Application.Current.Dispatcher.Invoke(delegate { Export_Excel(WSpList); });

            #region Metodos de apoyo a la función 

            /// <summary>
            /// Función para armar el esquema del reporte de inventarios
            /// </summary>
            async Task OrderByQuantityKardex()
            {
                // With at least one company, column grows from its current value rather than being
                // reset. For every entry of mTipoEmpresa, when mTipoEmpresa.IndexOf("Sede") finds
                // a match, it adds cantWharehouse, or 1 when there are no warehouses. Example:
                // three entries, a match and cantWharehouse 2 add 6. With no companies, column is
                // set to 1.
                if (cantEmpresas > 0)
                {
                    await Task.Run(delegate
                    {
                        Parallel.ForEach(mTipoEmpresa, delegate (string dataCompanyCount)
                        {
                            // Returning from the delegate skips only this entry once cancellation
                            // is requested; other entries still make their own check.
                            if (CancelTokenGlobal.IsCancellationRequested) { return; }
                            if (mTipoEmpresa.IndexOf("Sede") != -1)
                            {
                                if (cantWharehouse > 0)
                                {
                                    column = column + cantWharehouse;
                                }
                                else
                                {
                                    column = column + 1;
                                }
                            }
                        });

                    }, CancelTokenGlobal.Token);

                }
                else
                {
                    column = 1;
                }
            }

            /// <summary>
            /// Función para establecer valores a las variables que controlan los datos del excel.
            /// </summary>
            async Task InputsColumns()
            {
                await Task.Run(delegate ()
                {
                    // The first pass, i from 1 to 6, fills the title rows one column at a time at
                    // index i - 1. Row 0 leaves columns 0 and 1 blank and takes columns 2 to 5
                    // from TitulosProductosCol1. Row 1 blanks column 2 and takes the rest from
                    // TitulosProductosCol2. Row 3 blanks column 4 and takes the rest from
                    // TitulosProductosCol5.
                    for (int i = 1; i < 7; i++)
                    {
                        ListOfArraysRows.Add(new object[6]);
                        if (i == 1 || i == 2)
                        {
                            ListOfArraysRows[0][i - 1] = "";
                        }
                        else
                        {
                            ListOfArraysRows[0][i - 1] = Constantes.TitulosProductosCol1[i - 1];
                        }
                        if (i == 3)
                        {
                            ListOfArraysRows[1][i - 1] = "";
                        }
                        else
                        {
                            ListOfArraysRows[1][i - 1] = Constantes.TitulosProductosCol2[i - 1];
                        }
                        if (i == 3)
                        {
                            ListOfArraysRows[2][i - 1] = "";
                        }
                        else
                        {
                            // Row 2 mixes dates: column 3 gets mWorkingDate, columns 2 and 4 stay
                            // blank, and columns 0, 1 and 5 get DateSelected.
                            if (i == 4)
                            {
                                ListOfArraysRows[2][i - 1] = mWorkingDate;
                            }
                            else
                            {
                                if (i == 5)
                                {
                                    ListOfArraysRows[2][i - 1] = "";
                                }
                                else
                                {
                                    ListOfArraysRows[2][i - 1] = DateSelected;
                                }
                            }                        
                        }
                        if (i == 5)
                        {
                            ListOfArraysRows[3][i - 1] = "";
                        }
                        else
                        {
                            ListOfArraysRows[3][i - 1] = Constantes.TitulosProductosCol5[i - 1];
                        }
                    }
                    // The second pass, i from 1 to 10, fills the column label rows 4 to 10 at
                    // index i - 1.
                    for (int i = 1; i < 11; i++)
                    {
                        ListOfArraysRows.Add(new object[6]);
                        if (i == 1)
                        {
                            // Row 4 gets its four product labels all at once on the first
                            // iteration, at columns 0 to 3.
                            ListOfArraysRows[4][i - 1] = "Producto";
                            ListOfArraysRows[4][i] = "Código";
                            ListOfArraysRows[4][i + 1] = "Nombre";
                            ListOfArraysRows[4][i + 2] = "Referencia";
                        }
                        // Rows 5 and 6 repeat "Precio" and "Caract." in every column the loop
                        // reaches.
                        ListOfArraysRows[5][i - 1] = "Precio";
                        ListOfArraysRows[6][i - 1] = "Caract.";
                        if (i == 1)
                        {
                            ListOfArraysRows[7][i - 1] = "$ Venta";
                            ListOfArraysRows[8][i - 1] = "% Utilidad";
                            // The initial inventory and inputs labels carry mNit and are written
                            // only when there is at least one company. Otherwise column 0 of rows
                            // 9 and 10 is left null.
                            if (cantEmpresas >= 1)
                            {
                                ListOfArraysRows[9][i - 1] = "Inventario inicial " + mNit;
                                ListOfArraysRows[10][i - 1] = "Entradas " + mNit;
                            }
                        }
                        else if (i == 5)
                        {
                            // Column 4 of rows 9 and 10 holds the two output labels instead of a
                            // constant.
                            ListOfArraysRows[9][i - 1] = "Salidas Zoe";
                            ListOfArraysRows[10][i - 1] = "Salidas Manuales";
                        }
                        else
                        {
                            // The constant arrays are read from index 0 starting at column 1: i =
                            // 2 reads element 0, i = 3 reads element 1, and i = 6 reads element 4.
                            ListOfArraysRows[9][i - 1] = Constantes.Product_ColInvIniTrans[i - 2];
                            ListOfArraysRows[10][i - 1] = Constantes.Product_ColEntTrans[i - 2];
                        }
                    }
                    // These are set after the loop so they take precedence. Row 10 column 5
                    // replaces the Product_ColEntTrans element the loop wrote there at i = 6.
                    ListOfArraysRows[7][4] = "Existencias";
                    ListOfArraysRows[8][4] = "Saldo pendiente";
                    ListOfArraysRows[10][5] = "Costos / Unidad";
                    showBarPorcentaje = "Visible";
                });
            }
            /// <summary>
            /// Función para agregar los valores iniciales del reporte. 
            /// </summary>
            async Task ValoresIniciales(int row)
            {
                // A new list is created per call, so coordinates from an earlier report are not
                // mixed into this one.
                CoordinatesTitleEntityOrWareH = new List<ValueTuple<int, int>>();
                RowIteration = row;
                await Task.Run(delegate ()
                {
                    // Title rows are appended only when there is at least one company, and each
                    // entry of mTipoEmpresa whose text contains "Sede" gets its own block.
                    if (cantEmpresas >= 1)
                    {
                        Parallel.ForEach(mTipoEmpresa, delegate (string dataCompanyCount, ParallelLoopState loopState)
                        {
                            // loopState.Stop prevents further iterations from starting; the
                            // current iteration still runs the rest of its body.
                            if (CancelTokenGlobal.IsCancellationRequested) { loopState.Stop(); }
                            if (dataCompanyCount.IndexOf("Sede") != -1)
                            {
                                if (cantWharehouse > 0)
                                {
                                    // Each store gets two rows: the one before last holds the
                                    // store name, and the last holds the warehouse names. The
                                    // recorded coordinate points at the warehouse-name row.
                                    ListOfArraysRows.Add(new object[6]);
                                    ListOfArraysRows.Add(new object[6]);
                                    Parallel.For(0, cantWharehouse, delegate (int i, ParallelLoopState loopState01)
                                    {
                                        if (CancelTokenGlobal.IsCancellationRequested) { loopState01.Stop(); }
                                        // The first warehouse writes the store name at column 6
                                        // and later ones write it at 6 + i. With three warehouses,
                                        // the names sit at columns 6, 7 and 8, and the coordinates
                                        // are (r, 6), (r, 7) and (r, 8) for the warehouse-name row
                                        // r.
                                        if (i < 1)
                                        {
                                            ListOfArraysRows[ListOfArraysRows.Count - 2][6] = dataCompanyCount;
                                            CoordinatesTitleEntityOrWareH.Add((ListOfArraysRows.Count - 1, 6));
                                            ListOfArraysRows[ListOfArraysRows.Count - 1][6 + i] = mWharehouse[i];
                                            // After the last warehouse, three more rows are
                                            // appended. The format step later points one, two and
                                            // three rows below each recorded title, at these rows,
                                            // for initial inventory, imports totals and
                                            // characteristics.
                                            if (i == cantWharehouse - 1)
                                            {
                                                ListOfArraysRows.Add(new object[6]);
                                                ListOfArraysRows.Add(new object[6]);
                                                ListOfArraysRows.Add(new object[6]);
                                            }
                                        }
                                        else
                                        {
                                            ListOfArraysRows[ListOfArraysRows.Count - 2][6 + i] = dataCompanyCount;
                                            CoordinatesTitleEntityOrWareH.Add((ListOfArraysRows.Count - 1, 6 + i));
                                            ListOfArraysRows[ListOfArraysRows.Count - 1][6 + i] = mWharehouse[i];
                                            if (i == cantWharehouse - 1)
                                            {
                                                ListOfArraysRows.Add(new object[6]);
                                                ListOfArraysRows.Add(new object[6]);
                                                ListOfArraysRows.Add(new object[6]);
                                            }
                                        }
                                    });
                                }
                                else
                                {
                                    // A store without warehouses still gets its name at column 6
                                    // and an empty warehouse cell, with the coordinate on the
                                    // warehouse row, followed by two extra rows.
                                    ListOfArraysRows.Add(new object[6]);
                                    ListOfArraysRows.Add(new object[6]);

                                    ListOfArraysRows[ListOfArraysRows.Count - 2][6] = dataCompanyCount;
                                    CoordinatesTitleEntityOrWareH.Add((ListOfArraysRows.Count - 1, 6));
                                    ListOfArraysRows[ListOfArraysRows.Count - 1][6] = "";
                                    ListOfArraysRows.Add(new object[6]);
                                    ListOfArraysRows.Add(new object[6]);
                                }
                            }
                        });
                        return;
                    }
                });
            }

            /// <summary>
            /// Función para sumar las compras y las ventas (Importaciones) del producto. 
            /// </summary>
            async Task ForeachKardexAddImports()
            {
                
                await Task.Run(delegate() {
                    // An empty ListKardex skips the item pass; the format copies below still run
                    // on the header and title rows.
                    if (ListKardex.Count() > 0)
                    {
                        Parallel.ForEach(ListKardex, options, delegate (Kardex item01, ParallelLoopState loopState01)
                        {
                            if (CancelTokenGlobal.IsCancellationRequested) { loopState01.Stop(); }
                        // Per-item totals decide whether imports are written. The units sum is
                        // initial balance + sales + purchases + letting, and the money sum is
                        // purchase money + sales money.
                        int Itemexist = 0;
                        double TotalValueStoreUnits = 0;
                        double TotalValueStoreImports = 0;
                        TotalValueStoreUnits = item01.InitialBalance + item01.Sales + item01.Purchases + item01.Letting;
                        TotalValueStoreImports = item01.Total_Money_Purchases + item01.Total_Money_Sales;
                        // The test is >= 0, so an item whose sums are both 0 still goes through.
                        // AddArrayImports is skipped only when both sums are negative.
                        if (TotalValueStoreUnits >= 0 || TotalValueStoreImports >= 0)
                        {
                            // Column selection needs warehouses, a positive IdWareH and a positive
                            // IdEntitie; otherwise the columns keep their current values.
                            if (cantWharehouse > 0 && item01.IdWareH > 0)
                            {
                                // The warehouse position is looked up by the id's text in
                                // mWharehouse.
                                Itemexist = mWharehouse.IndexOf(Convert.ToString(item01.IdWareH));
                                if (item01.IdEntitie > 0)
                                {
                                    // The entity must equal a loop index below cantEmpresas to
                                    // match. With cantEmpresas 3, IdEntitie 2 matches at i = 2,
                                    // while IdEntitie 3 never matches and the columns stay
                                    // unchanged.
                                    for (int i = 0; i < cantEmpresas; i++)
                                    {
                                        if (Itemexist != 0 && item01.IdEntitie == i)
                                        {

                                            // Columns are offset from the warehouse position.
                                            // Position 2 gives imports column 3 and units column
                                            // 5, and the same values are stored on the first
                                            // worksheet's properties.
                                            columnIWd = Itemexist;

                                            columnInImports = Itemexist + 1;
                                            columnInUnits = Itemexist + 3;
                                            WSpList[0].CantProductUnits = columnInUnits;
                                            WSpList[0].CantProductImports = columnInImports;
                                            break;
                                        }
                                        else if (item01.IdEntitie == i)
                                        {

                                            // Position 0 uses fixed columns instead: columnIWd 1,
                                            // imports 2, units 4.
                                            columnIWd = 1;
                                            columnInImports = 1 + 1;
                                            columnInUnits = 1 + 3;
                                            WSpList[0].CantProductUnits = columnInUnits;
                                            WSpList[0].CantProductImports = columnInImports;
                                            break;
                                        }
                                    }

                                }

                            }
                            AddArrayImports(item01.InitialBalance_imports, item01.InitialBalance, item01.Total_Money_Purchases, item01.Total_Money_Sales,
                                item01.PurchaseBalance, item01.SalesBalance, columnInUnits, columnInImports);
                        }
                        // AddArrayKardex runs for every item, including those whose totals failed
                        // the check above, so each item still gets its kardex row.
                        AddArrayKardex(Convert.ToString(item01.id_Product), item01.Nombre, item01.Code1, item01.Code2, item01.Serie, item01.price1, item01.price2,
                            item01.price3, item01.price4, item01.price5, item01.PercentProfit, item01.ExistingBalance, item01.InitialBalance, item01.Sales,
                            item01.Finished_Products, item01.Purchases, item01.AssembleProducts, item01.GetProducts, item01.manualExitsAdjusts, item01.manualExits, item01.Letting);
                        });

                    }
                });
                
                // Task.Run with an async delegate returns a task that finishes only when the inner
                // work does, so this await covers every helper called below. It starts only after
                // the item pass has completed.
                await Task.Run(async delegate
                {
                    int conts = 0;
                    // There is one pass per requested format. ListOfDefaultValues gets a new list
                    // for every format, matched or not, so index conts addresses the list just
                    // added as long as both lists start in step.
                    for (; conts < ListFormat.Count(); conts++)
                    {
                        if (CancelTokenGlobal.IsCancellationRequested) { break; }
                        ListOfDefaultValues.Add(new List<object[]>());
                        if (ListFormat[conts] == "PrintProducts")
                        {
                            // PrintProducts copies all six cells of every built row, then derives
                            // the helper coordinates from each recorded title (r, c).
                            for (int k = 0; k < ListOfArraysRows.Count; k++)
                            {
                                ListOfDefaultValues[conts].Add(new object[6]);
                                for (int j = 0; j < 6; j++)
                                {
                                    ListOfDefaultValues[conts][k][j] = ListOfArraysRows[k][j];
                                }
                            }
                            // The coordinate lists are recreated for each PrintProducts pass, so a
                            // second pass does not append to the first.
                            CoordinatesRowInitialInv = new List<int>();
                            CoordinatesImportsTotEntityOrWareH = new List<ValueTuple<int, int>>();
                            CoordinatesCharact = new List<ValueTuple<int, int>>();
                            for (int i = 0; i < CoordinatesTitleEntityOrWareH.Count; i++)
                            {
                                // Offsets from a title at (r, c): the initial inventory row is r +
                                // 1, imports totals are at (r + 2, c - 5), and characteristics are
                                // at (r + 3, 4). Example: a title at (12, 7) gives row 13, (14, 2)
                                // and (15, 4).
                                CoordinatesRowInitialInv.Add(CoordinatesTitleEntityOrWareH[i].Item1 + 1);
                                CoordinatesImportsTotEntityOrWareH.Add((CoordinatesTitleEntityOrWareH[i].Item1 + 2, CoordinatesTitleEntityOrWareH[i].Item2 - 5));
                                CoordinatesCharact.Add((CoordinatesTitleEntityOrWareH[i].Item1 + 3, 4));
                            }
                            await AddArrayPrintProducts(CoordinatesRowInitialInv, CoordinatesImportsTotEntityOrWareH, CoordinatesCharact);
                        }
                        else if (ListFormat[conts] == "WarehouseReport")
                        {
                            // WarehouseReport copies only the first five rows, meaning the four
                            // title rows plus the product label row 4, and needs only the
                            // characteristics coordinates.
                            for (int k = 0; k < 5; k++)
                            {
                                ListOfDefaultValues[conts].Add(new object[6]);
                                for (int j = 0; j < 6; j++)
                                {
                                    ListOfDefaultValues[conts][k][j] = ListOfArraysRows[k][j];
                                }
                            }
                            CoordinatesCharact = new List<ValueTuple<int, int>>();
                            for (int i = 0; i < CoordinatesTitleEntityOrWareH.Count; i++)
                            {
                                CoordinatesCharact.Add((CoordinatesTitleEntityOrWareH[i].Item1 + 3, 4));
                            }
                           await AddArrayPrintWarehouse(CoordinatesCharact);
                        }
                        else if (ListFormat[conts] == "WarehouseProduct")
                        {
                            // WarehouseProduct copies rows 4 to 6, the Producto, Precio and
                            // Caract. label rows, into positions 0 to 2 of its list.
                            for (int k = 4; k < 7; k++)
                            {
                                ListOfDefaultValues[conts].Add(new object[6]);
                                for (int j = 0; j < 6; j++)
                                {
                                    ListOfDefaultValues[conts][k - 4][j] = ListOfArraysRows[k][j];
                                }
                            }
                            await AddArrayWarehouseProduct();
                        }
                    }
                });
            }
            #endregion
        }
        #endregion
        #endregion
        #region Función para Generar el Reporte de producto
        /// <summary>
        /// Follows the same flow as ConsultKardexProducts, with these differences: a three-row
        /// title header, no column-count step, no title block for stores without warehouses, and
        /// AddArrayPrintProducts01 for the PrintProducts format.
        /// </summary>
        public async Task ConsultKardexProducts01(List<Kardex> ListKardex, bool IsCheked_PrintProduct_OnlyProductsWithMovement, int RowInitialValues
            , bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct)
        {
            //Creation of worksheets
            #region evalua creación de hojas
            List<WorksheetProperties> WSpList = new List<WorksheetProperties>();
            int columnInUnits = -1;
            int columnInImports = -1;
            WSpList.Add(new WorksheetProperties((Worksheet)(wb.Worksheets[1])));
            #endregion

            #region juego de reglas de la consulta
            await Task.Run(() =>
            {
                while (!CancelTokenGlobal.IsCancellationRequested)
                {
                    CancelTokenGlobal.Cancel();
                    break;
                }

            }, CancelTokenGlobal.Token);
          
            // Header rows come first so that the title rows from ValoresIniciales01 are appended
            // after them.
            await InputsColumns01();

            await ValoresIniciales01(RowInitialValues);
            #endregion

            ParallelOptions options = UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor();
            options.CancellationToken = CancelTokenGlobal.Token;
           
            await ForeachKardexAddImports01();
            System.Windows.Application.Current.Dispatcher.Invoke(delegate { Export_Excel(WSpList); });

            #region Metodos de apoyo a la función Funcion para Generar el Reporte de producto
            /// <summary>
            /// Función para establecer valores a las variables que controlan los datos del excel.
            /// </summary>
            async Task InputsColumns01()
            {
                await Task.Run(delegate ()
                {
                    // Title rows: row 0 leaves columns 0 and 1 untouched, blanks column 2, puts
                    // "ENTRADAS" in column 4 and "SALIDAS" in columns 3 and 5. Row 1 comes
                    // entirely from TitulosProductosCol2. Row 2 blanks column 2 and takes the rest
                    // from TitulosProductosCol1.
                    for (int i = 1; i < 7; i++)
                    {
                        ListOfArraysRows.Add(new object[6]);
                        if (i == 1 || i == 2)
                        {
                        }
                        else
                        {
                            if (i == 3)
                            {
                                ListOfArraysRows[0][i - 1] = "";
                            }
                            else
                            {
                                if (i == 5)
                                {
                                    ListOfArraysRows[0][i - 1] = "ENTRADAS";
                                }
                                else
                                {
                                    ListOfArraysRows[0][i - 1] = "SALIDAS";
                                }
                            }
                        }
                        ListOfArraysRows[1][i - 1] = Constantes.TitulosProductosCol2[i - 1];
                        if (i == 3)
                        {
                            ListOfArraysRows[2][i - 1] = "";
                        }
                        else
                        {
                            ListOfArraysRows[2][i - 1] = Constantes.TitulosProductosCol1[i - 1];
                            
                        }
                    }
                    // Column labels sit one row higher than in InputsColumns, rows 3 to 9, with
                    // the same contents and the same constant indexing.
                    for (int i = 1; i < 11; i++)
                    {
                        ListOfArraysRows.Add(new object[6]);
                        if (i == 1)
                        {
                            ListOfArraysRows[3][i - 1] = "Producto";
                            ListOfArraysRows[3][i] = "Código";
                            ListOfArraysRows[3][i + 1] = "Nombre";
                            ListOfArraysRows[3][i + 2] = "Referencia";
                        }
                        ListOfArraysRows[4][i - 1] = "Precio";
                        ListOfArraysRows[5][i - 1] = "Caract.";
                        if (i == 1)
                        {
                            ListOfArraysRows[6][i - 1] = "$ Venta";
                            ListOfArraysRows[7][i - 1] = "% Utilidad";
                            if (cantEmpresas >= 1)
                            {
                                ListOfArraysRows[8][i - 1] = "Inventario inicial " + mNit;
                                ListOfArraysRows[9][i - 1] = "Entradas " + mNit;
                            }
                        }
                        else if (i == 5)
                        {
                            ListOfArraysRows[8][i - 1] = "Salidas Zoe";
                            ListOfArraysRows[9][i - 1] = "Salidas Manuales";
                        }
                        else
                        {
                            ListOfArraysRows[8][i - 1] = Constantes.Product_ColInvIniTrans[i - 2];
                            ListOfArraysRows[9][i - 1] = Constantes.Product_ColEntTrans[i - 2];
                        }
                    }
                    // Set after the loop, so row 9 column 5 replaces the Product_ColEntTrans
                    // element written there at i = 6.
                    ListOfArraysRows[6][4] = "Existencias";
                    ListOfArraysRows[7][4] = "Saldo pendiente";
                    ListOfArraysRows[9][5] = "Costos / Unidad";
                    showBarPorcentaje = "Visible";
                });
            }
            /// <summary>
            /// Función para agregar los valores iniciales del reporte. 
            /// </summary>
            async Task ValoresIniciales01(int row)
            {
                CoordinatesTitleEntityOrWareH = new List<ValueTuple<int, int>>();
                RowIteration = row;
                await Task.Run(delegate ()
                {
                    // Unlike ValoresIniciales, a store whose entry contains "Sede" gets rows only
                    // when warehouses exist.
                    if (cantEmpresas >= 1)
                    {
                        Parallel.ForEach(mTipoEmpresa, delegate (string dataCompanyCount, ParallelLoopState loopState)
                        {
                            if (CancelTokenGlobal.IsCancellationRequested) { loopState.Stop(); }
                            if (dataCompanyCount.IndexOf("Sede") != -1)
                            {
                                if (cantWharehouse > 0)
                                {
                                    ListOfArraysRows.Add(new object[6]);
                                    ListOfArraysRows.Add(new object[6]);
                                    // Same layout as ValoresIniciales: a store name row, a
                                    // warehouse-name row recorded as the coordinate, and three
                                    // trailing rows after the last warehouse.
                                    Parallel.For(0, cantWharehouse, delegate (int i, ParallelLoopState loopState01)
                                    {
                                        if (CancelTokenGlobal.IsCancellationRequested) { loopState01.Stop(); }
                                        if (i < 1)
                                        {
                                            ListOfArraysRows[ListOfArraysRows.Count - 2][6] = dataCompanyCount;
                                            CoordinatesTitleEntityOrWareH.Add((ListOfArraysRows.Count - 1, 6));
                                            ListOfArraysRows[ListOfArraysRows.Count - 1][6 + i] = mWharehouse[i];
                                            if (i == cantWharehouse - 1)
                                            {
                                                ListOfArraysRows.Add(new object[6]);
                                                ListOfArraysRows.Add(new object[6]);
                                                ListOfArraysRows.Add(new object[6]);
                                            }
                                        }
                                        else
                                        {
                                            ListOfArraysRows[ListOfArraysRows.Count - 2][6 + i] = dataCompanyCount;
                                            CoordinatesTitleEntityOrWareH.Add((ListOfArraysRows.Count - 1, 6 + i));
                                            ListOfArraysRows[ListOfArraysRows.Count - 1][6 + i] = mWharehouse[i];
                                            if (i == cantWharehouse - 1)
                                            {
                                                ListOfArraysRows.Add(new object[6]);
                                                ListOfArraysRows.Add(new object[6]);
                                                ListOfArraysRows.Add(new object[6]);
                                            }
                                        }
                                    });
                                }
                            }
                        });
                        return;
                    }
                });
            }

            /// <summary>
            /// Función para sumar las compras y las ventas (Importaciones) del producto. 
            /// </summary>
            async Task ForeachKardexAddImports01()
            {
                await Task.Run(delegate ()
                    {
                        if (ListKardex.Count() > 0)
                        {
                            Parallel.ForEach(ListKardex, options, delegate (Kardex item01, ParallelLoopState loopState01)
                            {
                                if (CancelTokenGlobal.IsCancellationRequested) { loopState01.Stop(); }
                                int Itemexist = 0;
                                double TotalValueStoreUnits = 0;
                                double TotalValueStoreImports = 0;
                                TotalValueStoreUnits = item01.InitialBalance + item01.Sales + item01.Purchases + item01.Letting;
                                TotalValueStoreImports = item01.Total_Money_Purchases + item01.Total_Money_Sales;
                                // Same rule as the inventory report: imports are skipped only when
                                // both sums are negative, and the column choice follows the
                                // warehouse position and the entity index.
                                if (TotalValueStoreUnits >= 0 || TotalValueStoreImports >= 0)
                                {
                                    if (cantWharehouse > 0 && item01.IdWareH > 0)
                                    {
                                        Itemexist = mWharehouse.IndexOf(Convert.ToString(item01.IdWareH));
                                        if (item01.IdEntitie > 0)
                                        {
                                            for (int i = 0; i < cantEmpresas; i++)
                                            {
                                                if (Itemexist != 0 && item01.IdEntitie == i)
                                                {

                                                    columnIWd = Itemexist;

                                                    columnInImports = Itemexist + 1;
                                                    columnInUnits = Itemexist + 3;
                                                    WSpList[0].CantProductUnits = columnInUnits;
                                                    WSpList[0].CantProductImports = columnInImports;
                                                    break;
                                                }
                                                else if (item01.IdEntitie == i)
                                                {

                                                    columnIWd = 1;
                                                    columnInImports = 1 + 1;
                                                    columnInUnits = 1 + 3;
                                                    WSpList[0].CantProductUnits = columnInUnits;
                                                    WSpList[0].CantProductImports = columnInImports;
                                                    break;
                                                }
                                            }

                                        }

                                    }
                                    AddArrayImports(item01.InitialBalance_imports, item01.InitialBalance, item01.Total_Money_Purchases, item01.Total_Money_Sales,
                                        item01.PurchaseBalance, item01.SalesBalance, columnInUnits, columnInImports);
                                }
                                // Every item gets its kardex row, whatever its totals.
                                AddArrayKardex(Convert.ToString(item01.id_Product), item01.Nombre, item01.Code1, item01.Code2, item01.Serie, item01.price1, item01.price2,
                                    item01.price3, item01.price4, item01.price5, item01.PercentProfit, item01.ExistingBalance, item01.InitialBalance, item01.Sales,
                                    item01.Finished_Products, item01.Purchases, item01.AssembleProducts, item01.GetProducts, item01.manualExitsAdjusts, item01.manualExits, item01.Letting);
                            });

                        }
                    });

                // The async delegate is unwrapped, so this await also waits for the format
                // helpers, and it begins only after the item pass.
                await Task.Run(async delegate
                {
                    int conts = 0;
                    for (; conts < ListFormat.Count(); conts++)
                    {
                        if (CancelTokenGlobal.IsCancellationRequested) { break; }
                        ListOfDefaultValues.Add(new List<object[]>());
                        if (ListFormat[conts] == "PrintProducts")
                        {
                            // The same offsets as the inventory report, r + 1, (r + 2, c - 5) and
                            // (r + 3, 4), feed AddArrayPrintProducts01.
                            for (int k = 0; k < ListOfArraysRows.Count; k++)
                            {
                                ListOfDefaultValues[conts].Add(new object[6]);
                                for (int j = 0; j < 6; j++)
                                {
                                    ListOfDefaultValues[conts][k][j] = ListOfArraysRows[k][j];
                                }
                            }
                            CoordinatesRowInitialInv = new List<int>();
                            CoordinatesImportsTotEntityOrWareH = new List<ValueTuple<int, int>>();
                            CoordinatesCharact = new List<ValueTuple<int, int>>();
                            for (int i = 0; i < CoordinatesTitleEntityOrWareH.Count; i++)
                            {
                                CoordinatesRowInitialInv.Add(CoordinatesTitleEntityOrWareH[i].Item1 + 1);
                                CoordinatesImportsTotEntityOrWareH.Add((CoordinatesTitleEntityOrWareH[i].Item1 + 2, CoordinatesTitleEntityOrWareH[i].Item2 - 5));
                                CoordinatesCharact.Add((CoordinatesTitleEntityOrWareH[i].Item1 + 3, 4));
                            }

                           await AddArrayPrintProducts01(CoordinatesRowInitialInv, CoordinatesImportsTotEntityOrWareH, CoordinatesCharact);
                        }
                        else if (ListFormat[conts] == "WarehouseReport")
                        {
                            // In this layout the first five rows are the three title rows, the
                            // Producto label row 3 and the Precio row 4.
                            for (int k = 0; k < 5; k++)
                            {
                                ListOfDefaultValues[conts].Add(new object[6]);
                                for (int j = 0; j < 6; j++)
                                {
                                    ListOfDefaultValues[conts][k][j] = ListOfArraysRows[k][j];
                                }
                            }
                            CoordinatesCharact = new List<ValueTuple<int, int>>();
                            for (int i = 0; i < CoordinatesTitleEntityOrWareH.Count; i++)
                            {
                                CoordinatesCharact.Add((CoordinatesTitleEntityOrWareH[i].Item1 + 3, 4));
                            }
                            await AddArrayPrintWarehouse(CoordinatesCharact);
                        }
                        else if (ListFormat[conts] == "WarehouseProduct")
                        {
                            // Rows 4 to 6 here are the Precio, Caract. and $ Venta label rows, one
                            // row lower in meaning than in the inventory report.
                            for (int k = 4; k < 7; k++)
                            {
                                ListOfDefaultValues[conts].Add(new object[6]);
                                for (int j = 0; j < 6; j++)
                                {
                                    ListOfDefaultValues[conts][k - 4][j] = ListOfArraysRows[k][j];
                                }
                            }
                            await AddArrayWarehouseProduct();
                        }
                    }
                });
            }
            #endregion
        }
        #endregion
    }
}
