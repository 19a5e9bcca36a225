/*
 * Builds a warehouse kardex report as an Excel workbook and saves it at a given path, for either a
 * global or a per-store inventory type. GenerateReportExcel starts Excel and turns the checked
 * options into a FilterReport: product and store code ranges, dates, classification, product
 * status and kardex order. It also shows progress. For the store type it queries the warehouse
 * table and store XML through the UI dispatcher. It then flattens the loaded kardex into one list
 * for GenerateReportStoreAsync, each product's own row followed by its movements. The global type
 * hands over to GenerateReportGlobalAsync, and the workbook is then saved and closed.
 */
using TelneLin.SDKCom;
using LiveCharts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Dashboard;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    partial class KardexProductsViewModel : ProductViewModelBase
    {
        /// <summary>
        /// Direct queries of the warehouse kardex made by GenerateReportExcel.
        /// </summary>
        readonly KardexProductsDataBase database = new KardexProductsDataBase();

        /// <summary>
        /// The kardex being generated, whose loaded rows GenerateReportExcel takes per product.
        /// </summary>
        KardexProductsViewModel currentProduct => this;

        /// <summary>
        /// The loaded warehouse kardex, one list per product and warehouse (its opening row and its
        /// movements), for the product state checked ("True"); with no state checked, none.
        /// </summary>
        List<List<Kardex>> GetListOfIvenKardexEntityWithFilterToGenerateKardex(string IsChecked_ProductState_All, string IsChecked_ProductState_ActiveProduct, string IsChecked_ProductState_InactiveProduct)
        {
            // Each flag arrives as bool.ToString(), so it matches bool.TrueString only when it was
            // checked; for example "False","True","False" passes. With no flag equal to "True" the
            // result is an empty list, and the report gets no rows.
            if (!new[] { IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct }.Contains(bool.TrueString))
                return new List<List<Kardex>>();
            // Which flag is set does not change the rows. Every loaded product yields a list whose
            // first row is the product's own entry, followed by its movements; a product with two
            // movements gives three rows in that order.
            return ListedMovementsToProducts.Select(x => new List<Kardex> { x }.Concat(x.ListedMovementsToProducts).ToList()).ToList();
        }

        /// <summary>
        /// Options are chosen by order: among the state flags and among the order flags the first
        /// true one wins, and the Global type is tried before Store. With neither type checked no
        /// data is gathered, but the empty workbook is still saved at path.
        /// </summary>
        public async Task GenerateReportExcel(string path,
            bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct,
            bool IsChecked_PresentationOrder_ByCapture, bool IsChecked_PresentationOrder_ByDate_Capture, bool IsChecked_PresentationOrder_ByDate_ModelDoc_Capture,
            bool IsChecked_InventoryType_Global, bool IsCheked_PrintProduct_OnlyProductsWithMovement, bool IsChecked_InventoryType_Store)
        {
            // Mouse.OverrideCursor sets the wait cursor for the whole application while the report
            // is built.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // A new Excel instance with one workbook, kept in the fields app and wb that the
            // finally block closes.
            app = new Microsoft.Office.Interop.Excel.Application();
            wb = app.Workbooks.Add();
            try
            {

            // Row value handed unchanged to both report builders.
            int actCountRowsInHandles = 8;

            List<Tablero_Comercial.Entities.Domain.Kardex> ListProductInventory = new List<Entities.Domain.Kardex>();

            // Gathers the product and store code ranges, the date range and the classification
            // chosen in the search contexts into one filter.
            FilterReport Filter = new FilterReport()
            {
                InitialCode = SearchAproxProductContext.SearchSelectInitial.Code,
                FinalCode = SearchAproxProductContext.SearchSelectFinal.Code,
                InitialWareHouse = SearchAproxStoreContext.SearchSelectInitial.Code,
                FinalWareHouse = SearchAproxStoreContext.SearchSelectFinal.Code,
                InitialDate = InitialDate,
                FinalDate = FinalDate,
                ClassificationProduct = Entities.Domain.Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true)
            };

            // If no state flag is checked, ProductStatus keeps the value FilterReport gives it.
            if (IsChecked_ProductState_All)
            {
                Filter.ProductStatus = ProductStatus.All;
            }
            else if (IsChecked_ProductState_ActiveProduct)
            {
                Filter.ProductStatus = ProductStatus.Active;
            }
            else if (IsChecked_ProductState_InactiveProduct)
            {
                Filter.ProductStatus = ProductStatus.Inactive;
            }

            // Same first-true-wins choice, here for the kardex order.
            if (IsChecked_PresentationOrder_ByCapture)
            {
                Filter.Kardex = KardexOrder.CaptureOrder;
            }
            else if (IsChecked_PresentationOrder_ByDate_Capture)
            {
                Filter.Kardex = KardexOrder.DateCaptureOrder;
            }
            else if (IsChecked_PresentationOrder_ByDate_ModelDoc_Capture)
            {
                Filter.Kardex = KardexOrder.DateModelCaptureOrder;
            }

            // The progress bar runs indeterminate from zero while the database is queried.
            IsIndeterminate = true;
            ValueProgress = 0;

            // Both arms give 10, so the label reads "Proceso 1 / 10" for either type.
            int guestNumberOfStep = (IsChecked_InventoryType_Global) ? 10 : 10;

            VisibilityProgress = Visibility.Visible;
            DescriptionLabelProgress = $"Proceso 1 / {guestNumberOfStep} Consultando Base de Datos";

            if (IsChecked_InventoryType_Global)
            {
                // CancelTokenGlobal only stops this task if it is canceled before the task starts,
                // because the lambda itself never checks the token.
                await Task.Run(async () =>
                {
                    await App.Current.Dispatcher.Invoke(async () =>
                    {
                    });
                }, CancelTokenGlobal.Token);

                // Builds the global report from the shared list, the row value and the state and
                // movement flags.
                await GenerateReportGlobalAsync(
                    ListProductInventory, actCountRowsInHandles,
                    IsChecked_ProductState_All,
                    IsChecked_ProductState_ActiveProduct,
                    IsChecked_ProductState_InactiveProduct,
                    IsCheked_PrintProduct_OnlyProductsWithMovement);
            }
            else if (IsChecked_InventoryType_Store)
            {
                // The work runs on the thread pool, but Dispatcher.Invoke marshals the database
                // calls inside back to the UI thread, and the task it returns is awaited.
                await Task.Run(async () =>
                {
                    List<XElement> storeListXElement = new List<XElement>();

                    await App.Current.Dispatcher.Invoke(async () =>
                    {
                        DataTable dtIni = new DataTable();
                        // Single quotes in the store codes are doubled so the codes stay inside
                        // the SQL string literals.
                        dtIni = database.GetDbData($"Select AlmacenID, Codigo AS Cod, Nombre AS Nombr From admAlmacenes Where Codigo >= '{SearchAproxStoreContext.SearchSelectInitial.Code?.Replace("'", "''")}' And Codigo <= '{SearchAproxStoreContext.SearchSelectFinal.Code?.Replace("'", "''")}' ");

                        // The warehouse rows serve only as a check: XML is fetched here only when
                        // at least one store code falls in the range.
                        if (dtIni.Rows.Count > 0)
                        {
                            XElement currentXElement;

                            currentXElement = await database.GetXElementSpecific(
                                SearchAproxStoreContext.SearchSelectInitial.Code,
                                SearchAproxStoreContext.SearchSelectFinal.Code,
                                Filter.FolioInicial, Filter.FolioFinal, Filter.ClassificationProduct,
                                InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code,
                                SearchAproxProductContext.SearchSelectFinal.Code, "%", 1, 1,
                                Filter.IsShowSucursal, Filter.IsShowStore, Filter.IsShowCostLote,
                                fiscalYear: Filter.Ejercicio, IsLogicalTruco: ConfigurationTransactions.IsLogicalTrucoNode);
                        }

                        // This second fetch runs whatever the row count, with the same arguments,
                        // and its result is kept in storeListXElement.
                        storeListXElement.Add(await database.GetXElementSpecific(
                                    SearchAproxStoreContext.SearchSelectInitial.Code,
                                    SearchAproxStoreContext.SearchSelectFinal.Code,
                                    Filter.FolioInicial, Filter.FolioFinal, Filter.ClassificationProduct,
                                    InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code,
                                    SearchAproxProductContext.SearchSelectFinal.Code, "%", 1, 1,
                                    Filter.IsShowSucursal, Filter.IsShowStore, Filter.IsShowCostLote,
                                    fiscalYear: Filter.Ejercicio, IsLogicalTruco: ConfigurationTransactions.IsLogicalTrucoNode));
                    });

                    List<List<Kardex>> list = new List<List<Kardex>>();
                    // The flags go in as strings, and true becomes "True", the value the helper
                    // looks for.
                    list = currentProduct.GetListOfIvenKardexEntityWithFilterToGenerateKardex(IsChecked_ProductState_All.ToString(),
                        IsChecked_ProductState_ActiveProduct.ToString(), IsChecked_ProductState_InactiveProduct.ToString());

                    // Flattening keeps product order: product A with one movement and product B
                    // with none give A's entry, A's movement, then B's entry.
                    ListProductInventory.AddRange(list.SelectMany(x => x));

                    // Reads the same loaded rows again after the XML fetches.
                    list = currentProduct.GetListOfIvenKardexEntityWithFilterToGenerateKardex(
                        IsChecked_ProductState_All.ToString(),
                        IsChecked_ProductState_ActiveProduct.ToString(), IsChecked_ProductState_InactiveProduct.ToString());

                    // These rows replace the previous batch, so each row appears once.
                    ListProductInventory.Clear();
                    ListProductInventory.AddRange(list.SelectMany(x => x));
                }, CancelTokenGlobal.Token);

                // Builds the store report from the flattened rows, with the same row value and
                // flags as the global branch.
                await GenerateReportStoreAsync(ListProductInventory, actCountRowsInHandles,
                    IsChecked_ProductState_All,
                    IsChecked_ProductState_ActiveProduct,
                    IsChecked_ProductState_InactiveProduct,
                    IsCheked_PrintProduct_OnlyProductsWithMovement);
            }

            // The sheet that is active at save time is the one shown when the file is opened, so
            // the first sheet is activated before saving.
            wb.Activate();
            ((Excel.Worksheet)wb.Worksheets[1]).Activate();

            // Only the path is given, so format and the other options keep Excel's defaults, and
            // xlNoChange leaves the access mode as it is.
            wb.SaveAs(path, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            }
            finally
            {
                // The workbook is closed and then the Excel process is asked to quit. Both steps
                // run whether or not the report build above threw.
                wb.Close(false, Type.Missing, Type.Missing);
                // Close was given false, so nothing done after SaveAs is saved, and if the build
                // failed the workbook is dropped unsaved.
                app.Quit();
            }

            // Awaits a task that is already complete, so it adds no wait after cleanup.
            await Task.FromResult(Task.CompletedTask);
        }
    }
}
