/*
 * Backs the credit summary tab. The constructor takes a customer analysis record, the customer's
 * pending documents and a cut date. It copies the analysis figures into bindable properties, then
 * totals the documents into outstanding and overdue amounts and counts, with their ratios. The
 * analyze command reuses the stored customer id and cut date: it opens the assistance dialog owned
 * by the main window and, when that returns true, asks the parent view model to reload with them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.UI.Dashboard.CollectionIndicators.CustomerAnalysisAssistanceDialog;
namespace Tablero_Comercial.UI.Analysis.CustomerCredit.Tabs {
    internal class SummaryViewModel : ViewModelBase {
        /// <summary>
        /// Parent view model asked to reload after a confirmed analysis; when it is null, nothing
        /// reloads.
        /// </summary>
        CustomerCreditAnalysisViewModel ViewModelFather;
        /// <summary>
        /// Cut date that separates overdue documents from pending ones, kept so a reload uses the
        /// same date.
        /// </summary>
        DateTime CutDate;
        /// <summary>
        /// Id of the analysed customer, or -1 when the constructor receives no analysis; passed to
        /// the dialog and to the reload.
        /// </summary>
        readonly int _idCustomer;
        private double _cpGraphCustomer;
        /// <summary>
        /// Score shown on the gauge. The getter rounds to two decimals away from zero, so 72.125
        /// reads as 72.13, and returns NaN as stored.
        /// </summary>
        public double CPGraphCustomer {
            get {
                if (!Double.IsNaN(this._cpGraphCustomer))
                    return (Math.Round(this._cpGraphCustomer, 2, MidpointRounding.AwayFromZero));
                return this._cpGraphCustomer;
            }
            set {
                // Compares the raw stored value, not the rounded one; because NaN never equals
                // itself, assigning NaN always notifies.
                if (this._cpGraphCustomer != value) {
                    this._cpGraphCustomer = value;
                    OnPropertyChanged(nameof(CPGraphCustomer));
                }
            }
        }

        /// <summary>
        /// Text shown until an analysis is loaded; the parameterless constructor leaves it as is.
        /// </summary>
        private string _lastDateUpdate = "No se ha detectado";
        public string LastDateUpdate {
            get {
                return this._lastDateUpdate;
            }
            set {
                this._lastDateUpdate = value;
                OnPropertyChanged(nameof(LastDateUpdate));
            }
        }
        //Datos relacionados a la cartera
        private double _amountToBeCollected;
        public double AmountToBeCollected {
            get {
                return this._amountToBeCollected;
            }
            set {
                this._amountToBeCollected = value;
                OnPropertyChanged(nameof(AmountToBeCollected));
            }
        }
        private double _amountDue;
        public double AmountDue {
            get {
                return this._amountDue;
            }
            set {
                this._amountDue = value;
                OnPropertyChanged(nameof(AmountDue));
            }
        }
        private double _percentageAmountOverdue;
        public double PercentageAmountOverdue {
            get {
                return this._percentageAmountOverdue;
            }
            set {
                this._percentageAmountOverdue = value;
                OnPropertyChanged(nameof(PercentageAmountOverdue));
            }
        }
        private int _countDocsPending;
        public int CountDocsPending {
            get {
                return this._countDocsPending;
            }
            set {
                this._countDocsPending = value;
                OnPropertyChanged(nameof(CountDocsPending));
            }
        }
        private int _countDocsExpired;
        public int CountDocsExpired {
            get {
                return this._countDocsExpired;
            }
            set {
                this._countDocsExpired = value;
                OnPropertyChanged(nameof(CountDocsExpired));
            }
        }
        private double _percentageDocsExpired;
        public double PercentageDocsExpired {
            get {
                return this._percentageDocsExpired;
            }
            set {
                this._percentageDocsExpired = value;
                OnPropertyChanged(nameof(PercentageDocsExpired));
            }
        }
        //Fin datos relacionados a la cartera
        //Relacionado a las ventas históricas.
        private int _countTotalSales;
        public int CountTotalSales {
            get {
                return this._countTotalSales;
            }
            set {
                this._countTotalSales = value;
                OnPropertyChanged(nameof(CountTotalSales));
            }
        }
        private double _amountPayOnTime;
        public double AmountPayOnTime {
            get {
                return this._amountPayOnTime;
            }
            set {
                this._amountPayOnTime = value;
                OnPropertyChanged(nameof(AmountPayOnTime));
            }
        }
        private double _amountPaidInArrears;
        public double AmountPaidInArrears {
            get {
                return this._amountPaidInArrears;
            }
            set {
                this._amountPaidInArrears = value;
                OnPropertyChanged(nameof(AmountPaidInArrears));
            }
        }
        private int _daysOnTime;
        public int DaysOnTime {
            get {
                return this._daysOnTime;
            }
            set {
                this._daysOnTime = value;
                OnPropertyChanged(nameof(DaysOnTime));
            }
        }
        private int _daysInArrears;
        public int DaysInArrears {
            get {
                return this._daysInArrears;
            }
            set {
                this._daysInArrears = value;
                OnPropertyChanged(nameof(DaysInArrears));
            }
        }

        public ICommand AnalyzeCustomerCommand { get; private set; }

        //Fin relacionado a las ventas.
        #region MetodosPrivados
        private void LoadInitialResources(Tablero_Comercial.Entities.Domain.CustomerAnalysis customerAnalisys, List<DocumentComercial> PendingDocuments, DateTime cutDate) {
           
            // PendingDocuments is dereferenced directly and must not be null; a null
            // customerAnalisys leaves the analysis figures at their defaults.
            if (customerAnalisys != null) {
                this.CountTotalSales = customerAnalisys.TotalSales;
                this.AmountPayOnTime = customerAnalisys.PaymentTimeAmount;
                this.AmountPaidInArrears = customerAnalisys.DelayPaymentAmount;
                this.DaysOnTime = customerAnalisys.PaymentTimeDay;
                this.DaysInArrears = customerAnalisys.DelayPaymentDay;
                this.CPGraphCustomer = customerAnalisys.CPCustomer;
                // An update date at or before the cutoff in this condition means no analysis has run;
                // any later date is shown as day/month/year.
                if (customerAnalisys.LastUpdate <= new DateTime(1900, 1, 1)) {
                    this.LastDateUpdate = "Sin Análisis";
                } else {
                    this.LastDateUpdate = customerAnalisys.LastUpdate.ToString("dd/MM/yyyy");
                }
            }

            double amountbalance = 0;
            double amountbalanceExpired = 0;
            int countExpired = 0;
            // A single pass totals every pending balance and, for documents already expired at the
            // cut date, the overdue balance and count. An empty list leaves all three at zero.
            foreach (DocumentComercial documentComercial in PendingDocuments) {
                amountbalance += documentComercial.OutstandingBalance;
                // Counts only dates strictly earlier than cutDate, comparing time of day too, so a
                // document expiring exactly at the cut instant is pending but not overdue.
                if (documentComercial.ExpirationDate.CompareTo(cutDate) < 0) {
                    amountbalanceExpired += documentComercial.OutstandingBalance;
                    countExpired++;
                }
            }
            // The pending count is the list size, so documents with a zero balance still count.
            this.CountDocsPending = PendingDocuments.Count;
            this.CountDocsExpired = countExpired;

            this.AmountToBeCollected = amountbalance;
            this.AmountDue = amountbalanceExpired;
            // Stored as a fraction that the view formats as a percentage: 1500 overdue of 6000
            // gives 0.25, shown as 25 %. A zero total gives 0, not the NaN or infinity from double
            // division.
            this.PercentageAmountOverdue = this.AmountToBeCollected != 0 ? this.AmountDue / this.AmountToBeCollected : 0;
            // The cast forces floating division: 3 expired of 8 pending gives 0.375, where integer
            // division would give 0. With no pending documents the result is 0.
            this.PercentageDocsExpired = this.CountDocsPending != 0 ? (double)this.CountDocsExpired / this.CountDocsPending : 0;
        }

        /// <summary>
        /// Availability depends only on the runtime access flag; the command argument is ignored.
        /// </summary>
        private bool CanAnalyzeCustomerCommand(object obj) {
            return RuntimeEnvironment.ProcessCustomerAnalysisAccess;
        }

        /// <summary>
        /// Picks the first visible MainView as the dialog owner; activeWindow stays null if there
        /// is none.
        /// </summary>
        private void ExecuteAnalyzeCustomerCommand(object obj) {
            Window activeWindow = null;
            foreach (Window window in Application.Current.Windows) {
                if (window is MainView && window.IsVisible) {
                    activeWindow = window;
                    break;
                }
            }
            var customerAnalysisAssistanceDialog = new CustomerAnalysisAssistanceDialogView(activeWindow, this._idCustomer);
            var result = customerAnalysisAssistanceDialog.ShowDialog();
            // Reloads only when the dialog reports true, using the customer id and cut date held
            // here.
            if (result.Value) {
                this.ViewModelFather?.LoadInitialResources(this._idCustomer, this.CutDate);
            } 
        }
        #endregion
        /// <summary>
        /// Creates the command; the full constructor chains here, so the command exists before any
        /// data loads.
        /// </summary>
        public SummaryViewModel() {
            this.AnalyzeCustomerCommand = new ViewModelCommand(
                ExecuteAnalyzeCustomerCommand, CanAnalyzeCustomerCommand);
        }
        public SummaryViewModel(Tablero_Comercial.Entities.Domain.CustomerAnalysis customerAnalisys, List<DocumentComercial> PendingDocuments, DateTime cutDate, CustomerCreditAnalysisViewModel viewModelFather) : this() {
            // Stores the cut date, parent and id before loading the figures, so a later command
            // run has them.
            this.CutDate = cutDate;
            this.ViewModelFather = viewModelFather;
            this._idCustomer = customerAnalisys?.Id ?? -1;
            LoadInitialResources(customerAnalisys, PendingDocuments, cutDate);
        }
    }
}
