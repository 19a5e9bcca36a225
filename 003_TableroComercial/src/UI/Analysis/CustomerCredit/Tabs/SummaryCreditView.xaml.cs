/*
 * Code-behind for the credit summary view, holding two handlers wired in its markup. Each label
 * TextBlock sits in a one-row, two-column Grid whose row is 30 high, and its SizeChanged handler
 * switches it between wrapping and single-line ellipsis so it fits that row. The gauge handler
 * runs each time its bound score is pushed and forces fresh layout passes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Tablero_Comercial.UI.Analysis.CustomerCredit.Tabs {
    /// <summary>
    /// Lógica de interacción para SummaryView.xaml
    /// </summary>
    public partial class SummaryView : UserControl {
        public SummaryView() {
            InitializeComponent();
        }

        /// <summary>
        /// Expects the sender to be a TextBlock whose parent Grid has at least two columns and one
        /// row. Each switch can change the size and raise SizeChanged again. The Tag marker lets an
        /// ellipsis label retry wrapping only on every other qualifying event, so a label that
        /// overflows again is not flipped on every pass.
        /// </summary>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e) {
            var tb = sender as TextBlock;
            var parent = tb.Parent as Grid;
            var tbSize = tb.DesiredSize;
            var renderSize = tb.RenderSize;
            var columnsWidth = parent.ColumnDefinitions[1].ActualWidth;
            var rowHeight = parent.RowDefinitions[0].ActualHeight;

            if (tb.TextWrapping == TextWrapping.Wrap && renderSize.Height > rowHeight) {
                tb.TextWrapping = TextWrapping.NoWrap;
                tb.TextTrimming = TextTrimming.CharacterEllipsis;

            } else {
                if (tb.TextTrimming == TextTrimming.CharacterEllipsis && tbSize.Height < rowHeight) {
                    if (tb?.Tag?.Equals("VerificarPosibilidadDeAplicarWrap") ?? false) {
                        tb.Tag = "";
                    } else {
                        tb.Tag = "VerificarPosibilidadDeAplicarWrap";
                        tb.TextWrapping = TextWrapping.Wrap;
                        tb.TextTrimming = TextTrimming.None;
                    }

                } else if (tb.TextWrapping != TextWrapping.Wrap && tb.TextTrimming != TextTrimming.CharacterEllipsis) {
                    tb.TextWrapping = TextWrapping.Wrap;
                    tb.TextTrimming = TextTrimming.None;
                }
            }
        }

        private void Gauge_TargetUpdated(object sender, DataTransferEventArgs e) {
            var gauge = (LiveCharts.Wpf.Gauge)sender;
            gauge.BeginInit();

            gauge.InvalidateMeasure();
            gauge.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            gauge.InvalidateArrange();
            // Both passes arrange in the gauge's current layout slot, keeping its size and position.
            gauge.Arrange(LayoutInformation.GetLayoutSlot(gauge));

            gauge.UpdateLayout();

            gauge.InvalidateMeasure();
            gauge.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            gauge.InvalidateArrange();
            gauge.Arrange(LayoutInformation.GetLayoutSlot(gauge));

            gauge.UpdateLayout();

            gauge.EndInit();
        }
    }
}
