/*
 * Lets XAML restrict a TextBox to numeric input through attached properties. Setting IsNumeric to
 * true hooks typing, pasting and focus loss on that TextBox, and setting it back to false unhooks
 * the same handlers; on any other element it does nothing. IsTextNumeric filters typed and pasted
 * text. When focus leaves, ValidateMinMax parses the text and replaces it with a bound if it falls
 * outside MinValue or MaxValue. AllowDecimal, MinValue, MaxValue and CorrectionValueToMin are read
 * each time an event fires, so they can be set in any order and changed later.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tablero_Comercial.Domain.Behaviors
{
    public static class TextBoxNumericBehavior
    {
        /// <summary>
        /// Only this property has a change callback; the other four have no effect unless IsNumeric
        /// is true on the same TextBox.
        /// </summary>
        public static readonly DependencyProperty IsNumericProperty =
            DependencyProperty.RegisterAttached("IsNumeric", typeof(bool), typeof(TextBoxNumericBehavior),
                new PropertyMetadata(false, OnIsNumericChanged));

        public static readonly DependencyProperty AllowDecimalProperty =
            DependencyProperty.RegisterAttached("AllowDecimal", typeof(bool), typeof(TextBoxNumericBehavior),
                new PropertyMetadata(false));

        /// <summary>
        /// A null MinValue or MaxValue leaves that side unbounded.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.RegisterAttached("MinValue", typeof(double?), typeof(TextBoxNumericBehavior),
                new PropertyMetadata(null));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.RegisterAttached("MaxValue", typeof(double?), typeof(TextBoxNumericBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// Consulted only when a parsed value is above MaxValue.
        /// </summary>
        public static readonly DependencyProperty CorrectionValueToMinProperty =
            DependencyProperty.RegisterAttached("CorrectionValueToMin", typeof(bool), typeof(TextBoxNumericBehavior),
                new PropertyMetadata(false));

        public static bool GetIsNumeric(DependencyObject obj) => (bool)obj.GetValue(IsNumericProperty);
        public static void SetIsNumeric(DependencyObject obj, bool value) => obj.SetValue(IsNumericProperty, value);

        public static bool GetAllowDecimal(DependencyObject obj) => (bool)obj.GetValue(AllowDecimalProperty);
        public static void SetAllowDecimal(DependencyObject obj, bool value) => obj.SetValue(AllowDecimalProperty, value);

        public static bool GetCorrectionValueToMin(DependencyObject obj) => (bool)obj.GetValue(CorrectionValueToMinProperty);
        public static void SetCorrectionValueToMin(DependencyObject obj, bool value) => obj.SetValue(CorrectionValueToMinProperty, value);

        public static double? GetMinValue(DependencyObject obj) => (double?)obj.GetValue(MinValueProperty);
        public static void SetMinValue(DependencyObject obj, double? value) => obj.SetValue(MinValueProperty, value);

        public static double? GetMaxValue(DependencyObject obj) => (double?)obj.GetValue(MaxValueProperty);
        public static void SetMaxValue(DependencyObject obj, double? value) => obj.SetValue(MaxValueProperty, value);

        /// <summary>
        /// The callback runs when the value changes, so the handlers are added on each switch to
        /// true and removed on the switch to false.
        /// </summary>
        private static void OnIsNumericChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                if ((bool)e.NewValue)
                {
                    textBox.PreviewTextInput += TextBox_PreviewTextInput;
                    // Pasting does not raise PreviewTextInput, so it needs its own check through
                    // the pasting handler.
                    DataObject.AddPastingHandler(textBox, OnPaste);
                    textBox.LostFocus += TextBox_LostFocus;
                }
                else
                {
                    textBox.PreviewTextInput -= TextBox_PreviewTextInput;
                    DataObject.RemovePastingHandler(textBox, OnPaste);
                    textBox.LostFocus -= TextBox_LostFocus;
                }
            }
        }

        private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                bool allowDecimal = GetAllowDecimal(textBox);
                // Checks only the characters being typed against whether the text outside the
                // selection already holds a '.'; the caret position is not taken into account.
                e.Handled = !IsTextNumeric(e.Text, allowDecimal, textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength));
            }
        }

        /// <summary>
        /// A paste without text data is cancelled outright. A text paste runs the same check as
        /// typing, with the selected part of the existing text treated as replaced.
        /// </summary>
        private static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                bool allowDecimal = GetAllowDecimal(textBox);
                if (e.DataObject.GetDataPresent(DataFormats.Text))
                {
                    var text = e.DataObject.GetData(DataFormats.Text) as string;
                    if (!IsTextNumeric(text, allowDecimal, textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)))
                    {
                        e.CancelCommand();
                    }
                }
                else
                {
                    e.CancelCommand();
                }
            }
        }

        private static void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                ValidateMinMax(textBox);
            }
        }

        private static bool IsTextNumeric(string text, bool allowDecimal, string existingText)
        {
            // If the existing text (outside the selection) already holds a '.', any further '.'
            // is rejected.
            bool hasDecimal = existingText.Contains(".");
            // Empty text passes, since the loop never runs. No sign character is accepted, so a
            // '-' is rejected and negative numbers cannot be typed or pasted.
            foreach (char c in text)
            {
                // Only the ASCII digits '0' to '9' are accepted, so double.TryParse can read them.
                if (c < '0' || c > '9')
                {
                    // Example with AllowDecimal true and existing text '12': typing '.' passes.
                    // With existing text '1.2', a second '.' is rejected, and a paste of '3.4.5'
                    // fails at its second '.'.
                    if (allowDecimal && c == '.' && !hasDecimal)
                    {
                        hasDecimal = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs only on focus loss, so the box can hold an out-of-range value while it is being
        /// edited. Example with MinValue 1 and MaxValue 100: '0.5' becomes '1', and '250' becomes
        /// '100', or '1' when CorrectionValueToMin is true; '50' stays as it is.
        /// </summary>
        private static void ValidateMinMax(TextBox textBox)
        {
            // Parsing uses the invariant culture, matching input that only allows '.' for decimals.
            if (double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                double? min = GetMinValue(textBox);
                double? max = GetMaxValue(textBox);

                if (min.HasValue && value < min.Value)
                {
                    textBox.Text = min.Value.ToString(CultureInfo.InvariantCulture);
                }
                else if (max.HasValue && value > max.Value)
                {
                    // With CorrectionValueToMin, a value over max is reset to min, or to max when
                    // min is not set.
                    if (GetCorrectionValueToMin(textBox))
                    {
                        textBox.Text = (min ?? max.Value).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        textBox.Text = max.Value.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
            else
            {
                // Text that does not parse, such as an empty box, is replaced by MinValue when one
                // is set, and is left unchanged otherwise.
                if (GetMinValue(textBox).HasValue)
                {
                    textBox.Text = GetMinValue(textBox).Value.ToString(CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
