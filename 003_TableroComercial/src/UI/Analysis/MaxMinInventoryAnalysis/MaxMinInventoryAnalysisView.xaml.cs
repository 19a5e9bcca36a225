using System.Windows.Controls;

namespace Tablero_Comercial.UI.Analysis.MaxMinInventoryAnalysis
{
    /// <summary>
    /// Lógica de interacción para MaxMinInventoryAnalysisView.xaml; its DataContext is a
    /// MaxMinInventoryAnalysisViewModel shown in the main panel.
    /// </summary>
    public partial class MaxMinInventoryAnalysisView : UserControl
    {
        public MaxMinInventoryAnalysisView()
        {
            InitializeComponent();
        }
    }
}
