/*
 * Drives an annual profit-per-customer report. It loads month periods and exercise years from
 * CompanyRepository and takes a customer code range from a search context. On calculate it builds
 * a date range and a FilterReport, then hands them to the grid view model, whose LoadDgvWithFilter
 * runs on a worker thread. IsExecutingCalculate is set under the controlCalculate lock and keeps
 * CanCalculate false while a run is active; the finally block clears it and restores the cancel
 * button, cursor and command state. The second constructor also registers this instance as the
 * BaseReportViewModel's selected view model and parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using static Tablero_Comercial.Domain.Authorization;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Utility.AnnualCustomerProfit.Dgv;

namespace Tablero_Comercial.UI.Utility.AnnualCustomerProfit
{
    internal class AnnualCustomerProfitViewModel : UtilityViewModelBase<AnualCustomer>, IBaseReportExport<AnualCustomer>
    {
        #region Propiedades
        //===================== SearchAprox ===================
        private SearchAproximationViewModel _searchAproxContext = new SearchAproximationViewModel(new CustumerRepository(), null, TypeCustomerProvider.Custumer);
        public SearchAproximationViewModel SearchAproxContext
        {
            get { return _searchAproxContext; }
            set { _searchAproxContext = value; OnPropertyChanged("SearchAproxContext"); }
        }
        /// <summary>
        /// Periodo inicial para generar reporte
        /// </summary>
        private PeriodMonth _SelectPeriodIni;

        public PeriodMonth SelectPeriodIni
        {
            get { return _SelectPeriodIni; }
            set { _SelectPeriodIni = value; OnPropertyChanged("SelectPeriodIni"); }
        }

        /// <summary>
        /// Lista de tipos de periodo inicial para el reporte
        /// </summary>
        private List<PeriodMonth> _ListPeriodIni;

        public List<PeriodMonth> ListPeriodIni
        {
            get { return _ListPeriodIni; }
            set { _ListPeriodIni = value; OnPropertyChanged("ListPeriodIni"); }
        }
        /// <summary>
        /// Periodo final para generar reporte
        /// </summary>
        private PeriodMonth _SelectPeriodFin;

        public PeriodMonth SelectPeriodFin
        {
            get { return _SelectPeriodFin; }
            set { _SelectPeriodFin = value; OnPropertyChanged("SelectPeriodFin"); }
        }
        /// <summary>
        /// Lista de tipos de periodo final para el reporte
        /// </summary>
        private List<PeriodMonth> _ListPeriodFin;

        public List<PeriodMonth> ListPeriodFin
        {
            get { return _ListPeriodFin; }
            set { _ListPeriodFin = value; OnPropertyChanged("ListPeriodFin"); }
        }
        /// <summary>
        /// Ejercicio seleccionado para generar reporte
        /// </summary>
        private AnnualExercise _SelectExercise;

        public AnnualExercise SelectExercise
        {
            get { return _SelectExercise; }
            set { _SelectExercise = value; OnPropertyChanged("SelectExercise"); }
        }

        /// <summary>
        /// Lista de tipos de ejercicios para el reporte
        /// </summary>
        private List<AnnualExercise> _ListExercise;

        public List<AnnualExercise> ListExercise
        {
            get { return _ListExercise; }
            set { _ListExercise = value; OnPropertyChanged("ListExercise"); }
        }
        #endregion

        #region Comandos

        public System.Windows.Input.ICommand ClaCommand { get; }
        #endregion
        #region Constructors
        /// <summary>
        /// LoadDataAsync is started but not awaited, so the period and exercise lists and their
        /// selections can still be null when construction ends; CanCalculate stays false until they
        /// are filled.
        /// </summary>
        public AnnualCustomerProfitViewModel()
        {
            TypeReportForFilter = TypeReport.ProfitCustumerAnnual;
            LoadDataAsync();
            ConceptCommand = new Core.Commands.ViewModelCommand(ExecuteConceptCommand, CanConcept);
            CalculateCommand = new Core.Commands.ViewModelCommand(ExecuteCalculateCommandAsync, CanCalculate);
            SelectChangedCommand = new Core.Commands.ViewModelCommand(ExecuteSelChangeCommand, CanSelChange);
            CancelCommand = new Core.Commands.ViewModelCommand(ExecuteCancelCommand, CanCancel);
            ClaCommand = new Core.Commands.ViewModelCommand(ExecuteClientClaCommand);

            //Ejectuar Lista Dgv
            SelectedViewModel = new DgvAnnualCustomerProfitViewModel(A_AnnualCustomerProfit.Excel, this);

        }

        public AnnualCustomerProfitViewModel(BaseReportViewModel BaseReportmodel) : this()
        {
            // Export permission here comes from A_AnnualCustomerProfit, as the grid's in the
            // parameterless constructor.
            ExportPermission8020 = A_AnnualCustomerProfit.Excel;
            // The export button's visibility follows the same A_AnnualCustomerProfit.Excel flag as
            // ExportPermission8020.
            BaseReportmodel.BtnExportVisible = A_AnnualCustomerProfit.Excel ? Visibility.Visible : Visibility.Collapsed;
            BaseReportmodel.SelectedViewModel = this;
            ViewModelFather = BaseReportmodel;
        }
        #endregion

        #region Methods
        /// <summary>
        /// This is async void and is started from the constructor without being awaited, so the
        /// lists fill after construction. A failure is shown and logged, as in the calculation,
        /// because an async void method has no caller to receive it.
        /// </summary>
        private async void LoadDataAsync()
        {
            try
            {
                //ListPeriod values.
                ListPeriodIni = await CompanyRepository.GetPeriodMonths();
                // The initial period defaults to the first entry and the final period to the last,
                // so the default range covers the whole list returned.
                SelectPeriodIni = ListPeriodIni.FirstOrDefault();

                //ListPeriod values.
                ListPeriodFin = await CompanyRepository.GetPeriodMonths();
                SelectPeriodFin = ListPeriodFin.LastOrDefault();

                //ListExercise values.
                ListExercise = await CompanyRepository.GetYears();
                // Prefers the exercise whose Year equals the current calendar year.
                SelectExercise = ListExercise.Where(x => x.Year == DateTime.Now.Year).ToList().FirstOrDefault();

                if (SelectExercise == null)
                {
                    // Falls back to the last exercise when no year matches; if the list is empty
                    // this stays null and calculation remains disabled.
                    SelectExercise = ListExercise.LastOrDefault();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Algo fallo al cargar los periodos y ejercicios \n" + ex.Message, "Utilidad por cliente anual", MessageBoxButton.OK, MessageBoxImage.Stop);
                Configuracion.GuardarError($"CaughtExceptionWhenUsedBy:[{RuntimeEnvironment.IdUser}] Exception:[{ex}]");
            }
        }

        //==================================================================================
        protected override bool CanCalculate(object obj) => ModelDocumentItem != null && SelectExercise != null && SelectPeriodIni != null && SelectPeriodFin != null && SearchAproxContext?.SearchSelectInitial?.Code.Length > 0 && SearchAproxContext?.SearchSelectFinal?.Code.Length > 0 && !IsExecutingCalculate;

        /// <summary>
        /// This is async void, so failures are shown and logged here instead of reaching a caller.
        /// </summary>
        private async void ExecuteCalculateCommandAsync(object obj)
        {
            try
            {
                lock (controlCalculate)
                {
                    // Set before the first await so CanCalculate disables the command during both
                    // the search validation and the grid load.
                    IsExecutingCalculate = true;
                }

                // Validation may replace the chosen initial or final items, so the codes read
                // below are the validated ones.
                await SearchAproxContext.ValidateOrReplaceWithValidElement();

                lock (controlCalculate)
                {
                    //Filtro Generar Consulta
                    InitialDate = new DateTime(SelectExercise.Year, SelectPeriodIni.Id, 1);
                    // Gives the last day of the final month: period Id 2 in a leap year gives the
                    // first of March, and one day earlier is February 29. An Id outside 1 to 12
                    // makes the DateTime constructor throw, which the catch below reports.
                    FinalDate = new DateTime(SelectExercise.Year, SelectPeriodFin.Id, 1).AddMonths(1).AddDays(-1);

                    //Validar Fecha final
                    var isValidReport = (IsValidRangeDate(InitialDate, FinalDate) && IsValidRangeCode(SearchAproxContext.SearchSelectInitial.Code, SearchAproxContext.SearchSelectFinal.Code, "Clientes"));
                    // The grid's Filter is replaced before the validity check, so an invalid
                    // request still updates the filter, but the grid is not reloaded.
                    SelectedViewModel.Filter = GetFilter();

                    // Returning here still runs the finally block, which clears the executing
                    // flag.
                    if (!isValidReport) return;
                }
                IsCancelVisibility = Visibility.Visible;

                // The load runs on a thread-pool thread, and the await keeps the cancel button
                // visible until the load finishes or fails.
                await Task.Run(SelectedViewModel.LoadDgvWithFilter);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Algo fallo durante el calculo del reporte \n" + ex.Message, "Utilidad por cliente anual", MessageBoxButton.OK, MessageBoxImage.Stop);
                Configuracion.GuardarError($"CaughtExceptionWhenUsedBy:[{RuntimeEnvironment.IdUser}] Exception:[{ex}]");
                return;
            }
            finally
            {
                // Runs on every exit path, whether success, invalid range or exception, so the
                // command cannot stay locked out.
                IsExecutingCalculate = false;

                IsCancelVisibility = Visibility.Collapsed;
                System.Windows.Input.Mouse.OverrideCursor = null;
                // Makes WPF re-query CanExecute so the calculate button re-enables once
                // IsExecutingCalculate is false.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        #region GraficoMethods
        /// <summary>
        /// Charting is disabled for this report, so ExecuteGraficar is left empty.
        /// </summary>
        public override bool CanGraficar() => false;

        public override void ExecuteGraficar()
        {

        }
        #endregion
        #region GetMethods
        /// <summary>
        /// Concept ids of checked items are joined with commas, so checked ids 3 and 7 give "3,7".
        /// A selected search item with Id 0 sends an empty code instead of its Code. Both
        /// classification arrays are converted with the true flag.
        /// </summary>
        public override FilterReport GetFilter() => new FilterReport
        {
            ModelDocument = ModelDocumentItem.Value,
            ModelName = ModelDocumentItem.Name,
            IdConceptDocument = string.Join<int>(",", ConceptList.Where(item => item.IsChecked).Select(item => item.Id).ToList()),
            InitialCode = SearchAproxContext.SearchSelectInitial.Id == 0 ? string.Empty : SearchAproxContext.SearchSelectInitial.Code,
            FinalCode = SearchAproxContext.SearchSelectFinal.Id == 0 ? string.Empty : SearchAproxContext.SearchSelectFinal.Code,
            InitialDate = this.InitialDate,
            FinalDate = this.FinalDate,
            TypeReportValue = this.TypeReportForFilter,
            ClassificationCustumer = Classification.ConvertToListArrayFromArrayClassfier(ClassificationCustomer.ArrayOfClassifier, true),
            ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true),
        };

        /// <summary>
        /// Offers one export, the summarized customer-annual report.
        /// </summary>
        protected override List<Export> GetListExports() => new List<Export>
        {
            new Export { Id = 1, Description = "Utilidad_anualizada-por-cliente" , NameReportShort = "Reporte Resumido", ModeReport = ModeReportGeneration.summarized, ModeByWay = ByWay.CustomerAnnual }
        };
        #endregion
        #endregion
    }
}
