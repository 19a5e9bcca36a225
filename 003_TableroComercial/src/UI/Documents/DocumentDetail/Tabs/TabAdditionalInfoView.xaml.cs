/*
 * A tab showing a commercial document's additional information. The view's grid calls a shared
 * column-sizing helper whenever a binding target updates. The view model copies fields from the
 * parent detail view model's Document into bindable properties, translates some numeric codes into
 * display names through lookup dictionaries, and derives the payment method text from the number
 * of partialities. It then starts an asynchronous catalogue lookup for the CFDI use and the tax
 * regime. Those two values arrive after the constructor has returned, and their setters raise
 * OnPropertyChanged so bound controls pick them up when the lookups finish.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    /// <summary>
    /// Interaction logic for TabAdditionalInfoView.xaml
    /// </summary>
    public partial class TabAdditionalInfoView : UserControl
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        private readonly List<string> listColumnsWidthRelative = new List<string> { "NameConcept" };
        public TabAdditionalInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on each binding target update of the grid and passes the column names listed above
        /// to the shared sizing helper.
        /// </summary>
        private void Dgv_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // The cast requires that this handler be attached only to DataGrid instances; any
            // other sender throws InvalidCastException.
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }

    class TabAdditionalInfoViewModel : ViewModelBase
    {

        public DocumentDetailViewModel ViewModelFather { get; set; }
        string _placeOfIssue;
        public string PlaceOfIssue
        {
            get { return _placeOfIssue; }
            set { _placeOfIssue = value; OnPropertyChanged();}
        }

        Search _paymentWay;
        public Search PaymentWay
        {
            get { return _paymentWay; }
            set { _paymentWay = value; OnPropertyChanged(); }
        }
        Search _useOfCFDI;
        public Search UseOfCFDI
        {
            get { return _useOfCFDI; }
            set { _useOfCFDI = value; OnPropertyChanged(); }
        }

        string _methodOfPayment;
        public string MethodOfPayment
        {
            get { return _methodOfPayment; }
            set { _methodOfPayment = value; OnPropertyChanged(); }
        }
        Search _taxRegime;
        public Search TaxRegime
        {
            get { return _taxRegime; }
            set { _taxRegime = value; OnPropertyChanged(); }
        }
        string _conditions;
        public string Conditions
        {
            get { return _conditions; }
            set { _conditions = value; OnPropertyChanged(); }
        }

        Search _export;
        public Search Export
        {
            get { return _export; }
            set { _export = value; OnPropertyChanged(); }
        }

        string _references;
        public string References
        {
            get { return _references; }
            set { _references = value; OnPropertyChanged(); }
        }
        string _observations;
        public string Observations
        {
            get { return _observations; }
            set { _observations = value; OnPropertyChanged(); }
        }


        List<DocumentComercial> _listOfTransformLeft;
        public List<DocumentComercial> ListOfTransformLeft
        {
            get { return _listOfTransformLeft; }
            set { _listOfTransformLeft = value; OnPropertyChanged(); }
        }
        List<DocumentComercial> _listOfTransformRight;
        public List<DocumentComercial> ListOfTransformRight
        {
            get { return _listOfTransformRight; }
            set { _listOfTransformRight = value; OnPropertyChanged(); }
        }
       
        private ICatalogueRepository _catalogueRepository = new CatalogueRepository();
        /// <summary>
        /// Being async void, it cannot be awaited by the constructor. The two lookups run one after
        /// the other, so TaxRegime is requested only after UseOfCFDI has been assigned. Either code
        /// may be passed as null when the DigitalFolio chain is missing.
        /// </summary>
        private async void LoadInitialResources()
        {
            UseOfCFDI = await _catalogueRepository.GetUseCFDIByCode(ViewModelFather?.Document?.DigitalFolio?.UseCFDI);
            TaxRegime = await _catalogueRepository.GetTaxRegimeByCode(ViewModelFather?.Document?.DigitalFolio?.RecipientTaxRegime);
        }
        public TabAdditionalInfoViewModel()
        {

        }
        /// <summary>
        /// Every read goes through null-conditional access, so a null parent, Document or
        /// DocumentData leaves the matching properties null instead of throwing.
        /// </summary>
        public TabAdditionalInfoViewModel(DocumentDetailViewModel viewModelFather)
        {
            _catalogueRepository = new CatalogueRepository();
            ViewModelFather = viewModelFather;
            PlaceOfIssue = ViewModelFather?.Document?.DocumentData?.ExpeditionLocation;
            // PaymentWay is always created, even when PaymentMethod is null. Its Name is filled
            // only by the lookup below.
            PaymentWay = new Search
            {
                Code = ViewModelFather?.Document?.DocumentData?.PaymentMethod,

            };
            // For example, PaymentMethod "3" or "03" parses to 3, and Name is set only if the
            // dictionary has key 3. Non-numeric text or an unknown key leaves Name unset.
            if (int.TryParse(ViewModelFather?.Document?.DocumentData?.PaymentMethod, out int paymentMethodCode) &&
            UtilitiesForComercial.PaymentWay_CMETODOPAGO.TryGetValue(paymentMethodCode, out string paymentMethodName))
            {
                PaymentWay.Name = paymentMethodName;
            }

            References = ViewModelFather?.Document?.DocumentData?.Reference;
            Observations = ViewModelFather?.Document?.DocumentData?.Observations;

            // With exactly 1 partiality the text is single payment, and with more than 1 it is
            // partial or deferred. A count of 0, a negative count or null matches neither, so
            // MethodOfPayment stays null.
            if (viewModelFather?.Document?.DocumentData?.QuantityPartialities == 1) MethodOfPayment = "Pago en una sola exhibición";
            if (viewModelFather?.Document?.DocumentData?.QuantityPartialities > 1) MethodOfPayment = "Pago en parcialidades o diferido";

            Conditions = viewModelFather?.Document?.DocumentData?.TermsPayment;

            ListOfTransformLeft = ViewModelFather?.Document?.DocumentOrigin;
            ListOfTransformRight = ViewModelFather?.Document?.DocumentDestination;
            // The integer value of Export is both the dictionary key and the shown code. For
            // example, 2 becomes Code "02" through the "D2" format. A null or unknown value leaves
            // Export null.
            if (ViewModelFather?.Document?.DigitalFolio?.Export != null && UtilitiesForComercial.AddInfo_Export.TryGetValue((int)ViewModelFather.Document.DigitalFolio.Export, out string exportName))
            {
                Export = new Search { Code = ((int)ViewModelFather.Document.DigitalFolio.Export).ToString("D2"), Name = exportName };
            }
            // Called last so that ViewModelFather is already assigned when the asynchronous
            // lookups read the DigitalFolio codes.
            LoadInitialResources();
        }
    }
}
