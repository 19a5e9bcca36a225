/*
 * Drives the profit-per-customer report. It gathers dates, a document model, checked concepts, a
 * customer code range and classifiers into a FilterReport and hands it to the grid view model,
 * which loads rows on a worker thread. It can also open a chart window over the loaded rows.
 * IsExecutingCalculate and IsExecutingGraphing, set under the controlCalculate and controlGraphing
 * locks, make CanCalculate and CanGraficar refuse a second run until the first finishes.
 * GetListExports lists the four export layouts the report offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Core.CustomControls;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using static Tablero_Comercial.Domain.Authorization;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarGraph.WindowGraph;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.UI.Utility.ProfitperCustomer.Graph;

namespace Tablero_Comercial.UI.Utility.ProfitperCustomer
{
    internal class ProfitperCustomerViewModel : UtilityViewModelBase<AgentOrCustumer>, IBaseReportExport<AgentOrCustumer>
    {
        public SearchAproximationViewModel SearchAproxContext
        {
            get { return _searchAproxContext; }
            set { _searchAproxContext = value; OnPropertyChanged(nameof(SearchAproxContext)); }
        }
        /// <summary>
        /// Customer search range; its SearchSelectInitial and SearchSelectFinal supply the code
        /// limits read by the calculation and by GetFilter.
        /// </summary>
        private SearchAproximationViewModel _searchAproxContext = new SearchAproximationViewModel(new CustumerRepository(),null, TypeCustomerProvider.Custumer);

        public ICommand ClientClaCommand { get; }
        public ICommand ProductClaCommand { get; }

        public ProfitperCustomerViewModel()
        {
            TypeReportForFilter = TypeReport.ProfitCustumer;
            ConceptCommand = new ViewModelCommand(ExecuteConceptCommand, CanConcept);
            CalculateCommand = new ViewModelCommand(ExecuteCalculateCommandAsync, CanCalculate);
            SelectChangedCommand = new ViewModelCommand(ExecuteSelChangeCommand, CanSelChange);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
            ClientClaCommand = new ViewModelCommand(ExecuteClientClaCommand);
            ProductClaCommand = new ViewModelCommand(ExecuteProductClaCommand);
            // The grid view model receives this instance and the Excel flag of
            // A_ProfitperCustomer, and the result of GetFilter is assigned to it before loading.
            SelectedViewModel = new Dgv.DgvProfitperCustumerViewModel(A_ProfitperCustomer.Excel, this);
        }

        /// <summary>
        /// Hooks this report into a parent base report: button visibility on the parent follows the
        /// A_ProfitperCustomer flags, and parent and child keep references to each other through
        /// SelectedViewModel and ViewModelFather.
        /// </summary>
        public ProfitperCustomerViewModel(BaseReport.BaseReportViewModel BaseReportmodel) : this()
        {
            ExportPermission8020 = A_ProfitperCustomer.Excel;
            BaseReportmodel.BtnExportVisible = A_ProfitperCustomer.Excel ? Visibility.Visible : Visibility.Collapsed;
            BaseReportmodel.BtnGraficarVisible = A_ProfitperCustomer.Graph ? Visibility.Visible : Visibility.Collapsed;
            BaseReportmodel.BtnReport8020Visible = A_ProfitperCustomer.Report8020 ? Visibility.Visible : Visibility.Collapsed;
            BaseReportmodel.SelectedViewModel = this;
            ViewModelFather = BaseReportmodel;
        }

        protected override bool CanCalculate(object obj) =>  ModelDocumentItem != null && !IsExecutingCalculate;

        async private void ExecuteCalculateCommandAsync(object obj)
        {
            try
            {
                lock (controlCalculate)
                {
                    // Raising the flag first makes CanCalculate false, so the command cannot start
                    // again while this run awaits.
                    IsExecutingCalculate = true;
                }

                // Awaited before the range check so the codes compared below come from valid
                // search entries.
                await SearchAproxContext.ValidateOrReplaceWithValidElement();

                lock (controlCalculate)
                {
                    bool Allset = IsValidRangeDate(InitialDate, FinalDate) &&
                           IsValidRangeCode(SearchAproxContext.SearchSelectInitial.Code, SearchAproxContext.SearchSelectFinal.Code, "Clientes"
                              );

                    SelectedViewModel.Filter = GetFilter();

                    // Returning here still passes through finally, which clears the flags and the
                    // cursor.
                    if (!Allset) return;
                }

                IsCancelVisibility = Visibility.Visible;

                // Loading runs on a thread-pool thread so the window stays responsive; the cancel
                // button is visible only during this await.
                await Task.Run(SelectedViewModel.LoadDgvWithFilter);

            }
            catch (Exception Ex)
            {
                MessageBox.Show("Algo fallo durante el calculo del reporte \n" + Ex.Message, "Utilidad por cliente", MessageBoxButton.OK, MessageBoxImage.Error);
                // Failures are shown to the user and logged with the current user id instead of
                // being rethrown, because an async void method has no caller to receive them.
                Configuracion.GuardarError(string.Format("CaughtExceptionWhenUsedBy:[{0}] Exception:[{1}]", RuntimeEnvironment.IdUser, Ex));
            }
            finally
            {
                IsExecutingCalculate = false;
                IsCancelVisibility = Visibility.Collapsed;
                Mouse.OverrideCursor = null;
                // Forces WPF to re-query CanExecute so buttons re-enable now instead of on the
                // next input event.
                CommandManager.InvalidateRequerySuggested();
            } 
        }

        public override bool CanGraficar()
        {
            // With no permission object the null-conditional yields false; a chart also needs
            // loaded rows and no chart window already open.
            return (A_ProfitperCustomer?.Graph ?? false) && !DgvIsEmptyOrNull() && !IsExecutingGraphing;
        }

        public override void ExecuteGraficar()
        {
            try
            {
                WindowGraphView win;
                // The window gets the chosen document model, the rows currently in the grid, and
                // the PDF and Excel permissions.
                lock (controlGraphing)
                {
                    IsExecutingGraphing = true;
                    win = new WindowGraphView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(),
                                       new GraphProfitperCustomer(ModelDocumentItem,
                                           ((Dgv.DgvProfitperCustumerViewModel)SelectedViewModel).DgvUtilityList, A_ProfitperCustomer.PDF, A_ProfitperCustomer.Excel));
                }

                // ShowDialog blocks until the chart window closes, so IsExecutingGraphing stays
                // true for the whole time the window is open.
                win.ShowDialog();
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Algo fallo durante la vista de graficación \n" + Ex.Message, "Utilidad por cliente", MessageBoxButton.OK, MessageBoxImage.Error);
                Configuracion.GuardarError(string.Format("CaughtExceptionWhenUsedBy:[{0}] Exception:[{1}]", RuntimeEnvironment.IdUser, Ex));
            }
            finally
            {
                IsExecutingGraphing = false;
                Mouse.OverrideCursor = null;
                CommandManager.InvalidateRequerySuggested();
            }
        }
        public override FilterReport GetFilter()
        {
            // Concept ids of checked items are joined with commas, so checked ids 3 and 7 give
            // "3,7" and no checked item gives an empty string. A search selection whose Id is 0
            // sends an empty code instead of its Code, and both classifier sets pass through
            // ConvertToListArrayFromArrayClassfier with true.
            return new FilterReport()
            {
                ModelDocument = ModelDocumentItem.Value,
                ModelName = ModelDocumentItem.Name,
                IdConceptDocument = string.Join(",", ConceptList.Where(item => item.IsChecked).Select(item => item.Id).ToList()),
                InitialCode = SearchAproxContext.SearchSelectInitial.Id == 0 ? string.Empty : SearchAproxContext.SearchSelectInitial.Code,
                FinalCode = SearchAproxContext.SearchSelectFinal.Id == 0 ? string.Empty : SearchAproxContext.SearchSelectFinal.Code,
                InitialDate = InitialDate,
                FinalDate = FinalDate,
                TypeReportValue = TypeReportForFilter,
                ClassificationCustumer = Classification.ConvertToListArrayFromArrayClassfier(ClassificationCustomer.ArrayOfClassifier, true),
                ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true)
            };
        }

        protected override List<Export> GetListExports()
        {
            // Four layouts, all grouped by customer; only the summarized one hides the classifier
            // checkboxes.
            return new List<Export>()
            {
                new Export(){ Id=1,NameReportShort="Reporte Resumido", Description=@"Reporte-Utilidad-Cliente_Resumido",ModeReport=ModeReportGeneration.summarized , ModeByWay=ByWay.Customer, IsVisibilityCheckboxClassifiers=false},
                new Export(){ Id=2,NameReportShort="Reporte Cliente y sus productos", Description = "Reporte-Utilidad-Cliente_Cliente y sus productos", ModeReport=ModeReportGeneration.Detailed  , ModeByWay=ByWay.Customer, IsVisibilityCheckboxClassifiers=true },
                new Export(){ Id=3,NameReportShort="Reporte Cliente - Producto", Description = "Reporte-Utilidad-Cliente_Cliente-Producto",ModeReport=ModeReportGeneration.CustomerProducts , ModeByWay=ByWay.Customer, IsVisibilityCheckboxClassifiers=true },
                new Export(){ Id=4,NameReportShort="Reporte Cliente - Documento - Producto", Description = "Reporte-Utilidad-Cliente_Cliente-Documento-Producto",ModeReport=ModeReportGeneration.CDP , ModeByWay=ByWay.Customer, IsVisibilityCheckboxClassifiers=true }
            };
        }

    }
}
