using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Details.DetailsOperations
{
  /// <summary>
  /// Lógica de interacción para DetailsOperationsView.xaml
  /// </summary>
  public partial class DetailsOperationsView
  {
    #region Constructor

    /// <summary>
    /// Holds no logic. DataContext is assigned by whoever opens the window.
    /// </summary>
    public DetailsOperationsView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Operations of the agent or customer whose id the filter carries in IdAgentCustumer; the
    /// view model loads both tabs for the filter dates.
    /// </summary>
    internal DetailsOperationsView(Window owner, bool Permission_Excel, FilterReport Filter, ByWay Dock) : this()
    {
      this.TryToAssignOwner(owner);
      DataContext = new DetailsOperationsViewModel(this, Permission_Excel, Filter, Dock);
    }

    #endregion
  }
}
