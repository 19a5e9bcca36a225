/*
 * Code-behind for a window whose content is declared in XAML; the constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using Tablero_Comercial.Core;
using Tablero_Comercial.UI.AuxiliarGraph.Base_Cartesian_Graph;

namespace Tablero_Comercial.UI.AuxiliarGraph.WindowGraph
{
    /// <summary>
    /// Lógica de interacción para WindowGraphView.xaml
    /// </summary>
    public partial class WindowGraphView : Window
    {
        public WindowGraphView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Modal chart window of a profit report: the graph view model is the content's data
        /// context and keeps this window as its team window.
        /// </summary>
        internal WindowGraphView(Window owner, Base_Cartesian_GraphViewModel graph) : this()
        {
            this.TryToAssignOwner(owner);
            graph.WinTeam = this;
            DataContext = graph;
        }
    }
}
