using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Analysis.AgentABC.HelpAgentABC
{
    /// <summary>
    /// Lógica de interacción para HelpAgentABCView.xaml: help window of the agentes ABC report, shown modal
    /// over the main window.
    /// </summary>
    public partial class HelpAgentABCView : Window
    {
        public HelpAgentABCView(Window owner)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
        }
    }
}
