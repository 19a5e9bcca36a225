/*
 * Company picker dialog: tries to attach the caller as owner and sets a new CompanyViewModel as
 * DataContext before InitializeComponent, so the list binds when the XAML loads.
 */
using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Company
{
    /// <summary>
    /// Lógica de interacción para CompanyView.xaml
    /// </summary>
    public partial class CompanyView : Window
    {
        public CompanyView(Window pOwner)
        {
            this.TryToAssignOwner(pOwner);
            DataContext = new CompanyViewModel();
            InitializeComponent();
        }
    }
}
