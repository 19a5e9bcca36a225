/*
 * Shows the orientation choice dialog under the given owner; its view model writes the chosen
 * orientation into OrientationResponse and sets a true dialog result on accept.
 */
using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Enums;


namespace Tablero_Comercial.UI.Dialogs.SelectOrientation
{
    /// <summary>
    /// Lógica de interacción para SelectOrientationView.xaml
    /// </summary>
    public partial class SelectOrientationView : Window
    {
        internal Orientation OrientationResponse { get; set; }

        public SelectOrientationView(Window owner)
        {
            this.TryToAssignOwner(owner);
            DataContext = new SelectOrientationViewModel();
            InitializeComponent();
        }
    }
}
