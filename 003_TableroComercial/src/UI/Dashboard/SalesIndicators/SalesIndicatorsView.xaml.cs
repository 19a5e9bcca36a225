/*
 * Keeps the sales cards laid out and lets the view model veto presentation changes. The
 * constructor gives the view model created in XAML a reference to the view. When a card's wrap
 * panel changes size, the card title's minimum width is set again; a vetoed combo box selection is
 * put back; and the profit card's visibility sets the width of its grid column.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Tablero_Comercial.UI.Dashboard.SalesIndicators
{
    /// <summary>
    /// Lógica de interacción para SalesIndicatorsView.xaml
    /// </summary>
    public partial class SalesIndicatorsView : UserControl
    {
        /// <summary>
        /// Set while the code restores a vetoed selection, so the SelectionChanged event that the
        /// restore raises is skipped once.
        /// </summary>
        private bool inductedChange;

        public SalesIndicatorsView()
        {
            // Creates the view model declared in XAML as the DataContext, which is still null
            // before this call.
            this.InitializeComponent();
            if (this.DataContext!=null)
            {
                var model = this.DataContext as SalesIndicatorsViewModel;

                if (model!=null)
                {
                    model.SalesIndicatorsView = this;
                }
            }

        }

        private void WrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any exception, such as one from a panel with fewer than two children, is ignored.
            try
            {
                if (sender != null)
                {
                    var ween = sender as WrapPanel;

                    if (ween != null)
                    {
                        // Height of the tallest child; its desired size already includes its
                        // vertical margins. A panel taller than that, say 80 against 40, has
                        // wrapped its children onto two rows, so the first child is made as wide
                        // as the second.
                        var margin = ween.Children.Cast<FrameworkElement>().Max(child => child.DesiredSize.Height);

                        if (margin < ween.ActualHeight)
                        {
                            ((FrameworkElement)ween.Children[0]).MinWidth = ((FrameworkElement)ween.Children[1]).ActualWidth;
                        }
                        else
                        {
                            ((FrameworkElement)ween.Children[0]).MinWidth = 50;
                        }

                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void Presentation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (this.inductedChange)
            {
                this.inductedChange = false;
                e.Handled = true;
                return;
            }
            if (this.DataContext != null)
            {
                var model = this.DataContext as SalesIndicatorsViewModel;

                if (model != null)
                {
                    // Putting the removed item back raises this event again, and the flag then
                    // swallows that second event.
                    if (!model.GetCanChange())
                    {
                        e.Handled = true;
                        this.inductedChange = true;
                        if (e.RemovedItems.Count > 0)
                        {
                            ((ComboBox)sender).SelectedItem = e.RemovedItems[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A presentation change that Presentation_SelectionChanged did not veto bubbles up to the
        /// panel of the three presentation combo boxes and recalculates the charts with it.
        /// </summary>
        private void PresentationPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is SalesIndicatorsViewModel model && model.SelectChangedCommand.CanExecute(null))
            {
                model.SelectChangedCommand.Execute(null);
            }
        }

        private void CardUtility_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (e.Property.Name.Equals("Visibility"))
            {
                if (sender is MaterialDesignThemes.Wpf.Card item)
                {
                    // Column 3 holds the profit card. When the card is visible, the column takes
                    // an equal star share; when it is hidden, Auto with MinWidth 0 lets the column
                    // shrink to nothing.
                    if (item.Visibility == Visibility.Visible)
                    {
                        this.GridCards.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                    }
                    else
                    {
                        this.GridCards.ColumnDefinitions[3].Width = GridLength.Auto;
                        this.GridCards.ColumnDefinitions[3].MinWidth = 0;
                    }
                }
            }
            e.Handled = true;
        }
    }
}
