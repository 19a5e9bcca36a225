/*
 * Builds the inventory report workbook in a fixed order of awaited stages: reset column markers,
 * read the first worksheet's properties, consolidate values on a background task, reorder
 * worksheets, adjust columns and filters, finish the sheets, then save. Every stage shares the
 * instance's state and the global cancellation token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    internal partial class InventoryReportViewModel : ProductViewModelBase
    {
        public async Task GenerateReport(List<ProductInventory> ListProductInventory, int RowInitialValues, bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, ProductPrint ProductPrintItem)
        {
            columnInvIniUnit = -1;
            columnInvIniImport = -1;

            // The list is rebuilt on every run, starting from the properties of the workbook's
            // first worksheet.
            WSpList = new List<WorksheetProperties>() { await WSInitialWorksheetProperties(new WorksheetProperties(), wb.Worksheets[1]) };

            // If the token is already cancelled, awaiting this throws, so no later stage runs and
            // the progress indicator stays visible.
            await Task.Run(() => ConsolidateValuesHistoryChainedSerialAvgCost(), CancelTokenGlobal.Token);

            await ReorderWorksheetsAsync();

            await AdjustingColumnsAndFilter();

            await PrepareFinalWorksheetsAsync();

            options = UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor();

            options.CancellationToken = CancelTokenGlobal.Token;

            await SavingFinalExcel();

            // Reached only when every stage finished without throwing.
            VisibilityProgress = Visibility.Collapsed;
            IsIndeterminate = false;
        }
    }
}
