using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Help
{
    /// <summary>
    /// Lógica de interacción para HelpView.xaml
    /// </summary>
    public partial class HelpView : Window
    {
        public HelpView(Window pOwner)
        {
            this.TryToAssignOwner(pOwner);
            InitializeComponent();
        }

    }
}
