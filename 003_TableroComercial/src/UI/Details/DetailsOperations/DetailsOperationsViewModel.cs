/*
 * Backs the operations detail window. It keeps the window, the Excel permission flag, the filter
 * and whether the entity is an agent or a customer. It copies the filter's start and end dates
 * into bindable properties and builds one view model per tab, each handed this instance. It then
 * starts a background lookup that sets the label hint and fetches the entity's search record, by
 * the filter's id, from the agent or customer repository. Setters raise change notifications, so
 * bound controls refresh when that lookup finishes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Details.DetailsOperations.Tabs.TabDocuments;
using Tablero_Comercial.UI.Details.DetailsOperations.Tabs.TabProducts;

namespace Tablero_Comercial.UI.Details.DetailsOperations
{
  internal class DetailsOperationsViewModel : ViewModelBase
  {
    #region Initial

    private TabDocumentsViewModel _tabDocuments;
    private TabProductsViewModel _tabProducts;
    /// <summary>
    /// Holds the first search record returned for the filter's id. It is null when the repository
    /// returns null or an empty list.
    /// </summary>
    private Search _entityDescription;
    private string _HintName;
    private DateTime _InitialDate;
    private DateTime _FinalDate;

    public DetailsOperationsView WindowTeam { get; private set; }
    public bool Permission_Excel { get; private set; }
    public FilterReport Filter { get; private set; }
    public ByWay AboutEntity { get; private set; }

    public TabDocumentsViewModel TabDocuments
    {
      get { return _tabDocuments; }
      set
      {
        _tabDocuments = value;
        OnPropertyChanged("TabDocuments");
      }
    }

    public TabProductsViewModel TabProducts
    {
      get { return _tabProducts; }
      set
      {
        _tabProducts = value;
        OnPropertyChanged("TabProducts");
      }
    }

    public Search EntityDescription
    {
      get { return _entityDescription; }
      set
      {
        _entityDescription = value;
        OnPropertyChanged("EntityDescription");
      }
    }

    public string HintName
    {
      get { return _HintName; }
      set
      {
        // Notifies only on a real change, so assigning the same hint again does not refresh
        // bindings.
        if (_HintName != value)
        {
          _HintName = value;
          OnPropertyChanged("HintName");
        }
      }
    }

    public DateTime InitialDate
    {
      get { return _InitialDate; }
      set
      {
        if (value != _InitialDate)
        {
          _InitialDate = value;
          OnPropertyChanged("InitialDate");
        }
      }
    }

    public DateTime FinalDate
    {
      get { return _FinalDate; }
      set
      {
        if (value != _FinalDate)
        {
          _FinalDate = value;
          OnPropertyChanged("FinalDate");
        }
      }
    }

    #endregion

    /// <summary>
    /// Each view model creates its own pair of repositories, and only LoadInitialResources uses
    /// them.
    /// </summary>
    private readonly IAgentRepository agentRepository = new Data.Repositories.AgentRepository();
    private readonly ICustumerRepository customerRepository = new Data.Repositories.CustumerRepository();


    #region Constructor

    /// <summary>
    /// Builds the tabs without a parent. Filter stays null and AboutEntity keeps its default, and
    /// no lookup is started.
    /// </summary>
    public DetailsOperationsViewModel()
    {
      #region ViewModels TabControl

      TabDocuments = new TabDocumentsViewModel();
      TabProducts = new TabProductsViewModel();

      #endregion
    }

    public DetailsOperationsViewModel(DetailsOperationsView winTeam, bool permission_Excel, FilterReport filter,
      ByWay aboutEntity)
    {
      WindowTeam = winTeam;
      Permission_Excel = permission_Excel;
      Filter = filter;
      // The filter must be non-null, since its dates are read here before anything else uses it.
      InitialDate = filter.InitialDate;
      FinalDate = filter.FinalDate;
      AboutEntity = aboutEntity;


      #region ViewModels TabControl

      // Both tab view models receive this instance. The properties above are therefore assigned
      // before they are created.
      TabDocuments = new TabDocumentsViewModel(this);
      TabProducts = new TabProductsViewModel(this);

      #endregion


      #region [LOAD LISTS AND ASSOCIATE AUXILIARIES]

      // Cannot be awaited from a constructor. The constructor returns at the method's first await,
      // so HintName and EntityDescription arrive after the window has its DataContext.
      LoadInitialResources();

      #endregion
    }

    #endregion

    #region [ASYNCHRONOUS LOADING RESOURCES]

    /// <summary>
    /// Runs the lookup on a thread-pool task and picks the repository from AboutEntity. Any value
    /// other than Agent or Customer matches no case and leaves both properties unchanged. The
    /// null-conditional call turns a null result into a null EntityDescription. FirstOrDefault does
    /// the same for an empty list.
    /// </summary>
    private async void LoadInitialResources()
    {
      await Task.Run(async () =>
      {
        switch (this.AboutEntity) 
        {
          case ByWay.Agent:

            HintName = "Agente";
            EntityDescription = (await agentRepository.GetAgentSearchById(Filter.IdAgentCustumer))?.FirstOrDefault();
            break;

          case ByWay.Customer:

            HintName = "Razón Social";
            EntityDescription = (await customerRepository.GetCustomerSearchById(Filter.IdAgentCustumer))?.FirstOrDefault();
            break;
        }
      });
    }

    #endregion
  }
}
