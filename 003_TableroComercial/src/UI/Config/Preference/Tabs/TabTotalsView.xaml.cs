/*
 * Code-behind for the totals preference tab; it only builds the XAML-defined component.
 */
#region NAMESPACES
using System.Windows.Controls;
#endregion

namespace Tablero_Comercial.UI.Config.Preference.Tabs
{
    /// <summary>
    /// Interaction logic for TabTotalsView.xaml
    /// </summary>
    public partial class TabTotalsView : UserControl
    {
        public TabTotalsView()
        {
            InitializeComponent();
        }
    }
}
