using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Analysis.CustomerABC.HelpCustomerABC
{
    /// <summary>
    /// Lógica de interacción para HelpCustomerABCView.xaml: help window of the clientes ABC report, shown modal
    /// over the main window.
    /// </summary>
    public partial class HelpCustomerABCView : Window
    {
        public HelpCustomerABCView(Window owner)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
        }
    }
}
