/*
 * A tab with a document's general data: customer name, RFC, delivery and due dates, and the
 * document's address. The view model is filled once in its constructor from the parent detail view
 * model's Document and DocumentData. The address fields all come from the first address whose
 * TypeAddress is 0. Apart from CompanyName, each setter raises OnPropertyChanged so bound controls
 * refresh.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    /// <summary>
    /// Interaction logic for TabGeneralView.xaml
    /// </summary>
    public partial class TabGeneralView : UserControl
    {
        public TabGeneralView()
        {
            InitializeComponent();
        }

    }

    class TabGeneralViewModel : Core.ViewModelBase
    {

        string _companyName;
        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }
        public DocumentDetailViewModel ViewModelFather { get; set; }

        string _rfc;
        public string RFC
        {
            get { return _rfc; }
            set { _rfc = value;OnPropertyChanged(); }
        }
        DateTime _deliveryDate;
        public DateTime DeliveryDate
        {
            get { return _deliveryDate; }
            set { _deliveryDate = value; OnPropertyChanged(); }
        }
        DateTime _dueDate; 
        public DateTime DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; OnPropertyChanged(); }
        }
        string _country;
        public string Country
        {
            get { return _country; }
            set { _country = value; OnPropertyChanged(); }
        }

        string _zipCode;
        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; OnPropertyChanged(); }
        }

        string _zipCodeExt;
        public string ZipCodeExt
        {
            get { return _zipCodeExt; }
            set { _zipCodeExt = value; OnPropertyChanged(); }
        }
        string _state;
        public string State
        {
            get { return _state; }
            set { _state = value; OnPropertyChanged(); }
        }
        string _municipality;
        public string Municipality
        {
            get { return _municipality; }
            set { _municipality = value; OnPropertyChanged(); }
        }
        string _city;
        public string City
        {
            get { return _city; }
            set { _city = value; OnPropertyChanged(); }
        }
        string _neighborhood;
        public string Neighborhood
        {
            get { return _neighborhood; }
            set { _neighborhood = value; OnPropertyChanged(); }
        }
        string _street;
        public string Street
        {
            get { return _street; }
            set { _street = value; OnPropertyChanged(); }
        }
        string _outsideNumber;
        public string OutsideNumber
        {
            get { return _outsideNumber; }
            set { _outsideNumber = value; OnPropertyChanged(); }
        }
        string _innerNumber;
        public string InnerNumber
        {
            get { return _innerNumber; }
            set { _innerNumber = value; OnPropertyChanged(); }
        }
        string _telephone;
        public string Telephone
        {
            get { return _telephone; }
            set { _telephone = value; OnPropertyChanged(); }
        }
        string _reference;
        public string Reference
        {
            get { return _reference; }
            set { _reference = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Leaves strings null and both dates at DateTime.MinValue, since nothing is assigned.
        /// </summary>
        public TabGeneralViewModel()
        {

        }
        /// <summary>
        /// Unlike the string fields, the two dates have no null fallback. The parent, Document and
        /// DocumentData must exist, and both dates must have values.
        /// </summary>
        public TabGeneralViewModel(DocumentDetailViewModel viewModelFather)
        {
            ViewModelFather = viewModelFather;
            CompanyName = ViewModelFather?.Document?.DocumentData?.NameCustomerDoc;
            RFC = ViewModelFather?.Document?.DocumentData?.RFC;
            // Casting a null DateTime? to DateTime throws InvalidOperationException. This happens
            // if any link in the chain or the date itself is null.
            DeliveryDate = (DateTime)ViewModelFather?.Document?.DocumentData?.DeliveryDate;
            DueDate = (DateTime)ViewModelFather?.Document?.DocumentData?.ExpirationDate;
            // Picks the first address with TypeAddress 0. If AddressDocument is null or has no
            // such entry, address is null and every field below becomes null.
            Address address = ViewModelFather?.Document?.AddressDocument?.Where(x => x.TypeAddress == 0)?.FirstOrDefault();
            Country = address?.Country;
            ZipCode = address?.ZipCode;
            ZipCodeExt = address?.ZipCodeExt;
            State = address?.State;
            Municipality = address?.Municipality;
            City = address?.City;
            Neighborhood = address?.Neighborhood;
            Street = address?.Street;
            OutsideNumber = address?.OutsideNumber;
            InnerNumber = address?.InnerNumber;
            Telephone = address?.Telephone;
            Reference = address?.Reference;
        }
       
    }
}
