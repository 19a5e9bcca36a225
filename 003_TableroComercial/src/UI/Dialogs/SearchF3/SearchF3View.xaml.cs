/*
 * Hosts the search dialog: the internal constructor creates the view model, which starts a lookup
 * for the incoming key at once, then fills and focuses the search box. Accepting a row stores it
 * in Item and closes the dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Components.SearchAproximation;


namespace Tablero_Comercial.UI.Dialogs.SearchF3
{
    /// <summary>
    /// Interaction logic for SearchF3View.xaml
    /// </summary>
    public partial class SearchF3View : Window
    {
        public Search Item { get; set; }

        public SearchF3View()
        {
            InitializeComponent();
        }

        internal SearchF3View(ISearchRepository searchRepository, Func<Search, bool> AnyConditionToApplicate = null, string searchKeyOrigin = "", params object[] parametersData)
        {
            Item = new Search();
            DataContext = new SearchF3ViewModel(this, searchRepository, AnyConditionToApplicate, searchKeyOrigin, parametersData);
            InitializeComponent();
            // Set after InitializeComponent, since TbSearch exists only once the XAML is loaded.
            TbSearch.Text = searchKeyOrigin;
            TbSearch.Focus();
        }

        #region Methods

        public void CloseCommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TbSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // The caret goes after the text with nothing selected, so typing on focus extends the
            // key instead of replacing it.
            textBox.SelectionLength = 0;
            textBox.SelectionStart = textBox.Text.Length;
        }

        #endregion

    }
}
