using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LiveCharts;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Excel = Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Entities.Domain;
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Properties;
#nullable enable

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    internal partial class KardexProductsViewModel : ProductViewModelBase
    {
        /// <summary>
        /// Writes one product's kardex block into the last worksheet of WSpList: four header rows,
        /// an optional opening-stock row, one block per warehouse and a total row. Rows and
        /// coordinates are staged in local lists and copied to the worksheet only when
        /// AddItemListEntity is set. When a warehouse block does not fit, the loop adds a worksheet
        /// and runs again.
        /// </summary>
        private async Task ListKardexGroupEntitiesProductsGlobal (List<Kardex> GroupEntity) {
            //Si la lista es null o no tiene elementos, finalizar el metodo ya que no se realizara ninguna operacion sobre la hoja de calculo
            if (GroupEntity is null || GroupEntity.Count == 0 || WSpList.Count <= 0) return;

            Excel.Worksheet? wsAdd;
            //Registro de coordenadas de hojas de calculo de lista de movimientos de todos los productos
            _ = (this.ListOfArraysRows = new List<object[]>());
            //Registro de coordenadas de lineas de prodremaining
            List<(int, int)> CoordinatesDataEntity = new List<(int, int)>();
            //Registro de coordenadas de caracteristicas
            this.CoordinatesCharact = new List<(int, int)>();
            //Registro de coordenada de lineas entre titulos
            List<(int, int)> CoordinatesTitles = new List<(int, int)>();
            //Registro de coordenadas principales de la tabla de productos cantidad y valores
            List<(int, int)> CoordinatesImportsTot = new();

            List<int> CoordenadasRowInitialInv = new();

            bool RepeatIteration = false;
            bool IsAddedWS = false;
            int IndexDataGroupEntityStart = 0;
            bool AddItemListEntity = false;

            // Excel sheets hold at most 1,048,576 rows. A sheet already at 1,000,000 rows or more
            // gets no new product, so the first pass starts on a fresh worksheet.
            if (WSpList[WSpList.Count - 1].RowIteration >= 1000000)
            {
                IsAddedWS = true;

            }

            do
            {
                if (RepeatIteration)
                {
                    RepeatIteration = false;
                }

                if (IsAddedWS)
                {
                    wsAdd = dkr.wb.Worksheets.Add(After: dkr.wb.Sheets[dkr.wb.Sheets.Count]);
                    WSpList.Add(await AddNewWorksheetGlobalKardex(new WorksheetProperties(), wsAdd));
                    IsAddedWS = false;
                }

                // Each pass starts from the saved row of the current last sheet. After a new sheet
                // is added, that is its RowInitialValues.
                this.RowIteration = this.WSpList[this.WSpList.Count - 1].RowIteration;

                // The staging lists are rebuilt on every pass, so rows from an abandoned or split
                // pass are never copied twice.
                this.ListOfArraysRows = new List<object[]>();



                CoordinatesDataEntity = new List<(int, int)>();
                this.CoordinatesCharact = new List<(int, int)>();
                CoordinatesTitles = new List<(int, int)>();
                CoordinatesImportsTot = new List<(int, int)>();
                CoordenadasRowInitialInv = new List<int>();

                List<(bool, bool, bool)> tuppl = new List<(bool, bool, bool)>();

                this.RowInitialTitles = this.RowIteration;

                int indexProduct = this.ListOfArraysRows.Count;

                this.ListOfArraysRows.Add((new object[] { "Producto", "",
                        UtilitiesForExcel.NormaliceTextCodesForExcel(GroupEntity[0].ProductCode) }));
                this.ListOfArraysRows.Add((new object[] { "Nombre", "", $"{GroupEntity[0].ProductName}" }));
                this.ListOfArraysRows.Add((new object[] { "Método de costeo", "", $"{UtilitiesForExcel.GetDescriptionMethodCost(GroupEntity[0].CostingMethod)}" }));
                this.ListOfArraysRows.Add((new object[] { "Unidad", "", $"{GroupEntity[0].Abbreviation}" }));

                this.RowIteration += 4;

                // This is the first row after the four header rows. The opening-stock row sits
                // here, and the total formulas use it as the starting balance.
                var RowIterationBeforeIni = this.RowIteration;
                bool AddDataRows = false;

                int ID_WarehouseAnterior = -1;
                // A first record with Type 0 supplies the opening stock; otherwise the
                // opening-stock row holds zeros. A pass that continues the product on a new sheet
                // opens with the stock and amount of the product's total row on the previous
                // sheet. Either way it takes up one extra row.
                if (IndexDataGroupEntityStart > 0)
                {
                    WorksheetProperties previous = WSpList[WSpList.Count - 2];
                    string sheet = $"'{previous.Worksheet.Name.Replace("'", "''")}'!";
                    this.ListOfArraysRows.Add((new object[] { "", "", "", "", "", "Inventario Inicial", "", $"={sheet}H{previous.RowIteration - 1}", "", "Inventario Inicial", "", $"={sheet}L{previous.RowIteration - 1}" }));
                    this.RowIteration += 1;
                }
                else if (GroupEntity[0].Type == 0)
                {
                    this.ListOfArraysRows.Add((new object[] { "", "", "", "", "", "Inventario Inicial", "", $"{GroupEntity[0].Units}", "", "Inventario Inicial", "", $"{GroupEntity[0].SpecificCost}" }));
                    this.RowIteration += 1;
                }
                else
                {
                    this.ListOfArraysRows.Add((new object[] { "", "", "", "", "", "Inventario Inicial", "", "0", "", "Inventario Inicial", "", "0" }));
                    this.RowIteration += 1;
                }

                List<Kardex> GroupEntityDetailsCurrent = new List<Kardex>();
                int GlobalEnd = -1;
                for (int i = IndexDataGroupEntityStart; i < GroupEntity.Count; i++)
                {
                    Kardex item = GroupEntity[i];
                    //Si el Id Bodega es correspondiente
                    if (item.IdWareHouse == ID_WarehouseAnterior)
                    {
                        //Agrego kardex a las lista de movimientos por bodega
                        GroupEntityDetailsCurrent.Add(item);
                        continue;
                    }
                    //Comparo el id de la ultima bodega no siendo igual al id de la bodega anterior por tanto  el cambio de bodega, lo cual forma la lista finalizada.
                    if (GroupEntityDetailsCurrent.Count > 0)
                    {
                        //REALIZA EL ARMADO DE FILAS EXCEPTO LAS FORMULAS TOTALES DE LOS PRODUCTOS ARRIBA (POR MIENTRAS)
                        var tupla = AnalysisDetailsKardexGroupedProductLiability(GroupEntityDetailsCurrent, GlobalEnd);

                        // Item2 means the block does not fit at all. Nothing from this pass is
                        // kept, and IndexDataGroupEntityStart stays unchanged, so the next pass
                        // rebuilds the whole product on a new sheet.
                        if (tupla.Item2) //Corto por ocupación de fila y vuelve a mover el int
                        {
                            IsAddedWS = true;
                            RepeatIteration = true;
                            AddItemListEntity = false;

                            GroupEntityDetailsCurrent = new List<Kardex>();
                            break;
                        }
                        //Corto por ocupación de fila y vuelve a mover el int en el for
                        if (tupla.Item3)
                        {
                            IsAddedWS = true;
                            RepeatIteration = true;
                            AddItemListEntity = true;

                            AddDataRows = AddDataRows || tupla.Item1;
                            IndexDataGroupEntityStart = tupla.Item4;
                            tuppl.Add(tupla.Item5);
                            GroupEntityDetailsCurrent = new List<Kardex>();

                            break;
                        }
                        RepeatIteration = false;
                        AddItemListEntity = true;


                        AddDataRows = AddDataRows || tupla.Item1;
                        // A change of warehouse closes the previous block. The current item then
                        // opens the next block, and GlobalEnd records that item's index in
                        // GroupEntity.
                        ID_WarehouseAnterior = item.IdWareHouse;
                        //Lsita para almacenar datos de lineas top y botton de la tabla
                        GroupEntityDetailsCurrent = new List<Kardex>() { item };
                        // GlobalEnd is the index in GroupEntity where the current warehouse block
                        // starts. It is passed along with that block.
                        GlobalEnd = i;
                        tuppl.Add(tupla.Item5);
                        continue;
                    }
                    //Si la cantidad en lista de kardex es = 0 entonces se inicia la lista de kardex por bodega
                    else
                    {
                        ID_WarehouseAnterior = item.IdWareHouse;
                        GroupEntityDetailsCurrent = new List<Kardex>() { item };
                        GlobalEnd = i;
                    }
                }

                // The last warehouse block is never closed by a change of warehouse, so it is
                // processed here after the loop.
                if (GroupEntityDetailsCurrent.Count > 0)
                {
                    var tupla = AnalysisDetailsKardexGroupedProductLiability(GroupEntityDetailsCurrent, GlobalEnd);
                    if (tupla.Item2)
                    {
                        IsAddedWS = true;
                        RepeatIteration = true;
                        AddItemListEntity = false;
                        GroupEntityDetailsCurrent = new List<Kardex>();
                    }
                    else if (tupla.Item3)
                    {
                        IsAddedWS = true;
                        RepeatIteration = true;
                        AddItemListEntity = true;
                        AddDataRows = AddDataRows || tupla.Item1;
                        IndexDataGroupEntityStart = tupla.Item4;
                        GroupEntityDetailsCurrent = new List<Kardex>();
                        tuppl.Add(tupla.Item5);
                    }
                    else
                    {
                        RepeatIteration = false;
                        AddItemListEntity = true;
                        AddDataRows = AddDataRows || tupla.Item1;
                        tuppl.Add(tupla.Item5);
                    }
                }


                // When this flag is false, the pass is discarded. The staged rows and coordinates
                // are dropped, and the worksheet's RowIteration is not advanced.
                if (AddItemListEntity)
                {
                    if (AddDataRows)
                    {
                        CoordenadasRowInitialInv.Add(RowIterationBeforeIni);
                        // The header spans four rows, for example rows 5..8 when RowInitialTitles
                        // is 5.
                        CoordinatesTitles.Add((RowInitialTitles, RowInitialTitles + 3));
                        

                        // The movement rows run from RowIterationBeforeIni + 1 to RowIteration -
                        // 1. If there are none, those ranges would be inverted, so the in/out
                        // totals are written as literal zeros instead.
                        if (RowIterationBeforeIni + 1 < RowIteration)
                        {
                            CoordinatesDataEntity.Add((RowIterationBeforeIni + 1, RowIteration - 1));

                            // Each SUM minus SUMIF pair leaves out rows whose column C is blank,
                            // so those rows do not count twice. For example, with movements in
                            // rows 11..20, F gets =SUM(F11:F20) - SUMIF($C11:$C20,"",F11:F20).
                            // Column H is the opening balance in row RowIterationBeforeIni plus
                            // inputs minus outputs, and column L does the same for values.
                            this.ListOfArraysRows.Add((new object[] { "", "", "", "", "Total",
                            $"=SUM(F{RowIterationBeforeIni + 1}:F{RowIteration - 1}) - SUMIF($C{(RowIterationBeforeIni + 1)}:$C{RowIteration - 1},\"\",F{RowIterationBeforeIni + 1}:F{RowIteration - 1})",
                            $"=SUM(G{RowIterationBeforeIni + 1}:G{RowIteration - 1}) - SUMIF($C{(RowIterationBeforeIni + 1)}:$C{RowIteration - 1},\"\",G{RowIterationBeforeIni + 1}:G{RowIteration - 1})",
                            $"=H{RowIterationBeforeIni}+F{RowIteration}-G{RowIteration}", "",
                            $"=SUM(J{RowIterationBeforeIni + 1}:J{RowIteration - 1}) - SUMIF($C{(RowIterationBeforeIni + 1)}:$C{RowIteration - 1},\"\",J{RowIterationBeforeIni + 1}:J{RowIteration - 1})",
                            $"=SUM(K{RowIterationBeforeIni + 1}:K{RowIteration - 1}) - SUMIF($C{(RowIterationBeforeIni + 1)}:$C{RowIteration - 1},\"\",K{RowIterationBeforeIni + 1}:K{RowIteration - 1})",
                            $"=L{RowIterationBeforeIni}+J{RowIteration}-K{RowIteration}" }));
                        }
                        else
                        {
                            this.ListOfArraysRows.Add((new object[] { "", "", "", "", "Total",
                            "0", "0",
                            $"=H{RowIterationBeforeIni}+F{RowIteration}-G{RowIteration}",
                            "",
                            "0", "0",
                            $"=L{RowIterationBeforeIni}+J{RowIteration}-K{RowIteration}" }));
                        }
                        // Each pair is the opening row and the total row. For example, (9, 21)
                        // means the opening row is 9 and the total row is 21.
                        CoordinatesImportsTot.Add((RowIterationBeforeIni, RowIteration));
                        this.RowIteration += 1;
                    
                    }
                    else
                    {
                        if (IsCheked_PrintProduct_OnlyProductsWithMovement)
                        {
                            // The list was reset at the start of this pass, so indexProduct is 0
                            // here. The five rows removed are the four header rows and the
                            // opening-stock row. RowIteration is rolled back by the same count.
                            ListOfArraysRows.RemoveRange(indexProduct, 5);
                            this.RowIteration -= 5;
                        }
                        else
                        {
                            //Coordenadas que empiezan de inv
                            CoordenadasRowInitialInv.Add(RowIterationBeforeIni);

                            CoordinatesTitles.Add((RowInitialTitles, RowInitialTitles + 3));
                            if (RowIterationBeforeIni + 1 < RowIteration)
                            {
                                CoordinatesDataEntity.Add((RowIterationBeforeIni + 1, RowIteration - 1));

                                this.ListOfArraysRows.Add((new object[] { "", "", "", "", "Total",
                            $"=SUM(F{RowIterationBeforeIni + 1}:F{RowIteration - 1}) - SUMIF($C{(RowIterationBeforeIni + 1)}:$C{RowIteration - 1},\"\",F{RowIterationBeforeIni + 1}:F{RowIteration - 1})",
                            $"=SUM(G{RowIterationBeforeIni + 1}:G{RowIteration - 1}) - SUMIF($C{(RowIterationBeforeIni + 1)}:$C{RowIteration - 1},\"\",G{RowIterationBeforeIni + 1}:G{RowIteration - 1})",
                            $"=H{RowIterationBeforeIni}+F{RowIteration}-G{RowIteration}", "",
                            $"=SUM(J{RowIterationBeforeIni + 1}:J{RowIteration - 1}) - SUMIF($C{(RowIterationBeforeIni + 1)}:$C{RowIteration - 1},\"\",J{RowIterationBeforeIni + 1}:J{RowIteration - 1})",
                            $"=SUM(K{RowIterationBeforeIni + 1}:K{RowIteration - 1}) - SUMIF($C{(RowIterationBeforeIni + 1)}:$C{RowIteration - 1},\"\",K{RowIterationBeforeIni + 1}:K{RowIteration - 1})",
                            $"=L{RowIterationBeforeIni}+J{RowIteration}-K{RowIteration}" }));

                            }
                            else
                            {
                                this.ListOfArraysRows.Add((new object[] { "", "", "", "", "Total",
                            "0", "0",
                            $"=H{RowIterationBeforeIni}+F{RowIteration}-G{RowIteration}",
                            "",
                            "0", "0",
                            $"=L{RowIterationBeforeIni}+J{RowIteration}-K{RowIteration}" }));
                            }
                            CoordinatesImportsTot.Add((RowIterationBeforeIni, RowIteration));
                            this.RowIteration += 1;
                        }
                        
                    }

                    // RemoveValueFile runs only after the pass is committed. Results from an
                    // abandoned pass are not applied, because each pass rebuilds tuppl.
                    tuppl.ForEach(RemoveValueFile);
                    
                    // The last worksheet is the one filled in this pass. Saving its RowIteration
                    // lets the next product, or the next pass, continue below these rows.
                    WSpList[WSpList.Count - 1].RowIteration = this.RowIteration;
                    WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(this.ListOfArraysRows);
                    //Registro de coordenadas de hojas de calculo de movimientos de productos en Kardex Global
                    WSpList[WSpList.Count - 1].CoordinatesDataEntity.AddRange(CoordinatesDataEntity);
                    //Registro de coordenadas de caracteristicas
                    WSpList[WSpList.Count - 1].CoordinatesCharact.AddRange(this.CoordinatesCharact);
                    //Registro de coordenadas de lineas de los titulos
                    WSpList[WSpList.Count - 1].CoordinatesTitleEntity.AddRange(CoordinatesTitles);
                    //Registro de coordenadas principales de la tabla de productos cantidad y valores
                    WSpList[WSpList.Count - 1].CoordinatesImportsTotEntity.AddRange(CoordinatesImportsTot);
                    //Registro de coordenadas de la fila de inventario inicial
                    WSpList[WSpList.Count - 1].CoordinatesRowInitialInv.AddRange(CoordenadasRowInitialInv);
                }

            } while (RepeatIteration);
        }

        private async Task<WorksheetProperties> AddNewWorksheetGlobalKardex (WorksheetProperties WSpParam, Excel.Worksheet wsAdd)
        {
            string ProductIni = string.Empty;
            string ProductFin = string.Empty;
            // The progress label and mode are saved here. They are restored after the titles are
            // written, so the progress bar goes back to its previous state.
            string previewLabel = dkr.DescriptionLabelProgress;
            bool previewIndeterminate = dkr.IsIndeterminate;
            WSpParam.Worksheet = wsAdd;
            WSpParam.RowInitialValues = RowInitialValues;
            //Seteo los detalles de mi worksheet
            WSpParam.RowIteration = RowInitialValues;

            // Progress properties are changed on the UI thread through the dispatcher.
            Application.Current.Dispatcher.Invoke(SetProgressNewWorksheet);

            try
            {
                // The titles are written off the UI thread. On cancellation, the sheet is still
                // returned with its RowIteration at RowInitialValues.
                await Task.Run(() => WriteTitlesGlobalKardex(WSpParam, ProductIni, ProductFin), dkr.CancelTokenGlobal.Token);
            }
            catch (TaskCanceledException)
            {
                Console.WriteLine("Se cancelo títulos de kardex global");
            }

            //Establece el estilo y último progreso de la barra
            await Application.Current.Dispatcher.InvokeAsync(() => {

                dkr.DescriptionLabelProgress = previewLabel;
                dkr.IsIndeterminate = previewIndeterminate;
            });

            return WSpParam;
        }

        /// <summary>
        /// Writes the block of one warehouse of the product (GroupEntity, whose first row is at
        /// IndexGE among the product's rows) from RowIteration on the rows and the characteristic
        /// coordinates of the product; the product's titles, opening and totals are recorded by the
        /// caller.
        /// </summary>
        private (bool, bool, bool, int, (bool, bool, bool)) AnalysisDetailsKardexGroupedProductLiability(List<Kardex> GroupEntity, int IndexGE)
        {
            SKGRPTRPT6 block = new SKGRPTRPT6 { RowIteration = RowIteration, RowInitialTitles = RowInitialTitles, ListOfArraysRows = ListOfArraysRows, CoordinatesCharact = CoordinatesCharact };
            var result = DocumentAPressExcelEntityWareHouse(GroupEntity, IndexGE, ref block);
            RowIteration = block.RowIteration;
            return result;
        }

        /// <summary>
        /// Keeps in the newest sheet the series, customs and lot columns that a block needs.
        /// </summary>
        private void RemoveValueFile((bool, bool, bool) RequiresColumns) => SetRequiresColumns(RequiresColumns);

        private void SetProgressNewWorksheet() => ShowGeneratingHeadersProgress();

        /// <summary>
        /// Titles of a new sheet of the global kardex: the column titles and their bands, as the
        /// warehouse kardex has them, under the heading of the global kardex for the product range
        /// (an empty range is taken from the product search). The styles start from column A, take
        /// the labels of the totals and the characteristics from E (Almacén) and the units and
        /// amounts from their bands.
        /// </summary>
        private void WriteTitlesGlobalKardex(WorksheetProperties WSpParam, string ProductIni, string ProductFin)
        {
            HeaderColumns(WSpParam);
            WSpParam.ColumnInRange = 1;
            WSpParam.ColumnInTotal = WSpParam.ColumnInCharact = 5;
            WSpParam.ColumnInUnits = columnInUnits;
            WSpParam.ColumnImportsTotal = columnInImports;
            Application.Current.Dispatcher.Invoke(() => ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet
            {
                Workbook = wb,
                Worksheet = WSpParam.Worksheet,
                FirstColumn = 1,
                LastColumn = 10,
                SystemName = RuntimeEnvironment.SystemName,
                SystemVersion = RuntimeEnvironment.Version,
                DTGeneration = DateTime.Now,
                Company = Settings.Default.CompanyName,
                ExportTitle = IsChecked_ProductState_All ? "Kardex Global Todos los Productos" : IsChecked_ProductState_ActiveProduct ? "Kardex Global Productos Activos" : IsChecked_ProductState_InactiveProduct ? "Kardex Global Productos Inactivos" : "",
                DescriptionLabel1 = $"Del {InitialDate:dd/MM/yyyy} Al {FinalDate:dd/MM/yyyy}",
                DescriptionLabel2 = $"Del Producto: {(ProductIni == "" ? this.ProductIni : ProductIni)} {(ProductFin == "" ? this.ProductFin : ProductFin)}"
            }));
        }
    }
}
