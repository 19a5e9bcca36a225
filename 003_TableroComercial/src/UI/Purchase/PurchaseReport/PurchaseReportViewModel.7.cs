using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Office.Interop.Excel;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using Tablero_Comercial.Properties;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Window = System.Windows.Window;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Tablero_Comercial.Persistence.Service.Domain;
using System.Threading.Tasks;


namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    partial class PurchaseReportViewModel : DocumentViewModelBase
    {
        public async Task GenerateReportAsync(string path, bool IsChecked_Grouped_Product, bool IsChecked_Grouped_Supplier, bool IsChecked_Form_Detailed,
            bool IsChecked_Form_Summarized, List<SelectItem> listOfDocumentPlus, List<SelectItem> listOfMovementPlus)
        {
            #region prepare excel creator

            Mouse.OverrideCursor = Cursors.Wait;
            app = new Microsoft.Office.Interop.Excel.Application();
            wb = app.Workbooks.Add(Type.Missing);
            int ColumnsTotal = 8;
            List<MovementDetail> ListMovementsDetail = new List<MovementDetail>();
            var Filter = new FilterReport()
            {
                InitialCode = SearchAproxProductContext.SearchSelectInitial.Code,
                FinalCode = SearchAproxProductContext.SearchSelectFinal.Code,
                InitialCodeCustumerProvider = SearchAproxSupplierContext.SearchSelectInitial.Code,
                FinalCodeCustumerProvider = SearchAproxSupplierContext.SearchSelectFinal.Code,
                InitialDate = this.InitialDate,
                FinalDate = this.FinalDate,
                ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true),
                ClassificationSupplier = Classification.ConvertToListArrayFromArrayClassfier(ClassificationSupplier.ArrayOfClassifier, true),
                TypeReportValue = TypeReport.DocumentBuy,
                IdConceptDocument = string.Join(",", ConceptContentViewModel.SelectList.Select(item => item.Id).ToList()),
            }; // aqui agarramos solo las compras

            // Product grouping wins if both options are checked. If neither is, GroupDocument is
            // left at its default.
            if (IsChecked_Grouped_Product)
                Filter.GroupDocument = TypeGroupDocument.ByProduct;
            else if (IsChecked_Grouped_Supplier)
                Filter.GroupDocument = TypeGroupDocument.ByProvider;

            ValueProgress = 0;
            IsIndeterminate = true;
            // The step count shown in the progress label is 9 for the detailed form and 4 for the
            // others, but the summarized form then changes the label to "2 / 3".
            var result = IsChecked_Form_Detailed ? 9 : 4;
            VisibilityProgress = Visibility.Visible;
            DescriptionLabelProgress = $"Proceso 1 / {result} Consultando Base de Datos";

            #endregion

            #region Data

            // The database query runs off the UI thread. If CancelTokenGlobal is already
            // cancelled, the awaited Task.Run throws, and the workbook is neither saved nor
            // closed.
            await Task.Run(async () =>
            {
                ListMovementsDetail = await ServiceMovementDetail.MovementReportAsync(Filter);
            }, CancelTokenGlobal.Token);

            #endregion

            #region Report Summarized

            // Summarized takes priority over detailed. If neither form is checked, the workbook is
            // saved without any report sheet.
            if (IsChecked_Form_Summarized)
                await GenerateReportSummarizedAsync(ListMovementsDetail, ColumnsTotal, IsChecked_Grouped_Product, IsChecked_Grouped_Supplier);
            #endregion

            #region Report Detailed

            else if (IsChecked_Form_Detailed)
                await GenerateReportDetailedAsync(ListMovementsDetail, ColumnsTotal, IsChecked_Grouped_Product, IsChecked_Grouped_Supplier,
                    listOfDocumentPlus, listOfMovementPlus);

            #endregion

            #region finalizar y guardar el Excel

            // Sheet 1 is activated so the saved file opens on the first sheet.
            wb.Activate();
            ((Worksheet)wb.Worksheets[1]).Activate();
            wb.SaveAs(path, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            // Closing with true saves any changes, and Quit ends the Excel process that was
            // started above. Neither step runs if an earlier step throws.
            wb.Close(true);
            app.Quit();
            await Task.Delay(0);

            #endregion
        }

        public async Task GenerateReportSummarizedAsync(List<MovementDetail> ListMovementsDetail, int RowInitialValues, bool IsChecked_Grouped_Product, bool IsChecked_Grouped_Supplier)
        {
            DescriptionLabelProgress = "Proceso 2 / 3 Procesando Datos";
            int columnUnits = 0, columnPrice = 0, columnNeto = 0, columDiscount = 0, columnNetoDiscount = 0, columnTax = 0, columnTotal = 0, Columns = 0;
            List<WorksheetProperties> WSpList = new List<WorksheetProperties>();
            // The first report sheet is added after the last existing sheet, so it does not
            // replace the workbook's default sheet.
            WSpList.Add(await CreateWorksheetForReportAsync(new WorksheetProperties(), wb.Worksheets.Add(Type.Missing, wb.Sheets[wb.Sheets.Count])));

            await AddSummaryRowAsync(ListMovementsDetail);

            await Task.Delay(0);

            async Task AddSummaryRowAsync(List<MovementDetail> GroupEntity)
            {
                // An empty or null list writes no row at all, so the sheet keeps only its header
                // and column titles.
                if (GroupEntity == null || GroupEntity.Count == 0)
                    return;

                // A new sheet is started once the current one reaches 1,000,000 rows, which keeps
                // each sheet under Excel's limit of 1,048,576 rows. The check runs before the row
                // is added, so a sheet can hold at most one more row than the threshold.
                if (WSpList[WSpList.Count - 1].RowIteration >= 1000000)
                    WSpList.Add(await CreateWorksheetForReportAsync(new WorksheetProperties(), wb.Worksheets.Add(Type.Missing, wb.Sheets[wb.Sheets.Count])));

                var idDocument = -1;
                double Units = 0, Subtotal = 0, Discounts = 0, Taxes = 0, Total = 0;
                foreach (var Entity in GroupEntity)
                {
                    // A line is summed only when its IdMovent differs from the one just before it.
                    // This means consecutive lines with the same movement id count once, using the
                    // first one's values. Lines with a repeated id that are not next to each other
                    // are each counted, so the result depends on the order of the query output.
                    if (Entity.IdMovent != idDocument)
                    {
                        Units += Entity.Units;
                        Subtotal += Entity.Net;
                        Discounts += Entity.Discounts;
                        Taxes += Entity.Taxe;
                        Total += Entity.Total;
                    }
                    idDocument = Entity.IdMovent;
                }

                List<object> List = new List<object>();
                // The order of the values must match the column titles built in
                // CreateWorksheetForReportAsync. The product grouping has 10 values and the
                // supplier grouping has 8. If neither grouping is checked, only the five totals
                // are written under three titles.
                if (IsChecked_Grouped_Product)
                {
                    // Descriptive fields are taken from the first line of the group. The whole
                    // list is passed in as one group, so these fields come from its first element.
                    List.Add(GroupEntity[0].ProductCode.NormaliceTextCodesForExcel()); // codigo
                    List.Add(GroupEntity[0].ProductName); //producto
                    List.Add(Units); // unidades
                    List.Add(GroupEntity[0].Abbreviation); // UM
                    List.Add(GroupEntity[0].Price); // precio
                }
                else if (IsChecked_Grouped_Supplier)
                {
                    List.Add(GroupEntity[0].CodeCustumerProvider.NormaliceTextCodesForExcel());
                    List.Add(GroupEntity[0].NameCustumerProvider);
                    List.Add(Units);
                }
                List.Add(Subtotal);
                List.Add(Discounts);
                // Neto-Desc is worked out here rather than read from the data. For example, a net
                // of 1000 with 150 of discount gives 850.
                List.Add(Subtotal - Discounts);
                List.Add(Taxes);
                List.Add(Total);
                WSpList[WSpList.Count - 1].ListOfArraysRows.Add(List.ToArray());
                WSpList[WSpList.Count - 1].RowIteration++;
            }

            async Task<WorksheetProperties> CreateWorksheetForReportAsync(WorksheetProperties WSpParam, Worksheet wsAdd)
            {
                string ProductIni = string.Empty, ProductFin = string.Empty, CustomerIni = string.Empty, CustomerFin = string.Empty;

                // The progress label and indeterminate state are saved here and restored after the
                // header is built, so that creating an extra sheet does not leave the progress
                // display changed.
                string previewLabel = DescriptionLabelProgress;
                bool previewIndeterminate = IsIndeterminate;
                WSpParam.Worksheet = wsAdd;
                // ColumnsTotal, which is 8, arrives here as RowInitialValues, so the data starts
                // counting from row 8, just below the column titles on row 7. RowIteration also
                // begins at 8, which means the limit check counts those header rows too.
                WSpParam.RowInitialValues = RowInitialValues;
                WSpParam.RowIteration = RowInitialValues;

                // ui
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    ProductIni = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectInitial.Code) ? "(Ninguno)" : SearchAproxProductContext.SearchSelectInitial.Code;
                    ProductFin = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectFinal.Code) ? "" : "Al: " + SearchAproxProductContext.SearchSelectFinal.Code;
                    CustomerIni = string.IsNullOrEmpty(SearchAproxSupplierContext.SearchSelectInitial.Code) ? "(Ninguno)" : SearchAproxSupplierContext.SearchSelectInitial.Code;
                    CustomerFin = string.IsNullOrEmpty(SearchAproxSupplierContext.SearchSelectFinal.Code) ? "" : "Al: " + SearchAproxSupplierContext.SearchSelectFinal.Code;
                });

                try
                {
                    await Task.Run(() => {
                        // create Header
                        ParamsHeaderExportWorksheet ParamsHeaderExportWorksheet = new ParamsHeaderExportWorksheet();
                        ParamsHeaderExportWorksheet.Workbook = wb;
                        ParamsHeaderExportWorksheet.Worksheet = WSpParam.Worksheet;
                        ParamsHeaderExportWorksheet.FirstColumn = 1;
                        ParamsHeaderExportWorksheet.LastColumn = 10;
                        ParamsHeaderExportWorksheet.SystemName = RuntimeEnvironment.SystemName;
                        ParamsHeaderExportWorksheet.SystemVersion = RuntimeEnvironment.Version;
                        ParamsHeaderExportWorksheet.DTGeneration = DateTime.Now;
                        ParamsHeaderExportWorksheet.Company = Settings.Default.CompanyName;
                        ParamsHeaderExportWorksheet.ExportTitle = IsChecked_Grouped_Product ? "Reporte de Compras Resumido por producto" : IsChecked_Grouped_Supplier ? "Reporte de Compras Resumido por proveedor" : "";
                        ParamsHeaderExportWorksheet.DescriptionLabel1 = string.Format("Del {0:dd/MM/yyyy} Al {1:dd/MM/yyyy}", InitialDate, FinalDate);
                        ParamsHeaderExportWorksheet.DescriptionLabel2 = IsChecked_Grouped_Product ? "Del Producto: " + ProductIni + " " + ProductFin :
                                                                    IsChecked_Grouped_Supplier ? "Del Producto: " + ProductIni + " " + ProductFin + "   Del Proveedor: " + CustomerIni + " " + CustomerFin : "";

                        ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(ParamsHeaderExportWorksheet);
                        //- - - - - - - - - - finalizar el header - - - - - - - - -

                        //- - - - - - - - - - CONSTRUIR COLUMNAS EN EXCEL - - - - - - - - -
                        var List = new List<object> { "Código" };
                        if (IsChecked_Grouped_Product)
                            List.Add("Producto");
                        else if (IsChecked_Grouped_Supplier)
                            List.Add("Proveedor");

                        List.Add("Unidades");
                        // Each column index is List.Count just after its title is added, so it is
                        // 1-based and matches the Excel column number. For example, with product
                        // grouping, Units lands in column 3 and Total in column 10.
                        columnUnits = List.Count;

                        if (IsChecked_Grouped_Product)
                        {
                            List.Add("UM");
                            List.Add("Precio");
                            columnPrice = List.Count;
                        }
                        List.Add("Neto"); columnNeto = List.Count;


                        List.Add("Descuento"); columDiscount = List.Count;
                        List.Add("Neto-Desc"); columnNetoDiscount = List.Count;

                        List.Add("Impuesto"); columnTax = List.Count;
                        List.Add("Total"); columnTotal = List.Count;

                        Columns = List.Count;

                        ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet ParamsHeadColumnsExcel = new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet();
                        ParamsHeadColumnsExcel.Workbook = wb;
                        ParamsHeadColumnsExcel.Worksheet = WSpParam.Worksheet;
                        ParamsHeadColumnsExcel.ColumnHeaders = List.ToArray();
                        ParamsHeadColumnsExcel.Row = 7;
                        ParamsHeadColumnsExcel.LeftColumn = 1;
                        ParamsHeadColumnsExcel.IsWithAutoFilter = true;
                        ParamsHeadColumnsExcel.InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders;
                        ParamsHeadColumnsExcel.FontColor = RuntimeEnvironment.FontColorHeaders;

                        ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(ParamsHeadColumnsExcel);
                        //- - - - - - - - - - FIN DE CONSTRUIR COLUMNAS EN EXCEL - - - - - - - - -
                    }, CancelTokenGlobal.Token);
                }
                catch (TaskCanceledException)
                {
                    Console.WriteLine("Se cancelo la creación de títulos de reporte de compras resumido");
                }

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => {
                    IsIndeterminate = previewIndeterminate;
                    DescriptionLabelProgress = previewLabel;
                });

                return await Task.FromResult<WorksheetProperties>(WSpParam);
            }
        }
    }
}
