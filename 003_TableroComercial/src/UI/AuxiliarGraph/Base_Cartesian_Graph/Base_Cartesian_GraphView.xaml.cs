/*
 * Code-behind for a user control whose visuals and bindings are declared in XAML. It imports
 * LiveCharts types, but its constructor only loads that markup.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows;

namespace Tablero_Comercial.UI.AuxiliarGraph.Base_Cartesian_Graph
{
    /// <summary>
    /// Interaction logic for Base_Cartesian_GraphView.xaml
    /// </summary>
    public partial class Base_Cartesian_GraphView : UserControl
    {
        public Base_Cartesian_GraphView()
        {
            InitializeComponent();
        }
    }
}
