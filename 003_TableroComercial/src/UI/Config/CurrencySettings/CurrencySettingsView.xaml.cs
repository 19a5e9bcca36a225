/*
 * Calls TryToAssignOwner with the given window and sets a new CurrencySettingsViewModel as
 * DataContext before InitializeComponent, so bindings have their source when the XAML loads.
 */
using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Config.CurrencySettings
{
    public partial class CurrencySettingsView : Window
    {
        public CurrencySettingsView(Window pOwner)
        {
            this.TryToAssignOwner(pOwner);
            this.DataContext = new CurrencySettingsViewModel();
            InitializeComponent();
        }
    }
}
