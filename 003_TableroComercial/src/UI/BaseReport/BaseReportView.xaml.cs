using System.Windows;
using System.Windows.Controls;
using Tablero_Comercial.Domain;

namespace Tablero_Comercial.UI.BaseReport
{
    /// <summary>
    /// Interaction logic for BaseReportView.xaml
    /// </summary>
    public partial class BaseReportView : UserControl
    {
        public BaseReportView()
        {
            InitializeComponent();

            // Sin acceso a la utilidad de ventas: costo, utilidad y margen se ocultan.
            if (!RuntimeEnvironment.SalesUtilityAccess)
            {
                TBlockCost.Visibility = Visibility.Collapsed;
                TBlockUtility.Visibility = Visibility.Collapsed;
                TBlockMargen.Visibility = Visibility.Collapsed;
            }
        }
    }
}
