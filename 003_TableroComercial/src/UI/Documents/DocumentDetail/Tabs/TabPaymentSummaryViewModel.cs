/*
 * View model for the payment-summary tab. It takes the parent document-detail view model and
 * exposes that document's payment documents as ListOfPayments, raising PropertyChanged on each
 * assignment so a bound grid can refresh.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;
using System.Collections.Generic;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    class TabPaymentSummaryViewModel : ViewModelBase
    {
        
        /// <summary>
        /// ViewmodelDocumentDetail
        /// </summary>
        public DocumentDetailViewModel ViewModelFather { get; set; }

        private List<DocumentComercial> _listOfPayments;
        /// <summary>
        /// LISTADO DE loS PAGOS
        /// </summary>
        public List<DocumentComercial> ListOfPayments
        {
            get => _listOfPayments;
            set
            {
                _listOfPayments = value;
                OnPropertyChanged(nameof(ListOfPayments));
            }
        }

        public TabPaymentSummaryViewModel(DocumentDetailViewModel viewModelFather)
        {
            ViewModelFather = viewModelFather;
            // The chain gives null when the parent or its Document is null. Otherwise the property
            // refers to the parent document's own list object, so the two share the list rather
            // than copying it.
            ListOfPayments = ViewModelFather?.Document?.PaymentDocument;
        }

        #region FOR_DESIGN
        //For diseño
        public TabPaymentSummaryViewModel()
        {
        }

        #endregion FOR_DESIGN
    }
}
