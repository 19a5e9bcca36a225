using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Analysis.ProductABC.HelpProductABC
{
    /// <summary>
    /// Lógica de interacción para HelpProductABCView.xaml: help window of the productos ABC report, shown modal
    /// over the main window.
    /// </summary>
    public partial class HelpProductABCView : Window
    {
        public HelpProductABCView(Window owner)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
        }
    }
}
