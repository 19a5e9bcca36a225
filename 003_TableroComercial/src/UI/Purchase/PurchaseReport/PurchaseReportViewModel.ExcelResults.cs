/*
 * Builds a purchase report workbook in a fixed order on the shared workbook wb. The first
 * worksheet is described by a WorksheetProperties entry whose functionCalled delegate loads
 * low-rotation product data into that same list. The document style is applied on the UI thread,
 * preparation runs as a background task, and then the body, titles, logo and appearance are
 * written one after another. The grouped method follows the same order for its own layout, and
 * both finish on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using System.Diagnostics;
using static Tablero_Comercial.Domain.PropertyNotify.SingletonClassGlobal;

namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    internal partial class PurchaseReportViewModel: DocumentViewModelBase
    {
        public async Task CreateExcelResultsAsync(List<Entities.Domain.MovementDetail> ListMovementsDetail, bool IsChecked_Grouped_Product, bool IsChecked_Grouped_Supplier, List<SelectItem> listOfDocumentPlus, List<SelectItem> listOfMovementPlus, int RowInitialValues)
        {

            // Each entry describes one worksheet, and the list is handed to the loader delegate as
            // well as to CreateBody, CreateTitles and CreateAppearanceReport.
            List<WorksheetProperties> WSpList = new List<WorksheetProperties>();

            int? columnUnits = -1, columnPrice = -1, columnNeto = -1, columDiscount = -1, columnNetoDiscount = -1,columnTax = -1,columnTotal = -1;
            WSpList.Add(new WorksheetProperties()
            {
                NameWorksheet = (Excel.Worksheet)wb.Worksheets[1],
                I_WSName = 0,
                I_WSFinalCol = 21,
                InitialDate = InitialDate,
                FinalDate = FinalDate,
            });
            // The delegate is only stored here, not run. The text box values are parsed when it is
            // invoked, so non-numeric input in InventoryWithoutSale or InventoryPercentage throws
            // a FormatException at that point rather than during setup.
            WSpList.Last().functionCalled = async delegate
            {
               await Tablero_Comercial.Data.Inventory.LowRotationProduct.LoadDataLowRotationProduct((int)StoreSelected.code, InitialDate, FinalDate, Int32.Parse(InventoryWithoutSale.ValueTB), Int32.Parse(InventoryPercentage.ValueTB), WSpList, CancelTokenGlobal);
            };

            Stopwatch stopwatch = Stopwatch.StartNew();
            // Awaiting InvokeAsync makes the styling finish on the UI thread before the background
            // step starts.
            await Application.Current.Dispatcher.InvokeAsync(delegate
            {
                GlobalResourceStyles.setDocumentStyleExcelFormat(WSp);

            });
            //se corre en una tarea en segundo plano para controlar la tread dispatcher
            await Task.Run(async delegate
            {
                // Empties the caller's list in place, so the caller also sees it empty afterwards.
                ListMovementsDetail.Clear();
                GlobalData_Documents.InitializeDictionary();
            }, CancelTokenGlobal.Token);

            Console.WriteLine("Duración Procesamiento:" + stopwatch.ElapsedMilliseconds.ToString("N0"));

            // These steps run strictly in sequence. If CancelTokenGlobal was already cancelled
            // when Task.Run was called, that await throws and none of them run.
            await CreateBody(WSpList);
            await CreateTitles(ListMovementsDetail, WSpList);
            await CreateLogo();

            //--despliegue en papel o en pantalla
            await CreateAppearanceReport(WSpList);
            // This is reached only when every step above completed without throwing; an exception
            // leaves IsWorking and IsAnimation set.
            await Application.Current.Dispatcher.InvokeAsync(delegate
            {
                Singleton.IsWorking = false;
                Singleton.IsAnimation = false;
                _messageBox.MessageBoxERPShow("El documento ha sido creado con exito", GeneralConstants.TituloMSGBoxAdvertencia, MessageBoxButton.OK, MessageBoxIcon.Information);
            });
        }

        public async Task CreateExcelGroupedResultsAsync(List<Entities.Domain.MovementDetail> ListMovementsDetail, bool IsChecked_Grouped_Product, bool IsChecked_Grouped_Supplier, int RowInitialValues)
        {

            List<WorksheetProperties> WSpList = new List<WorksheetProperties>();

            int Columns = 1;
            int? columnPrice = -1, columnUnits = -1, columnNeto = -1, columDiscount = -1, columnNetoDiscount = -1, columnTax = -1, columnTotal = -1;
            WSpList.Add(await PrepareGroupedWorksheet(new WorksheetProperties(), (Excel.Worksheet)wb.Worksheets[1]));

            Stopwatch stopwatch = Stopwatch.StartNew();
            await Application.Current.Dispatcher.InvokeAsync(ApplyGroupedDocumentStyle);
            await Task.Run(() => LoadGroupedDataAsync(), CancelTokenGlobal.Token);

            Console.WriteLine("Duración Procesamiento:" + stopwatch.ElapsedMilliseconds.ToString("N0"));

            await CreateGroupedBody();
            await CreateGroupedAppearanceReport();
            // Unlike the awaited dispatcher calls, Invoke blocks the calling thread until
            // FinishGroupedReport has run on the UI thread.
            Application.Current.Dispatcher.Invoke(FinishGroupedReport);
            await Task.FromResult(Task.CompletedTask);
        }
    }
}
