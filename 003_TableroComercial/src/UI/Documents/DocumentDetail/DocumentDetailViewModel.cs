/*
 * Loads one document by id and exposes it for a tabbed detail screen. The id constructor starts an
 * async load that fills the shared Document from four repositories at once. It then copies header
 * values into bindable properties, whose setters raise OnPropertyChanged, and derives a status
 * label. The seven tab view models are given this instance and are rebuilt only after the loads
 * finish, so they are created against a populated Document. The parameterless constructor builds
 * the tabs straight away over an empty Document with IdDocument left at -1.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Documents.DocumentDetail.Tabs;

#endregion

namespace Tablero_Comercial.UI.Documents.DocumentDetail;

internal class DocumentDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Each view model creates its own repository instances in field initializers, so the data
    /// sources are fixed when the object is built and cannot be replaced from outside.
    /// </summary>
    private readonly IDocumentDetailRepository _documentDetailRepository =
        new DocumentDetailRepository();

    private readonly IAddressRepository _addressRepository = new AddressRepository();
    private readonly IMovementRepository _movementRepository = new MovementRepository();

    private readonly IDigitalFolioRepository _digitalFolioRepository =
        new DigitalFolioRepository();

    private string _serie;
    private string _invoice;
    private DateTime _date;
    private Search _customer;
    private string _concept;
    private double _exchangeRate;
    private string _statusDocumentDescription;
    private TabMovementsViewModel _tabMovementsViewModel;
    private TabGeneralViewModel _tabGeneralViewModel;
    private TabAdditionalInfoViewModel _tabAdditionalInfoViewModel;
    private TabUserViewModel _tabUserViewModel;
    private TabShipmentViewModel _tabShipmentViewModel;
    private TabPaymentSummaryViewModel _tabPaymentSummaryViewModel;
    private TabCopiesViewModel _tabCopiesViewModel;

    public bool PermissionExportExcel { get; set; }

    public string Serie
    {
        get => _serie;
        set
        {
            _serie = value; 
            OnPropertyChanged();
        }
    }

    public string Invoice
    {
        get => _invoice;
        set
        {
            _invoice = value; 
            OnPropertyChanged();
        }
    }

    public DateTime Date
    {
        get => _date;
        set
        {
            _date = value; 
            OnPropertyChanged();
        }
    }

    public Search Customer
    {
        get => _customer;
        set
        {
            _customer = value; 
            OnPropertyChanged();
        }
    }

    public string Concept
    {
        get => _concept;
        set
        {
            _concept = value; 
            OnPropertyChanged();
        }
    }

    public double ExchangeRate
    {
        get => _exchangeRate;
        set
        {
            _exchangeRate = value; 
            OnPropertyChanged();
        }
    }

    public string StatusDocumentDescription
    {
        get => _statusDocumentDescription;
        set
        {
            _statusDocumentDescription = value; 
            OnPropertyChanged();
        }
    }

    public TabMovementsViewModel TabMovementsViewModel
    {
        get => _tabMovementsViewModel;
        set
        {
            _tabMovementsViewModel = value; 
            OnPropertyChanged();
        }
    }

    public TabGeneralViewModel TabGeneralViewModel
    {
        get => _tabGeneralViewModel;
        set
        {
            _tabGeneralViewModel = value; 
            OnPropertyChanged();
        }
    }

    public TabAdditionalInfoViewModel TabAdditionalInfoViewModel
    {
        get => _tabAdditionalInfoViewModel;
        set
        {
            _tabAdditionalInfoViewModel = value;
            OnPropertyChanged();
        }
    }

    public TabUserViewModel TabUserViewModel
    {
        get => _tabUserViewModel;
        set
        {
            _tabUserViewModel = value; 
            OnPropertyChanged();
        }
    }

    public TabShipmentViewModel TabShipmentViewModel
    {
        get => _tabShipmentViewModel;
        set
        {
            _tabShipmentViewModel = value; 
            OnPropertyChanged();
        }
    }

    public TabPaymentSummaryViewModel TabPaymentSummaryViewModel
    {
        get => _tabPaymentSummaryViewModel;
        set
        {
            _tabPaymentSummaryViewModel = value;
            OnPropertyChanged();
        }
    }

    public TabCopiesViewModel TabCopiesViewModel
    {
        get => _tabCopiesViewModel;
        set
        {
            _tabCopiesViewModel = value; 
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts as an empty DocumentDetail so each load lambda can assign its own property without
    /// checking for null first.
    /// </summary>
    public Entities.Domain.DocumentDetail Document { get; set; } = new();

    /// <summary>
    /// Stays -1 for an instance built with the parameterless constructor, which never runs the
    /// loads.
    /// </summary>
    public int IdDocument { get; private set; } = -1;

    /// <summary>
    /// Builds the tabs at once without loading anything, so they see the empty Document created by
    /// the initializer.
    /// </summary>
    public DocumentDetailViewModel()
    {
        InicialiceCommonFields();
    }

    /// <summary>
    /// Returns before any data arrives, because LoadInitialResources is async void. Until the loads
    /// finish, the header properties hold defaults and the tab properties are null, and the UI
    /// learns of the later values through change notifications. A null filter passes a null
    /// classification array on to the movements query.
    /// </summary>
    public DocumentDetailViewModel(int idDocument, bool permissionExportExcel, FilterReport filter = null)
    {
        IdDocument = idDocument;
        PermissionExportExcel = permissionExportExcel;
        LoadInitialResources(filter?.ClassificationProduct);
    }

    /// <summary>
    /// Replaces all seven tab view models, each assignment raising its own change notification. It
    /// runs once from each constructor path, at the end of loading on the id path.
    /// </summary>
    private void InicialiceCommonFields()
    {
        TabMovementsViewModel = new TabMovementsViewModel(this);
        TabGeneralViewModel = new TabGeneralViewModel(this);
        TabAdditionalInfoViewModel = new TabAdditionalInfoViewModel(this);
        TabUserViewModel = new TabUserViewModel(this);
        TabShipmentViewModel = new TabShipmentViewModel(this);
        TabPaymentSummaryViewModel = new TabPaymentSummaryViewModel(this);
        TabCopiesViewModel = new TabCopiesViewModel(this);
    }

    private async void LoadInitialResources(List<ClassificationValue>[] ClassificationProduct)
    {
        var tasksToLoad = new List<Func<Task>>
        {
            async () =>
            {
                Document.DocumentData = await _documentDetailRepository.GetDocumentById(IdDocument);
            },
            async () =>
            {
                Document.DocumentOrigin = await _documentDetailRepository.GetDocumentOriginById(IdDocument);
            },
            async () =>
            {
                Document.DocumentDestination =
                    await _documentDetailRepository.GetDocumentDestinationById(IdDocument);
            },
            async () =>
            {
                Document.AddressDocument = await _addressRepository.GetAddressDoc(IdDocument);
            },
            async () =>
            {
                // Movements are restricted by the classification arrays and the current user
                // level, and CalculateProps runs on each one after loading. The null-conditional
                // call skips this when the repository returns null or the load threw.
                Document.Movements = await _movementRepository.GetMovementsByIdDocument(
                    IdDocument,
                    ClassificationProduct,
                    RuntimeEnvironment.LevelUser);
                Document.Movements?.ForEach(x => x.CalculateProps());
            },
            async () =>
            {
                Document.DigitalFolio = await _digitalFolioRepository.GetDigitalFolioById(IdDocument);
            },
            async () =>
            {
                Document.PaymentDocument = await _documentDetailRepository.GetPaymentDocument(IdDocument);
            },
            async () =>
            {
                Document.CopyOf = await _documentDetailRepository.GetCopyOf(IdDocument);
            },
            async () =>
            {
                Document.CopyTo = await _documentDetailRepository.GetCopyTo(IdDocument);
            }
        };

        // All nine loads run concurrently, and each one writes a different property of Document,
        // so none waits on another. If any load throws, WhenAll rethrows. Because the method is
        // async void, that exception is caught here, and the fields below are filled from
        // whatever data did load.
        try
        {
            await Task.WhenAll(tasksToLoad.Select(x => x()));
        }
        catch (Exception)
        {
        }

        // Every DocumentData read is null-conditional, so if the main document failed to load or
        // came back null, the header falls back to null text, a default DateTime, customer id 0
        // and exchange rate 0.
        Serie = Document?.DocumentData?.Serie;
        Invoice = Document?.DocumentData?.Invoice.ToString();
        Date = Document?.DocumentData?.Date ?? new DateTime();
        Customer = new Search
        {
            Id = Document?.DocumentData?.IdCustomer ?? 0,
            Code = Document?.DocumentData?.CodeCustomer,
            Name = Document?.DocumentData?.NameCustomerDoc
        };
        Concept = Document?.DocumentData?.NameConcept;
        ExchangeRate = Document?.DocumentData?.ExchangeRate ?? 0;
        // Computed only after every load has ended, because the invoice case also inspects
        // Movements.
        StatusDocumentDescription = DeterminateStatus();
        // Recreated last so the tab constructors receive a Document whose properties are already
        // assigned.
        InicialiceCommonFields();
        
    }

    /// <summary>
    /// Builds a label from ModelDocument. Values 3 to 6 produce labels, while any other value or a
    /// missing DocumentData returns an empty string.
    /// </summary>
    private string DeterminateStatus()
    {
        string status = string.Empty;

        switch (Document?.DocumentData?.ModelDocument)
        {
            case 3:
                status = "Remisión ";
                // Adds "Parcialmente " only when pending units are positive and differ from the
                // movement units. With UnitsMovement 10, PendingUnits 4 gives partial, while 10 or
                // 0 does not.
                status += Document?.DocumentData?.PendingUnits > 0 &&
                          Document?.DocumentData?.UnitsMovement != Document?.DocumentData?.PendingUnits
                    ? "Parcialmente "
                    : "";
                // With Returned 0, "Surtida " is appended only when DestinationDocument is 4. With
                // Returned 1 it is "Surtida y Devuelta" or "Devuelta". Other Returned values add
                // nothing. For example, 10 units with 4 pending, Returned 0 and destination 4
                // yields "Remisión Parcialmente Surtida ".
                status += Document?.DocumentData?.Returned == 0
                    ? Document?.DocumentData?.DestinationDocument == 4
                        ? "Surtida "
                        : ""
                    : Document?.DocumentData?.Returned == 1
                        ? Document?.DocumentData?.DestinationDocument == 4
                            ? "Surtida y Devuelta"
                            : "Devuelta"
                        : "";
                break;
            case 4:
                status = "Factura ";
                // Only Returned 1 adds text: "Parcialmente Devuelta" if any movement still has
                // pending units, otherwise "Devuelta". When Movements is null the count is null,
                // null > 0 is false, and the label becomes "Devuelta".
                status += Document?.DocumentData?.Returned == 1
                    ? Document?.Movements?.Where(x => x.PendingUnits > 0)?.Count() > 0
                        ? "Parcialmente Devuelta"
                        : "Devuelta"
                    : "";
                break;
            // Both return types get a fixed label, whatever their units or return flags.
            case 5:
                status = "Devolución sobre venta";
                break;
            case 6:
                status = "Devolución sobre remisión";
                break;
        }

        return status;
    }
}
