using System.Windows;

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

    #endregion
  }
}
