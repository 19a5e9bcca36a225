/*
 * Builds a purchase report as an Excel workbook and saves it to the given path. It starts Excel
 * through interop and keeps the application, workbook and first worksheet in the shared app, wb
 * and ws fields. It then builds a filter from the product and supplier search ranges, the dates,
 * the classifications and the selected concepts, and fetches the matching movement details on a
 * background task. That list goes to the summarized or the detailed generator, which fill the
 * workbook. Finally the first sheet is activated, the file is saved and Excel is closed.
 */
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
        /// <summary>
        /// Summarized takes precedence when both form flags are set. If neither is set, the empty
        /// workbook is still saved.
        /// </summary>
        public async Task GenerateReportAsync(string path, bool IsChecked_Grouped_Product, bool IsChecked_Grouped_Supplier, bool IsChecked_Form_Detailed,
            bool IsChecked_Form_Summarized, List<SelectItem> listOfDocumentPlus, List<SelectItem> listOfMovementPlus)
        {
            #region prepare excel creator

            Mouse.OverrideCursor = Cursors.Wait;
            app = new Microsoft.Office.Interop.Excel.Application();
            wb = app.Workbooks.Add(Type.Missing);
            ws = (Worksheet)wb.Worksheets[1];
            // The same column count is passed to whichever generator runs.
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

            // Product grouping wins when both grouping flags are checked. With neither,
            // GroupDocument keeps the FilterReport default.
            if (IsChecked_Grouped_Product)
                Filter.GroupDocument = TypeGroupDocument.ByProduct;
            else if (IsChecked_Grouped_Supplier)
                Filter.GroupDocument = TypeGroupDocument.ByProvider;

            ValueProgress = 0;
            IsIndeterminate = true;
            // This is the total step count shown in the progress label. A detailed report shows
            // "Proceso 1 / 9"; any other form shows "Proceso 1 / 4".
            var result = IsChecked_Form_Detailed ? 9 : 4;
            VisibilityProgress = Visibility.Visible;
            DescriptionLabelProgress = $"Proceso 1 / {result} Consultando Base de Datos";

            #endregion

            #region Data

            // The query runs on a thread-pool task so the UI thread is not blocked while the
            // database is read.
            await Task.Run(async () =>
            {
                ListMovementsDetail = await ServiceMovementDetail.MovementReportAsync(Filter);
            }, CancelTokenGlobal.Token);

            #endregion

            #region Report Summarized

            if (IsChecked_Form_Summarized)
                await GenerateReportSummarizedAsync(ListMovementsDetail, ColumnsTotal, IsChecked_Grouped_Product, IsChecked_Grouped_Supplier);
            #endregion

            #region Report Detailed

            else if (IsChecked_Form_Detailed)
                await GenerateReportDetailedAsync(ListMovementsDetail, ColumnsTotal, IsChecked_Grouped_Product, IsChecked_Grouped_Supplier,
                    listOfDocumentPlus, listOfMovementPlus);

            #endregion

            #region finalizar y guardar el Excel

            // Activating the first sheet before saving makes it the sheet shown when the file is
            // opened.
            wb.Activate();
            ((Worksheet)wb.Worksheets[1]).Activate();
            wb.SaveAs(path, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            wb.Close(true);
            // This ends the Excel instance created at the start, so each call runs its own Excel
            // session.
            app.Quit();
            await Task.Delay(0);

            #endregion
        }
    }
}
