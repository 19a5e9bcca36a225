/*
 * Flattens one document's shipping data into bindable properties for the shipment tab. The
 * constructor reads the parent document-detail view model once. Addressee, guide number, parcel
 * company, account, box count and weight come from the document's DocumentData. The address fields
 * come from its first address whose TypeAddress is 1. Each property setter stores the value and
 * raises PropertyChanged, so the assignments made in the constructor notify as well.
 */
using System.Linq;
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    class TabShipmentViewModel : ViewModelBase
    {
        /// <summary>
        /// ViewmodelDocumentDetail
        /// </summary>
        public DocumentDetailViewModel ViewModelFather { get; set; }

        /// <summary>
        /// DESTINATARIO
        /// </summary>
        private string _addressee;

        public string Addressee
        {
            get => _addressee;
            // Like every setter in this class, it raises PropertyChanged on each assignment, even
            // when the new value equals the old one, because there is no equality check.
            set
            {
                _addressee = value;
                OnPropertyChanged(nameof(Addressee));
            }
        }

        /// <summary>
        /// NUMERO DE GUIA DE ENVIO
        /// </summary>
        private string _shippingGuideNumber;

        public string ShippingGuideNumber
        {
            get => _shippingGuideNumber;
            set
            {
                _shippingGuideNumber = value;
                OnPropertyChanged(nameof(ShippingGuideNumber));
            }
        }
        /// <summary>
        /// PAQUETERIA
        /// </summary>
        private string _parcelCompany;

        public string ParcelCompany
        {
            get => _parcelCompany;
            set
            {
                _parcelCompany = value;
                OnPropertyChanged(nameof(ParcelCompany));
            }
        }


        /// <summary>
        /// CUENTA PAQUETERIA
        /// </summary>
        private string _messagingAccount;

        public string MessagingAccount
        {
            get => _messagingAccount;
            set
            {
                _messagingAccount = value;
                OnPropertyChanged(nameof(MessagingAccount));
            }
        }


        /// <summary>
        /// NUMERO DE CAJAS
        /// </summary>
        private int _numberOfBoxes;

        /// <summary>
        /// A value of zero can mean either a real zero or missing data, because the constructor
        /// maps every null in the chain to 0.
        /// </summary>
        public int NumberOfBoxes
        {
            get => _numberOfBoxes;
            set
            {
                _numberOfBoxes = value;
                OnPropertyChanged(nameof(NumberOfBoxes));
            }
        }

        /// <summary>
        /// PESO SHIPMENT
        /// </summary>
        private double _weightShipment;

        /// <summary>
        /// The weight is cast to double after the null fallback. As with the box count, zero stands
        /// for both a real zero weight and missing data.
        /// </summary>
        public double WeightShipment
        {
            get => _weightShipment;
            set
            {
                _weightShipment = value;
                OnPropertyChanged(nameof(WeightShipment));
            }
        }


        /// <summary>
        /// PAIS
        /// </summary>
        private string _country;

        public string Country
        {
            get => _country;
            set
            {
                _country = value;
                OnPropertyChanged(nameof(Country));
            }
        }

        /// <summary>
        /// CP
        /// </summary>
        private string _zipCode;

        public string ZipCode
        {
            get => _zipCode;
            set
            {
                _zipCode = value;
                OnPropertyChanged(nameof(ZipCode));
            }
        }

        /// <summary>
        /// CP EXTENCION
        /// </summary>
        private string _zipCodeExt;

        public string ZipCodeExt
        {
            get => _zipCodeExt;
            set
            {
                _zipCodeExt = value;
                OnPropertyChanged(nameof(ZipCodeExt));
            }
        }

        /// <summary>
        /// ESTADO
        /// </summary>
        private string _state;

        public string State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// MUNICIPIO
        /// </summary>
        private string _municipality;

        public string Municipality
        {
            get => _municipality;
            set
            {
                _municipality = value;
                OnPropertyChanged(nameof(Municipality));
            }
        }

        /// <summary>
        /// CIUDAD
        /// </summary>
        private string _city;

        public string City
        {
            get => _city;
            set
            {
                _city = value;
                OnPropertyChanged(nameof(City));
            }
        }

        /// <summary>
        /// COLONIA
        /// </summary>
        private string _neighborhood;

        public string Neighborhood
        {
            get => _neighborhood;
            set
            {
                _neighborhood = value;
                OnPropertyChanged(nameof(Neighborhood));
            }
        }

        /// <summary>
        /// CALLE
        /// </summary>
        private string _street;

        public string Street
        {
            get => _street;
            set
            {
                _street = value;
                OnPropertyChanged(nameof(Street));
            }
        }

        /// <summary>
        /// NUMERO EXTERIOR
        /// </summary>
        private string _outsideNumber;

        public string OutsideNumber
        {
            get => _outsideNumber;
            set
            {
                _outsideNumber = value;
                OnPropertyChanged(nameof(OutsideNumber));
            }
        }

        /// <summary>
        /// NUMERO INTERIOR
        /// </summary>
        private string _innerNumber;

        public string InnerNumber
        {
            get => _innerNumber;
            set
            {
                _innerNumber = value;
                OnPropertyChanged(nameof(InnerNumber));
            }
        }

        /// <summary>
        /// TELEFONO
        /// </summary>
        private string _telephone;

        public string Telephone
        {
            get => _telephone;
            set
            {
                _telephone = value;
                OnPropertyChanged(nameof(Telephone));
            }
        }

        /// <summary>
        /// REFERENCIA
        /// </summary>
        private string _reference;

        public string Reference
        {
            get => _reference;
            set
            {
                _reference = value;
                OnPropertyChanged(nameof(Reference));
            }
        }



        /// <summary>
        /// Builds every property from the parent in one pass. A null viewModelFather doesn't throw:
        /// each string ends up null and both numbers end up zero.
        /// </summary>
        public TabShipmentViewModel(DocumentDetailViewModel viewModelFather)
        {
            // Only the parent reference is kept live. Reassigning ViewModelFather or its Document
            // later does not re-run these reads, so the shown values stay as they were at
            // construction.
            ViewModelFather = viewModelFather;
            // Each string field becomes null when the parent, Document or DocumentData is missing,
            // so no exception is thrown for incomplete documents.
            Addressee = ViewModelFather?.Document?.DocumentData?.Addressee;
            ShippingGuideNumber = ViewModelFather?.Document?.DocumentData?.GuideNumber;
            // The source names differ from the property names here: ParcelCompany is filled from
            // DocumentData.Messaging, and ShippingGuideNumber from GuideNumber.
            ParcelCompany = ViewModelFather?.Document?.DocumentData?.Messaging;
            MessagingAccount = ViewModelFather?.Document?.DocumentData?.MessagingAccount;
            // The null-conditional chain yields int?, and the box count defaults to zero
            // when the parent, Document, DocumentData or BoxNumber is
            // null, unlike the string fields above which just become null.
            NumberOfBoxes = (int)(ViewModelFather?.Document?.DocumentData?.BoxNumber ?? 0);
            // Same rule as the box count: a missing parent, Document, DocumentData or Weight
            // defaults to zero here.
            WeightShipment = (double)(ViewModelFather?.Document?.DocumentData?.Weight ?? 0);
            // Picks the first address in list order whose TypeAddress is 1. For addresses of types
            // 2, 1, 1 it takes the second entry. If AddressDocument is null, the ?. short-circuits
            // the whole chain, including FirstOrDefault, and add is null. If no entry has type 1,
            // FirstOrDefault also returns null.
            var add = ViewModelFather?.Document?.AddressDocument?.Where(x => x.TypeAddress == 1)
                .FirstOrDefault();
            // All the address fields, telephone and reference included, come from the same record
            // add, so they describe one address. When add is null, every one of them is set to
            // null.
            Country = add?.Country;
            ZipCode = add?.ZipCode;
            ZipCodeExt = add?.ZipCodeExt;
            State = add?.State;
            Municipality = add?.Municipality;
            City = add?.City;
            Neighborhood = add?.Neighborhood;
            Street = add?.Street;
            OutsideNumber = add?.OutsideNumber;
            InnerNumber = add?.InnerNumber;
            Telephone = add?.Telephone;
            Reference = add?.Reference;

        }

        #region FOR_DESIGN
        //For diseño
        public TabShipmentViewModel()
        {  
        }

        #endregion FOR_DESIGN

    }
}
