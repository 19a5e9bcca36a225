/*
 * Runs the profit-per-agent report screen. It builds a FilterReport from the date range, the
 * selected document model, the checked concepts, the agent code range from the search control and
 * the classifications. It then hands that filter to the grid view model, whose LoadDgvWithFilter
 * runs on a background task. IsExecutingCalculate and IsExecutingGraphing make CanCalculate and
 * CanGraficar return false while work is running. Each run ends by resetting these flags and
 * asking WPF to re-query command states. Only the constructor that takes a BaseReportViewModel
 * sets the shell's button visibility from the A_ProfitperAgent permissions and registers this view
 * model with the shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using static Tablero_Comercial.Domain.Authorization;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarGraph.WindowGraph;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.UI.Utility.ProfitperAgent.Dgv;
using Tablero_Comercial.UI.Utility.ProfitperAgent.Graph;

namespace Tablero_Comercial.UI.Utility.ProfitperAgent
{
    class ProfitperAgentViewModel : UtilityViewModelBase<AgentOrCustumer>, IBaseReportExport<AgentOrCustumer>
    {
        #region Properties
        /// <summary>
        /// The search control is backed by AgentRepository, so its SearchSelectInitial and
        /// SearchSelectFinal entries are the agent range bounds that are validated and copied into
        /// the filter.
        /// </summary>
        private SearchAproximationViewModel _searchAproxContext = new SearchAproximationViewModel(new AgentRepository(),null);
        public SearchAproximationViewModel SearchAproxContext
        {
            get { return _searchAproxContext; }
            set
            {
                _searchAproxContext = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Commands 
        public ICommand AgentClaCommand { get; }
        public ICommand ProductClaCommand { get; }
        #endregion

        #region Constructors 
        /// <summary>
        /// Wires each command to its execute and can-execute pair. It also creates the grid view
        /// model with the Excel permission and a back reference, so the grid exists before any
        /// calculation assigns its Filter.
        /// </summary>
        public ProfitperAgentViewModel()
        {
            TypeReportForFilter = TypeReport.ProfitAgent;
            ConceptCommand = new ViewModelCommand(ExecuteConceptCommand, CanConcept);
            CalculateCommand = new ViewModelCommand(ExecuteCalculateCommandAsync, CanCalculate);
            SelectChangedCommand = new ViewModelCommand(ExecuteSelChangeCommand, CanSelChange);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
            AgentClaCommand = new ViewModelCommand(ExecuteAgentClaCommand, CanAgentCla);
            ProductClaCommand = new ViewModelCommand(ExecuteProductClaCommand);
            SelectedViewModel = new DgvProfitperAgentViewModel(A_ProfitperAgent.Excel, this);
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the commands and grid exist before the
        /// shell's Export, Graph and 80/20 buttons are shown or collapsed by permission. The 80/20
        /// export permission follows the Excel permission, not Report8020.
        /// </summary>
        public ProfitperAgentViewModel(BaseReportViewModel BaseReportmodel) : this()
        {
            this.ExportPermission8020 = A_ProfitperAgent.Excel;
            BaseReportmodel.BtnExportVisible = A_ProfitperAgent.Excel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            BaseReportmodel.BtnGraficarVisible = A_ProfitperAgent.Graph ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            BaseReportmodel.BtnReport8020Visible = A_ProfitperAgent.Report8020 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            BaseReportmodel.SelectedViewModel = this;
            this.ViewModelFather = BaseReportmodel;
        }
        #endregion

        #region ChooseClassifierCommand
        private bool CanAgentCla(Object obj)
        {
            return true;
        }

        private void ExecuteAgentClaCommand(Object obj)
        {
            SelectSorterView SelectClassified = new SelectSorterView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ClassificationAgent);
            // ClassificationAgent changes only when the dialog returns true; a cancelled dialog
            // keeps the previous classification.
            if (SelectClassified.ShowDialog().Value) //Si dio ok 
            {
                ClassificationAgent = SelectClassified.ClassificationResponse;
            }
            //else do nothing
        }
        #endregion
        #region Execution Calculate
        protected override bool CanCalculate(Object obj)
        {
            return ModelDocumentItem != null && IsExecutingCalculate == false;
        }

        /// <summary>
        /// This method is async void, so every exception is caught here and shown to the user,
        /// because none can reach the caller.
        /// </summary>
        private async void ExecuteCalculateCommandAsync(Object obj)
        {
            try
            {
                // Setting this flag first makes CanCalculate false, which disables Calcular while
                // the search entries are validated and the grid loads.
                lock (controlCalculate) IsExecutingCalculate = true; //bloquea aplicacion de forma temporal (queda congelada pero esta calculando la utilidad agente)

                // The typed search entries are replaced by valid elements before their Code values
                // are read for the range check.
                await SearchAproxContext.ValidateOrReplaceWithValidElement();

                lock (controlCalculate) //bloquea aplicacion de forma temporal (queda congelada pero esta calculando la utilidad agente)
                {
                    bool AllSelectsAreOk =
                    IsValidRangeDate(InitialDate, FinalDate) &&
                    IsValidRangeCode(SearchAproxContext.SearchSelectInitial.Code, SearchAproxContext.SearchSelectFinal.Code, "Agentes");

                    SelectedViewModel.Filter = GetFilter();

                    // An invalid date or agent range ends the run here, but the finally block
                    // still clears the flag, cursor and cancel button. The grid's Filter has
                    // already been replaced with the current inputs.
                    if (!AllSelectsAreOk) return;
                }

                IsCancelVisibility = System.Windows.Visibility.Visible;

                // The Func<Task> overload of Task.Run waits for the inner task, so the load really
                // finishes before the finally block runs.
                await Task.Run(new System.Func<Task>(SelectedViewModel.LoadDgvWithFilter));//LoadDgvWithFilter

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Algo fallo durante el calculo del reporte \n" + ex.Message, "Utilidad por agente", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Configuracion.GuardarError(String.Format("CaughtExceptionWhenUsedBy:[{0}] Exception:[{1}]", RuntimeEnvironment.IdUser, ex));
            }
            finally
            {
                IsExecutingCalculate = false;
                IsCancelVisibility = System.Windows.Visibility.Collapsed;
                System.Windows.Input.Mouse.OverrideCursor = null; //return cursor to normal
                // Forces WPF to re-evaluate CanCalculate and CanGraficar now that the flags have
                // changed, instead of waiting for the next user input.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        #region Execution Graph
        public override bool CanGraficar()
        {
            // Graphing needs the Graph permission, and a null permission object counts as no
            // permission. It also needs rows in the grid and no graph window already open.
            return (A_ProfitperAgent?.Graph ?? false) && !(DgvIsEmptyOrNull() || IsExecutingGraphing);
        }

        public override void ExecuteGraficar()
        {
            try
            {
                WindowGraphView windowGraph;
                lock (controlGraphing)
                {
                    IsExecutingGraphing = true;
                    // The graph receives the current document model, the calculated grid rows and
                    // the PDF and Excel permissions, so its own export options follow the same
                    // rights.
                    windowGraph = new WindowGraphView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), new GraphProfitperAgent(ModelDocumentItem, ((DgvProfitperAgentViewModel)SelectedViewModel).DgvUtilityList, A_ProfitperAgent.PDF, A_ProfitperAgent.Excel));
                }
                // The modal window is shown outside the lock. IsExecutingGraphing stays true until
                // the window closes, which keeps Graficar disabled during that time.
                windowGraph.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Algo fallo durante la vista de graficación \n" + ex.Message, "Utilidad por agente", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Configuracion.GuardarError(String.Format("CaughtExceptionWhenUsedBy:[{0}] Exception:[{1}]", RuntimeEnvironment.IdUser, ex));
            }
            finally
            {
                IsExecutingGraphing = false;
                System.Windows.Input.Mouse.OverrideCursor = null; //return cursor to normal
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        #region GetFilter
        public override FilterReport GetFilter()
        {
            return new FilterReport()
            {
                ModelDocument = ModelDocumentItem.Value,
                ModelName = ModelDocumentItem.Name,
                IdConceptDocument = String.Join(",", (from item in this.ConceptList where item.IsChecked select item.Id).ToList()),
                InitialCode = SearchAproxContext.SearchSelectInitial.Id == 0 ? String.Empty : SearchAproxContext.SearchSelectInitial.Code,
                FinalCode = SearchAproxContext.SearchSelectFinal.Id == 0 ? String.Empty : SearchAproxContext.SearchSelectFinal.Code,
                InitialDate = InitialDate,
                FinalDate = FinalDate,
                TypeReportValue = TypeReportForFilter,
                ClassificationCustumer = Classification.ConvertToListArrayFromArrayClassfier(ClassificationCustomer.ArrayOfClassifier, true),
                ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true),
                ClassificationAgent = Classification.ConvertToListArrayFromArrayClassfier(ClassificationAgent.ArrayOfClassifier, true)
            };
        }
        #endregion
        /// <summary>
        /// Four export layouts, all grouped by agent, that differ only in ModeReport. They range
        /// from a summarized report up to agent, documents and products.
        /// </summary>
        protected override List<Export> GetListExports()
        {
            return new List<Export>()
            {
                new Export() { Id = 1, ModeReport = ModeReportGeneration.summarized, ModeByWay = ByWay.Agent, Description = "Reporte-Utilidad-Agente_Resumido", NameReportShort = "Reporte Resumido" },
                new Export() { Id = 2, ModeReport = ModeReportGeneration.Detailed, ModeByWay = ByWay.Agent, Description = "Reporte-Utilidad-Agente_Agente y sus productos", NameReportShort = "Reporte Agente y sus productos" },
                new Export() { Id = 3, ModeReport = ModeReportGeneration.AgentProducts, ModeByWay = ByWay.Agent, Description = "Reporte-Utilidad-Agente_Agente-Producto", NameReportShort = "Reporte Agente - Producto" },
                new Export() { Id = 4, ModeReport = ModeReportGeneration.ADP, ModeByWay = ByWay.Agent, Description = "Reporte-Utilidad-Agente_Agente-Documentos-Productos", NameReportShort = "Reporte Agente - Documentos - Productos" }
            };
        }
    }
}
