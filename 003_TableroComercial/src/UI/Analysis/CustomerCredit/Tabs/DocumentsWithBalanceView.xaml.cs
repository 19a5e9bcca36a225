/*
 * Lists a customer's pending documents, with the record count and money totals shown above the
 * grid. The view model takes the list it is given and computes the count and the three totals
 * once, in its constructor. The list is not watched afterwards, so the totals do not follow later
 * changes to it. The view code only passes its fixed column names to a shared helper whenever the
 * grid's bound data is updated.
 */
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Tablero_Comercial.UI.Analysis.CustomerCredit.Tabs
{
    /// <summary>
    /// Lógica de interacción para DocumentsWithBalanceView.xaml
    /// </summary>
    public partial class DocumentsWithBalanceView : UserControl
    {
        #region EXTERNAL CLASSES
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        #endregion

        /// <summary>
        /// The column names handed to the width helper on every data update of the grid.
        /// </summary>
        private readonly List<string> listColumnsWidthRelative = new List<string>
        {
            "Serie", "Invoice",
            "Date", "ExpirationDate"
        };

        public DocumentsWithBalanceView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Casts the sender directly, so this handler must only be attached to a DataGrid.
        /// </summary>
        private void DataGrid_TargetUpdated(object sender, DataTransferEventArgs e) => GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
    }



    class DocumentsWithBalanceViewModel : Core.ViewModelBase
    {
        #region VARIABLES
        private List<DocumentComercial> _listOfDocuments;
        public List<DocumentComercial> ListOfDocuments
        {
            get => _listOfDocuments;
            set
            {
                _listOfDocuments = value;
                OnPropertyChanged("ListOfDocuments");
            }
        }

        #region Header conteo
        private int _totalRecord;
        public int TotalRecord
        {
            get => _totalRecord;
            set
            {
                _totalRecord = value;
                OnPropertyChanged("TotalRecord");
            }
        }

        private double _total;
        public double Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged("Total");
            }
        }

        private double _totalPaid;
        public double TotalPaid
        {
            get => _totalPaid;
            set
            {
                _totalPaid = value;
                OnPropertyChanged("TotalPaid");
            }
        }

        private double _totalPending;
        public double TotalPending
        {
            get => _totalPending;
            set
            {
                _totalPending = value;
                OnPropertyChanged("TotalPending");
            }
        }
        #endregion
        #endregion


        #region CONSTRUCTORS
        /// <summary>
        /// The list must not be null, because Count and Aggregate would throw; the parent window
        /// replaces null with an empty list. The list is assigned by reference, not copied.
        /// </summary>
        public DocumentsWithBalanceViewModel(List<DocumentComercial> PendingDocuments)
        {
            ListOfDocuments = PendingDocuments;

            TotalRecord = PendingDocuments.Count;

            (double Total, double TotalPaid, double TotalPending) _inPendingDocumentsTotal = PendingDocuments.Aggregate((Total: 0.0, TotalPaid: 0.0, TotalPending: 0.0), (acc, x) => (acc.Total + x.Total, acc.TotalPaid + x.Subscriber, acc.TotalPending + x.OutstandingBalance));
            Total = _inPendingDocumentsTotal.Total;
            TotalPaid = _inPendingDocumentsTotal.TotalPaid;
            TotalPending = _inPendingDocumentsTotal.TotalPending;
        }

        /// <summary>
        /// Leaves the list null and all totals at zero.
        /// </summary>
        public DocumentsWithBalanceViewModel() { }
        #endregion
    }
}
