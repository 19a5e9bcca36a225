using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using static Tablero_Comercial.Domain.PropertyNotify.SingletonClassGlobal;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    /// <summary>
    /// Form values and steps of the two workbooks that CreateExcelResultsAsync (low-rotation
    /// products) and CreateExcelGroupedResultsAsync (purchases by product or supplier) write:
    /// load, body, titles, the program's mark and how the sheets show.
    /// </summary>
    internal partial class PurchaseReportViewModel : DocumentViewModelBase
    {
        #region [ BAJA ROTACIÓN ]
        /// <summary>
        /// Warehouse of the low-rotation sheet: its id and its name.
        /// </summary>
        public (int code, string name) StoreSelected { get; set; }

        /// <summary>
        /// Text boxes of the low-rotation sheet: the most units sold for a product to count as
        /// without sale, and the highest rotation percentage.
        /// </summary>
        public TextBoxValue InventoryWithoutSale { get; } = new TextBoxValue();
        public TextBoxValue InventoryPercentage { get; } = new TextBoxValue();

        /// <summary>
        /// Text typed in a box of the form.
        /// </summary>
        internal sealed class TextBoxValue
        {
            public string ValueTB { get; set; } = "0";
        }

        private readonly MessageBoxERP _messageBox = new MessageBoxERP();

        /// <summary>
        /// Row of the column titles under the title block that UtilitiesForExcel.TitlesMain writes.
        /// </summary>
        private const int RowTitlesOfColumns = 7;
        #endregion

        #region [ PASOS DEL LIBRO ]
        /// <summary>
        /// Runs the loader of each sheet, then writes its rows (its column titles first) from the
        /// row of the column titles.
        /// </summary>
        private async Task CreateBody(List<WorksheetProperties> sheets)
        {
            foreach (var wsp in sheets)
            {
                if (wsp.functionCalled != null) await wsp.functionCalled();
                wsp.RowInitialValues = RowTitlesOfColumns;
                wsp.RowIteration = RowTitlesOfColumns + wsp.ListOfArraysRows.Count;
            }
            UtilitiesForExcel.MultisheetDataInserter(sheets);
        }

        /// <summary>
        /// Title block of each written sheet: its name, its period and its filter, over its
        /// column titles; its data then starts on the row below them.
        /// </summary>
        private Task CreateTitles(List<MovementDetail> movements, List<WorksheetProperties> sheets)
        {
            foreach (var wsp in sheets.Where(x => x.ListOfArraysRows.Any()))
            {
                (wsp.RowInitialValues, _) = UtilitiesForExcel.TitlesMain(wsp.Worksheet, wsp.ListOfArraysRows[0].ToList(), wsp.WorksheetName,
                    $"Del {wsp.InitialDate:dd/MM/yyyy} al {wsp.FinalDate:dd/MM/yyyy}", wsp.Filter);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The program's mark, the first cell of each sheet's title block, in the colour of the
        /// column titles.
        /// </summary>
        private Task CreateLogo()
        {
            foreach (Excel.Worksheet sheet in wb.Worksheets)
            {
                sheet.Range["A1"].Font.Color = ColorTranslator.FromHtml("#343A89");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// How the sheets show: columns fitted to their content, titles frozen above the data
        /// and no gridlines.
        /// </summary>
        private Task CreateAppearanceReport(List<WorksheetProperties> sheets)
        {
            foreach (var wsp in sheets)
            {
                wsp.Worksheet.Columns.AutoFit();
                wsp.Worksheet.Activate();
                wsp.Worksheet.Application.ActiveWindow.SplitRow = wsp.RowInitialValues - 1;
                wsp.Worksheet.Application.ActiveWindow.FreezePanes = true;
                wsp.Worksheet.Application.ActiveWindow.DisplayGridlines = false;
            }
            return Task.CompletedTask;
        }
        #endregion

        #region [ AGRUPADO ]
        /// <summary>
        /// The first sheet of the grouped report becomes the sheet in progress, alone in the list.
        /// </summary>
        private Task<WorksheetProperties> PrepareGroupedWorksheet(WorksheetProperties wsp, Excel.Worksheet worksheet)
        {
            wsp.Worksheet = worksheet;
            WSpList.Clear();
            WSpList.Add(wsp);
            return Task.FromResult(wsp);
        }

        private void ApplyGroupedDocumentStyle() => GlobalResourceStyles.setDocumentStyleExcelFormat(WSp);

        /// <summary>
        /// Reads the purchases of the form's filter and sums them by product or by supplier: one
        /// row per group with its code, name, units, net and total, under the column titles.
        /// </summary>
        private async Task LoadGroupedDataAsync()
        {
            await SearchMovementsDetailAsyncGeneral();
            bool byProduct = IsChecked_Grouped_Product;
            WSp.WorksheetName = byProduct ? "Reporte de compras agrupado por producto" : "Reporte de compras agrupado por proveedor";
            (WSp.InitialDate, WSp.FinalDate) = (InitialDate, FinalDate);
            WSp.ListOfArraysRows = new List<object[]> { new object[] { "Código", byProduct ? "Producto" : "Proveedor", "Unidades", "Neto", "Total" } };
            WSp.ListOfArraysRows.AddRange(ListMovementsDetail.GroupBy(x => byProduct ? x.ProductCode : x.CodeCustumerProvider).Select(group => new object[]
            {
                group.Key, byProduct ? group.First().ProductName : group.First().NameCustumerProvider, group.Sum(x => x.Units), group.Sum(x => x.Net), group.Sum(x => x.Total)
            }));
            WSp.Columns = WSp.ListOfArraysRows[0].Length;
        }

        private Task CreateGroupedBody() => CreateBody(WSpList);

        /// <summary>
        /// Titles, the program's mark and how the grouped sheet shows.
        /// </summary>
        private async Task CreateGroupedAppearanceReport()
        {
            await CreateTitles(ListMovementsDetail, WSpList);
            await CreateLogo();
            await CreateAppearanceReport(WSpList);
        }

        /// <summary>
        /// The grouped report is done: the program is no longer busy and the user is told.
        /// </summary>
        private void FinishGroupedReport()
        {
            Singleton.IsWorking = false;
            Singleton.IsAnimation = false;
            _messageBox.MessageBoxERPShow("El documento ha sido creado con exito", GeneralConstants.TituloMSGBoxAdvertencia, MessageBoxButton.OK, MessageBoxIcon.Information);
        }
        #endregion
    }
}
