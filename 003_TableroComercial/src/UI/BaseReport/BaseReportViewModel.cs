/*
 * Holds the state shared by every report screen and routes its toolbar commands to whichever
 * report view model is current. A constructor chooses that view model, either from a string alias
 * or by wrapping a report's rendered rows in the matching grid view. Each chosen view model is
 * given this instance, so it can push totals and progress back through SetterTotals and the
 * progress setters. The 80/20, chart and export commands test SelectedViewModel against the report
 * interfaces, both to decide whether they can run and to forward the work.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Utility.AnnualCustomerProfit;
using Tablero_Comercial.UI.Utility.DocumentUtility;
using Tablero_Comercial.UI.Utility.DocumentUtility.Dgv;
using Tablero_Comercial.UI.Utility.ProductProfit;
using Tablero_Comercial.UI.Utility.ProductProfit.Dgv;
using Tablero_Comercial.UI.Utility.ProfitperAgent;
using Tablero_Comercial.UI.Utility.ProfitperAgent.Dgv;
using Tablero_Comercial.UI.Utility.ProfitperCustomer.Dgv;
using Tablero_Comercial.UI.Utility.ProfitperCustomer;

namespace Tablero_Comercial.UI.BaseReport
{
    internal class BaseReportViewModel : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Backs IsIndeterminate. Each setter here except TextExportExcel raises PropertyChanged on
        /// every assignment, even when the value is the same.
        /// </summary>
        bool _IsIndeterminate;

        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }

        Visibility _visibilityProgress;

        public Visibility VisibilityProgress
        {
            get { return _visibilityProgress; }
            set
            {
                _visibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }

        string _TextExportExcel;

        public string TextExportExcel
        {
            get
            {

                return _TextExportExcel;
            }
            set
            {
                // Only this setter compares before assigning, so setting the same text again
                // raises no change notification.
                if (_TextExportExcel != value)
                {
                    _TextExportExcel = value;
                    OnPropertyChanged(nameof(TextExportExcel));
                }
            }
        }
        double _valueProgress;

        public double ValueProgress
        {
            get { return _valueProgress; }
            set
            {
                _valueProgress = value;
                OnPropertyChanged(nameof(ValueProgress));
            }
        }
        int _totalRecord;

        public int TotalRecord
        {
            get { return _totalRecord; }
            set
            {
                _totalRecord = value;
                OnPropertyChanged(nameof(TotalRecord));
            }
        }
        decimal _totalNeto;

        public decimal TotalNeto
        {
            get { return _totalNeto; }
            set
            {
                _totalNeto = value;
                OnPropertyChanged(nameof(TotalNeto));
            }
        }
        decimal _totalDiscount;

        public decimal TotalDiscount
        {
            get { return _totalDiscount; }
            set
            {
                _totalDiscount = value;
                OnPropertyChanged(nameof(TotalDiscount));
            }
        }
        decimal _totalCost;

        public decimal TotalCost
        {
            get { return _totalCost; }
            set
            {
                _totalCost = value;
                OnPropertyChanged(nameof(TotalCost));
            }
        }
        decimal _totalUtility;

        public decimal TotalUtility
        {
            get { return _totalUtility; }
            set
            {
                _totalUtility = value;
                OnPropertyChanged(nameof(TotalUtility));
            }
        }
        /// <summary>
        /// The margin is kept as double while the other totals are decimal; SetterTotals converts
        /// it.
        /// </summary>
        double _totalMargen;

        public double TotalMargen
        {
            get { return _totalMargen; }
            set
            {
                _totalMargen = value;
                OnPropertyChanged(nameof(TotalMargen));
            }
        }

        /// <summary>
        /// The button visibilities are set by the constructors: the AnnualCustomerProfit alias
        /// collapses the 80/20 and chart buttons, and the report overload sets export visibility
        /// from the report's permission.
        /// </summary>
        Visibility _btnReport8020Visible;

        public Visibility BtnReport8020Visible
        {
            get { return _btnReport8020Visible; }
            set
            {
                _btnReport8020Visible = value;
                OnPropertyChanged(nameof(BtnReport8020Visible));
            }
        }
        Visibility _btnGraficarVisible;

        public Visibility BtnGraficarVisible
        {
            get { return _btnGraficarVisible; }
            set
            {
                _btnGraficarVisible = value;
                OnPropertyChanged(nameof(BtnGraficarVisible));
            }
        }

        Visibility _btnExportVisible;

        public Visibility BtnExportVisible
        {
            get { return _btnExportVisible; }
            set
            {
                _btnExportVisible = value;
                OnPropertyChanged(nameof(BtnExportVisible));
            }
        }

        public ICommand Report8020Command { get; }
        public ICommand GraficarCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand CancelCommand { get; }

        #endregion
        /// <summary>
        /// Creates all four commands. The can-execute delegates read SelectedViewModel each time
        /// they are queried, so a button's enabled state follows whichever view model is current.
        /// </summary>
        public BaseReportViewModel()
        {
            Report8020Command = new ViewModelCommand(ExecuteReportCommand, CanReport);
            GraficarCommand = new ViewModelCommand(ExecuteGraficarCommand, CanGraficar);
            ExportCommand = new ViewModelCommand(ExecuteExportCommand, CanExport);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
        }

        /// <summary>
        /// Hides the progress indicator and creates only ExportCommand, so the other three command
        /// properties stay null when an instance is built through this constructor or through the
        /// overload that chains to it.
        /// </summary>
        public BaseReportViewModel(Visibility BtnReportVisible, Visibility BtnGraficarVisible)
        {
            // The parameter has the same name as the property, so this. is needed to assign the
            // property instead of the parameter.
            BtnReport8020Visible = BtnReportVisible; this.BtnGraficarVisible = BtnGraficarVisible;
            VisibilityProgress = Visibility.Hidden;
            ExportCommand = new ViewModelCommand(ExecuteExportCommand, CanExport);
        }
        /// <summary>
        /// Read only by the cancel delegates: while it is null, CanCancel returns false and
        /// ExecuteCancelCommand does nothing.
        /// </summary>
        readonly CancellationTokenSource _cancellationTokenSource;
        private void ExecuteCancelCommand(object parameter)
        {
            _cancellationTokenSource?.Cancel();
        }
        private bool CanCancel(object obj)
        {
            return _cancellationTokenSource != null;
        }

        #region Sobrecargas
        /// <summary>
        /// Wraps an existing report in its grid view. The first type test that matches picks the
        /// grid class and returns; if no test matches, SelectedViewModel is left unchanged.
        /// </summary>
        public BaseReportViewModel(Visibility BtnReportVisible, Visibility BtnGraficarVisible, IBaseReportExport parameter) : this(BtnReportVisible, BtnGraficarVisible)
        {
            // Collapsed rather than Hidden, so a report without ExportPermission8020 shows no
            // export button and the button takes no layout space.
            BtnExportVisible = parameter.ExportPermission8020 ? Visibility.Visible : Visibility.Collapsed;
            if (parameter is DocumentUtilityViewModel itemCategories)
            {
                IBaseReportExport<DocumentUtility> instance = itemCategories;
                // ToList copies the rendered rows, so the grid works on the rows present at this
                // moment. The filter and the total sales amount come from the same report
                // instance.
                SelectedViewModel = new DgvDocumentUtilityViewModel(parameter.ExportPermission8020, this, instance.GetFilter(), instance.GetListRendered().ToList(), instance.GetTotalSalesAmount());

                return;
            }
            else if (parameter is ProductProfitViewModel productProfit)
            {
                IBaseReportExport<Product> instance = productProfit;
                SelectedViewModel = new DgvProductProfitViewModel(parameter.ExportPermission8020, this, instance.GetFilter(), instance.GetListRendered().ToList(), instance.GetTotalSalesAmount());

                return;
            }
            else if (parameter is ProfitperCustomerViewModel profitperCustomer)
            {
                IBaseReportExport<AgentOrCustumer> instance = profitperCustomer;
                SelectedViewModel = new DgvProfitperCustumerViewModel(parameter.ExportPermission8020, this, instance.GetFilter(), instance.GetListRendered().ToList(), instance.GetTotalSalesAmount());

                return;
            }
            else if (parameter is ProfitperAgentViewModel profitperAgent)
            {
                IBaseReportExport<AgentOrCustumer> instance = profitperAgent;
                SelectedViewModel = new DgvProfitperAgentViewModel(parameter.ExportPermission8020, this, instance.GetFilter(), instance.GetListRendered().ToList(), instance.GetTotalSalesAmount());

                return;
            }
        }
        #endregion
        /// <summary>
        /// Chains to the parameterless constructor, so all four commands exist. A parameter that is
        /// not a string, or an unknown alias, leaves SelectedViewModel unset.
        /// </summary>
        public BaseReportViewModel(object parameter) : this()
        {
            VisibilityProgress = Visibility.Hidden;
            if (parameter is string alias)
            {
                switch (alias)
                {
                    case "DocumentUtility":
                        SelectedViewModel = new DocumentUtilityViewModel(this);
                        break;
                    case "ProductProfit":
                        SelectedViewModel = new ProductProfitViewModel(this);
                        break;
                    case "ProfitperCustomer":
                        SelectedViewModel = new ProfitperCustomerViewModel(this);
                        break;
                    case "ProfitperAgent":
                        SelectedViewModel = new ProfitperAgentViewModel(this);
                        break;
                    // The annual report is the only alias that collapses the chart and 80/20
                    // buttons; the other aliases keep their current visibility.
                    case "AnnualCustomerProfit":
                        BtnGraficarVisible = Visibility.Collapsed;
                        BtnReport8020Visible = Visibility.Collapsed;
                        SelectedViewModel = new AnnualCustomerProfitViewModel(this);
                        break;
                    default:
                        break;
                }
            }
        }

        #region Delegados
        /// <summary>
        /// The 80/20 report needs an IBaseReportExport whose grid has rows; any other view model
        /// disables the button.
        /// </summary>
        bool CanReport(object obj) =>
            SelectedViewModel is IBaseReportExport instance && !instance.DgvIsEmptyOrNull();
        bool CanGraficar(object obj) =>
            SelectedViewModel is IBaseReportExport instance && instance.CanGraficar();
        /// <summary>
        /// IDetailsViewModel is tested first, so its Permission_Excel flag decides even when the
        /// view model also implements IBaseReportExport. IBaseReportExport alone is gated only by
        /// an empty grid.
        /// </summary>
        public bool CanExport(object obj)
        {
            if (SelectedViewModel is IDetailsViewModel IdvM)
            {
                if (!IdvM.Permission_Excel) return false;
                return !IdvM.DgvIsEmptyOrNull();
            }
            else if (SelectedViewModel is IBaseReportExport instance) { return !instance.DgvIsEmptyOrNull(); }
            else if (SelectedViewModel is IDgvsReport8020 IdrM8020)
            {
                if (!IdrM8020.Permission_Excel) return false;
                return !IdrM8020.DgvIsEmptyOrNull();
            }
            return false;
        }
        /// <summary>
        /// The report view model is passed to its own ExecuteReport8020 as the argument.
        /// </summary>
        void ExecuteReportCommand(object obj)
        {
            if (SelectedViewModel is IBaseReportExport instance)
                instance.ExecuteReport8020(instance);
            else
                MessageBox.Show($"No fue posible establecer una configuración para realizar reporte 80/20");
        }
        void ExecuteGraficarCommand(object obj)
        {
            if (SelectedViewModel is IBaseReportExport instance)
                instance.ExecuteGraficar();
            else
                MessageBox.Show($"No fue posible establecer una configuración para realizar gráfica");

        }
#pragma warning disable CS1998
        /// <summary>
        /// manejador de eventos async void
        /// </summary>
        /// <param name="obj"></param>
        public async void ExecuteExportCommand(object obj)
        {
            // An exception escaping an async void method cannot be caught by the command that
            // invoked it, so every failure is shown here instead. The type tests run in a
            // different order from CanExport: a view model that is both IBaseReportExport and
            // IDetailsViewModel exports through IBaseReportExport.
            try
            {
                if (SelectedViewModel is IBaseReportExport instance)
                    await instance.ExecuteExportExcelAsync();
                else if (SelectedViewModel is IDgvsReport8020 instance2)
                    instance2.ExportExcel8020();
                else if (SelectedViewModel is IDetailsViewModel instance3)
                    await instance3.ExecuteExportExcelAsync();
                else
                    MessageBox.Show($"No fue posible establecer una configuración para exportar");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Excepción no regulada: {ex.Message}",
                    "Control de excepciones de frontera async void", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
#pragma warning restore CS1998
        #endregion

        #region Métodos

        /// <summary>
        /// Copies one totals snapshot into the bound properties, so each property raises its own
        /// change notification. The decimal margin is cast to double for TotalMargen.
        /// </summary>
        public void SetterTotals(TotalBaseReport totals)
        {
            TotalRecord = totals.TotalRecord;
            TotalNeto = totals.TotalNeto;
            TotalDiscount = totals.TotalDiscount;
            TotalCost = totals.TotalCost;
            TotalUtility = totals.TotalUtility;
            TotalMargen = (double)totals.TotalMargin;
        }

        /// <summary>
        /// Estableecr el cálculo en porcentaje del evento de llamadas async
        /// </summary>
        /// <param name="maximum"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal Task SetValueProgress(double maximum, double value)
        {
            // A maximum of zero or less becomes 1, so the division cannot divide by zero. The
            // progress is then simply value.
            maximum = (maximum <= 0) ? 1 : maximum;
            // Scales to a percentage and then divides by 100, so ValueProgress ends up as a
            // fraction from 0 to 1. For example, maximum 200 and value 50 give 25, which becomes
            // 0.25.
            double result = ((value) / (maximum)) * 100;
            result /= 100;
            ValueProgress = result;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Rounds the fraction to two decimals, away from zero, so 1 of 3 gives 0.33. Calls that
        /// round to the current value skip the dispatcher entirely.
        /// </summary>
        public void SetValueProgressNonConcurrent(double CurrentCount, double MaxValue)
        {
            double valueprogress = Math.Round((CurrentCount / MaxValue), 2, MidpointRounding.AwayFromZero);
            if (ValueProgress != valueprogress)
            {
                // Invoke blocks the calling thread until the UI thread has assigned the value at
                // DataBind priority, so the setter's notification is raised on the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ValueProgress = valueprogress;
                }), System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }
        #endregion
    }
}
