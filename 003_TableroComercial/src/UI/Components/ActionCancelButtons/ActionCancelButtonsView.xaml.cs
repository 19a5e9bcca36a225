using System.Windows.Controls;

namespace Tablero_Comercial.UI.Components.ActionCancelButtons
{
    /// <summary>
    /// Lógica de interacción para ActionCancelButtonsView.xaml; its DataContext is an
    /// ActionCancelButtonsViewModel.
    /// </summary>
    public partial class ActionCancelButtonsView : UserControl
    {
        public ActionCancelButtonsView()
        {
            InitializeComponent();
        }
    }
}
