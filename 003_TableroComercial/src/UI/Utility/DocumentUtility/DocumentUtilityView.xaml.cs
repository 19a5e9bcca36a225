/*
 * Code-behind for the document utility view. Pressing Return moves focus from the initial date
 * picker to the final date picker and then to the model document combo box. The approximate-search
 * text box selects its whole text when it gains focus.
 */
#region

using Tablero_Comercial.Domain.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using Tablero_Comercial.Data.Repositories;
using static Tablero_Comercial.Domain.Authorization;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Utility.DocumentUtility.Dgv;

#endregion

namespace Tablero_Comercial.UI.Utility.DocumentUtility;

/// <summary>
///     Interaction logic for DocumentUtilityView.xaml
/// </summary>
public partial class DocumentUtilityView : UserControl
{
    public DocumentUtilityView()
    {
        InitializeComponent();
    }

    private void InitialDatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return) return;
        FinalDatePicker.Focus();
        // Marking the key handled ends routing of this Return press, so the date picker's own key
        // handling does not also act on it.
        e.Handled = true;
    }

    private void FinalDatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return) return;
        ModelDocumentComboBox.Focus();
        e.Handled = true;
    }

    private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
    {
        // Selects the text box's existing content without moving focus again, so typing replaces
        // it.
        new UtilitiesActionsForEvents().SelectAllWithoutAddFocus((TextBox)sender);
    }

    /// <summary>
    /// Hands the customer search only the changes the user types (the box has keyboard focus), not
    /// the one raised when the binding writes the code.
    /// </summary>
    private void TxtBoxAprox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!((TextBox)sender).IsKeyboardFocused) return;
        ICommand command = (DataContext as DocumentUtilityViewModel)?.SearchAproxContext.TextChangedCommand;
        if (command?.CanExecute(sender) == true) command.Execute(sender);
    }

    /// <summary>
    /// A new document model reloads its concepts through SelectChangedCommand.
    /// </summary>
    private void ModelDocumentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ICommand command = (DataContext as DocumentUtilityViewModel)?.SelectChangedCommand;
        if (command?.CanExecute(null) == true) command.Execute(null);
    }
}
