using System.Windows.Controls;

namespace Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel
{
    /// <summary>
    /// Lógica de interacción para ProgressBarWithDescriptionLabelView.xaml; its DataContext is a
    /// ProgressBarWithDescriptionLabelViewModel.
    /// </summary>
    public partial class ProgressBarWithDescriptionLabelView : UserControl
    {
        public ProgressBarWithDescriptionLabelView()
        {
            InitializeComponent();
        }
    }
}
