/*
 * Shows one customer's credit analysis in a window. The view passes the customer id and cut date
 * to its view model, and the view model fills itself asynchronously after construction. The
 * history tab is created at once from the id alone. The other values come from two repository
 * queries that run together: the customer's analysis record and its pending documents. The pending
 * documents are sorted and summed for the balance, then shared by the summary and
 * documents-with-balance tabs. The header values come from the analysis record, and each falls
 * back to zero or an empty string when that record is null.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Tablero_Comercial.UI.Analysis.CustomerCredit
{
    /// <summary>
    /// Lógica de interacción para CustomerCreditAnalysisView.xaml
    /// </summary>
    public partial class CustomerCreditAnalysisView : Window
    {
        /// <summary>
        /// Credit analysis of one customer at the cut date, opened from a bar of the debtor
        /// customers chart: limit, days and balance, the summary, the documents with balance and
        /// the paged history of its documents.
        /// </summary>
        public CustomerCreditAnalysisView(Window owner, int idCustomer, DateTime cutDate)
        {
            // The owner is assigned before InitializeComponent, and the DataContext is set only
            // after the XAML has loaded.
            this.TryToAssignOwner(owner);
            InitializeComponent();
            DataContext = new CustomerCreditAnalysisViewModel(idCustomer, cutDate);
        }
    }


    class CustomerCreditAnalysisViewModel : ViewModelBase
    {
        #region PROPERTIES
        #region Call properties from constructor
        /// <summary>
        /// Bindings read this placeholder until loading finishes. Id -1 stays distinct from the 0
        /// used later when the analysis is null.
        /// </summary>
        private Search _customerAnalisys = new Search
        {
            Id = -1,    // Dummy data
            Code = "",
            Name = "",
        };
        public Search CustomerAnalysis
        {
            get => _customerAnalisys;
            set
            {
                _customerAnalisys = value;
                OnPropertyChanged("CustomerAnalysis");
            }
        }
        #endregion

        private int _creditDays;
        public int CreditDays
        {
            get => _creditDays;
            set
            {
                _creditDays = value;
                OnPropertyChanged("CreditDays");
            }
        }

        private double _creditLimit;
        public double CreditLimit
        {
            get => _creditLimit;
            set
            {
                _creditLimit = value;
                OnPropertyChanged("CreditLimit");
            }
        }

        private double _customerBalance;
        public double CustomerBalance
        {
            get => _customerBalance;
            set
            {
                _customerBalance = value;
                OnPropertyChanged("CustomerBalance");
            }
        }

        #region Tabs
        
        private Tabs.SummaryViewModel _tabSummaryViewModel;
        public Tabs.SummaryViewModel TabSummaryViewModel
        {
            get => _tabSummaryViewModel;
            set
            {
                _tabSummaryViewModel = value;
                OnPropertyChanged("TabSummaryViewModel");
            }
        }

        private Tabs.DocumentsWithBalanceViewModel _tabDocumentsWithBalance;
        public Tabs.DocumentsWithBalanceViewModel TabDocumentsWithBalance
        {
            get => _tabDocumentsWithBalance;
            set
            {
                _tabDocumentsWithBalance = value;
                OnPropertyChanged("TabDocumentsWithBalance");
            }
        }

        private Tabs.HistoryOfDocumentsViewModel _tabHistoryOfDocuments;
        public Tabs.HistoryOfDocumentsViewModel TabHistoryOfDocuments
        {
            get => _tabHistoryOfDocuments;
            set
            {
                _tabHistoryOfDocuments = value;
                OnPropertyChanged("TabHistoryOfDocuments");
            }
        }
        #endregion
        #endregion

        #region INTERFACES
        private readonly Data.Interfaces.IAnalisClienteRepository _analisClienteRepository = new Data.Repositories.AnalisClienteRepository();
        #endregion

        /// <summary>
        /// Gives every tab an empty view model. The loading constructor does not, so its summary
        /// and documents tabs stay null until both queries return.
        /// </summary>
        public CustomerCreditAnalysisViewModel()
        {
            TabSummaryViewModel = new Tabs.SummaryViewModel();
            TabDocumentsWithBalance = new Tabs.DocumentsWithBalanceViewModel();
            TabHistoryOfDocuments = new Tabs.HistoryOfDocumentsViewModel();
        }

        /// <summary>
        /// Starts loading without waiting for it, so the object is returned while the queries are
        /// still running. Every property then raises its change notification when it is set.
        /// </summary>
        public CustomerCreditAnalysisViewModel(int IdCustomer, DateTime cutDate)
        {
            LoadInitialResources(IdCustomer, cutDate);
        }

        /// <summary>
        /// Being async void, this method cannot be awaited by the caller. Only assignments made
        /// before the first await are in place when the constructor returns.
        /// </summary>
        internal async void LoadInitialResources(int IdCustomer, DateTime cutDate)
        {
            // Created before the first await, so the history tab exists as soon as the window
            // binds.
            TabHistoryOfDocuments = new Tabs.HistoryOfDocumentsViewModel(IdCustomer);

            List<Func<Task>> funcs = new List<Func<Task>>();

            Entities.Domain.CustomerAnalysis customerAnalisys = null;
            // Each lambda writes only its own captured local. After WhenAll both locals hold the
            // repository results, which may be null.
            funcs.Add(async () => customerAnalisys = await _analisClienteRepository.GetCustomerAnalysisBy(IdCustomer));


            List<DocumentComercial> PendingDocuments = null;
            funcs.Add(async () => PendingDocuments = await _analisClienteRepository.GetPendingClientDocuments(IdCustomer));


            // The queries run concurrently. If one of them throws, the await rethrows, and none of
            // the properties below are set.
            await Task.WhenAll(funcs.Select(x => x.Invoke()));



            #region Orderar e informacion de conteo
            // Sorts oldest date first, and only when there are documents, so a null list is never
            // dereferenced.
            if (PendingDocuments?.Any() == true)
                PendingDocuments = PendingDocuments.OrderBy(x => x.Date).ToList();

            // For example, outstanding balances of 100 and 50.5 give 150.5. A null list gives 0.
            CustomerBalance = PendingDocuments?.Sum(x => x.OutstandingBalance) ?? 0;

            #endregion


            #region Tabs from Call from constructor

            // PendingDocuments may be null here; both tab constructors read it, so they get an empty list instead.
            PendingDocuments ??= new List<DocumentComercial>();
            // Both tabs receive the same list reference. The summary also receives this view
            // model.
            TabSummaryViewModel = new Tabs.SummaryViewModel(customerAnalisys, PendingDocuments, cutDate, this);
            TabDocumentsWithBalance = new Tabs.DocumentsWithBalanceViewModel(PendingDocuments);
            #endregion


            #region Call properties
            // Replaces the placeholder. A missing analysis gives Id 0, and the code and name
            // become empty.
            CustomerAnalysis = new Search
            {
                Id = customerAnalisys?.IdCustomer ?? 0,
                Code = customerAnalisys?.Code ?? "",
                Name = customerAnalisys?.Name ?? ""
            };
            CreditDays = customerAnalisys?.CreditDays ?? 0;
            CreditLimit = customerAnalisys?.CreditLimit ?? 0;
            #endregion
        }
    }
}
