/*
 * Limits a DatePicker's text box to typed day/month/year digits. After load it blocks cut, copy,
 * paste and drag-drop, and Backspace and Delete only move a one-character selection. Once ten
 * characters are present, typed characters overwrite text instead of inserting. Input is kept only
 * while the text can still grow into a d/m/yyyy-style date.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Tablero_Comercial.Core.CustomControls
{
    class DatePickerCustom : DatePicker
    {
        public DatePickerCustom()
        {
            Loaded += new RoutedEventHandler(DatePicker_Loaded);
        }

        void DatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The template part is looked up only after Loaded, when the template has been
                // applied; any failure here is swallowed and the default behaviour stays.
                DatePickerTextBox tb = Template.FindName("PART_TextBox", this) as DatePickerTextBox;
                tb.AllowDrop = false;
                tb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, CommandBinding_ExecutedCut, CommandBinding_PreviewExecutedCut));
                tb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CommandBinding_ExecutedCopy, CommandBinding_PreviewExecutedCopy));
                tb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, CommandBinding_ExecutedPaste, CommandBinding_PreviewExecutedPaste));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marking the CanExecute query handled, with CanExecute left false, disables the command,
        /// so the empty Executed handlers are never reached.
        /// </summary>
        void CommandBinding_PreviewExecutedPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        void CommandBinding_ExecutedPaste(object sender, ExecutedRoutedEventArgs e)
        {

        }

        void CommandBinding_PreviewExecutedCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        void CommandBinding_ExecutedCopy(object sender, ExecutedRoutedEventArgs e)
        {

        }

        void CommandBinding_PreviewExecutedCut(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        void CommandBinding_ExecutedCut(object sender, ExecutedRoutedEventArgs e)
        {

        }
        
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            var tb = Template.FindName("PART_TextBox", this) as DatePickerTextBox;
            // Backspace deletes nothing: it moves the caret one place left, stopping at zero, and
            // selects one character; with the caret at 3, index 2 becomes selected.
            if (e.Key == Key.Back)
            {
                tb.SelectionLength = 0;
                if (tb.SelectionStart > 0)
                    tb.SelectionStart--;
                tb.SelectionLength = 1;
                e.Handled = true;
                return;
            }
            // Delete likewise moves one place right, no further than the text's end, and selects
            // one character; Return is swallowed by skipping the base handler.
            if (e.Key == Key.Delete)
            {
                tb.SelectionLength = 0;
                if (tb.SelectionStart < Text.Length)
                    tb.SelectionStart++;
                tb.SelectionLength = 1;
                e.Handled = true;
                return;
            }
            else if (e.Key != Key.Return)
                base.OnPreviewKeyDown(e);
        }
        
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            string text;
            var tb = Template.FindName("PART_TextBox", this) as DatePickerTextBox;

            if (Text.Length == 0 && SelectedDate != null)
                _ = SelectedDate.Value.ToShortDateString();

            text = Text;

            // At ten or more characters typing overwrites: with the caret at 3 in 12/05/2024 the 0
            // at index 3 is replaced. A caret on a slash at 2 or 5 first moves past it, and a
            // caret at the end rejects the input.
            if (Text.Length >= 10)
            {
                if (tb.SelectionStart == Text.Length)
                {
                    e.Handled = true;
                    return;
                }

                if (tb.SelectionStart == 2 || tb.SelectionStart == 5)
                    tb.SelectionStart++;

                text = text.Remove(tb.SelectionStart, 1);
                text = text.Insert(tb.SelectionStart, e.Text);

                e.Handled = true;
            }
            else
                text = Text + e.Text;

            // Only text that still forms d/m/yyyy through dd/mm/yyyy gets written back; a shorter
            // text that is still the start of such a date is left to the text box, and any other
            // input is dropped.
            if (Regex.IsMatch(text, @"^(\d{1,2})\/(\d{1,2})\/(\d{4})$"))
            {
                e.Handled = true;
                // The caret position is saved before Text is replaced and then set one past where
                // the edit began.
                int start = tb.SelectionStart;
                tb.Text = text;
                tb.CaretIndex = start + 1;
            }
            else if (Text.Length >= 10 || !Regex.IsMatch(text, @"^\d{1,2}(\/(\d{1,2}(\/\d{0,4})?)?)?$"))
                e.Handled = true;

            // The base handler still runs even when the input was marked handled above.
            base.OnPreviewTextInput(e);
        }
    }
}
