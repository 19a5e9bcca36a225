/*
 * Code-behind for the collection indicator cards, where each card is a WrapPanel holding a caption
 * and a value panel; all cards share one resize handler that changes the caption's minimum width.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Dashboard.CollectionIndicators
{
    /// <summary>
    /// UserControl que presenta la Interfaz Grafica de Usuario de los Cuadros 
    /// de Indicadores de Cobranza
    /// </summary>
    public partial class CollectionIndicatorsView : UserControl
    {
        #region Constructor
        public CollectionIndicatorsView()
        {
            InitializeComponent();
        }

        #endregion

        #region Funciones

        private void WrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Errors are ignored and leave MinWidth unchanged: Max throwing on a panel with no
            // children, or indexing a panel with one child.
            try
            {
                if (sender != null)
                {
                    WrapPanel wrapPanel = sender as WrapPanel;
                    if (wrapPanel != null)
                    {
                        // The panel is taken as wrapped onto two rows when it is taller than its
                        // tallest child's desired size, which already includes its margins.
                        double maxHeight = wrapPanel.Children.Cast<FrameworkElement>().Max(child =>
                        child.DesiredSize.Height);

                        // When wrapped, the caption is made as wide as the value panel, so a
                        // 120-wide value panel gives a MinWidth of 120; on one row it goes back to
                        // 50.
                        if (maxHeight < wrapPanel.ActualHeight)
                            ((FrameworkElement)wrapPanel.Children[0]).MinWidth = ((FrameworkElement)wrapPanel.Children[1]).ActualWidth;
                        else
                            ((FrameworkElement)wrapPanel.Children[0]).MinWidth = 50;
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
