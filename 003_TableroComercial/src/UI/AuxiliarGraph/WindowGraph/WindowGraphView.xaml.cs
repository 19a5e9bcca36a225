/*
 * Code-behind for a window whose content is declared in XAML; the constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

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
    }
}
