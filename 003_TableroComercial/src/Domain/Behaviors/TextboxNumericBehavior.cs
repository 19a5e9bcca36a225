using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tablero_Comercial.Domain.Behaviors
{
    /// <summary>
    /// Attached properties that limit a TextBox to digits, and to a single '.', when AllowDecimal
    /// is set.
    /// </summary>
    public static class TextBoxNumericBehavior
    {
        public static readonly DependencyProperty IsNumericProperty =
            DependencyProperty.RegisterAttached("IsNumeric", typeof(bool), typeof(TextBoxNumericBehavior),
                new PropertyMetadata(false, OnIsNumericChanged));

        public static readonly DependencyProperty AllowDecimalProperty =
            DependencyProperty.RegisterAttached("AllowDecimal", typeof(bool), typeof(TextBoxNumericBehavior),
                new PropertyMetadata(false));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.RegisterAttached("MinValue", typeof(double?), typeof(TextBoxNumericBehavior),
                new PropertyMetadata(null));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.RegisterAttached("MaxValue", typeof(double?), typeof(TextBoxNumericBehavior),
                new PropertyMetadata(null));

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

        private static void OnIsNumericChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                // Handlers are hooked up only on a change to true and taken off on a change to
                // false, so toggling the property does not pile up duplicate subscriptions.
                if ((bool)e.NewValue)
                {
                    textBox.PreviewTextInput += TextBox_PreviewTextInput;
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
                // Checks only the characters being typed against whether the text already holds a
                // '.'; the caret position and any selected text are not taken into account.
                e.Handled = !IsTextNumeric(e.Text, allowDecimal, textBox.Text);
            }
        }

        private static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                bool allowDecimal = GetAllowDecimal(textBox);
                // A paste with no text format is always refused.
                if (e.DataObject.GetDataPresent(DataFormats.Text))
                {
                    var text = e.DataObject.GetData(DataFormats.Text) as string;
                    if (!IsTextNumeric(text, allowDecimal, textBox.Text))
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
            // If the text already holds a '.', any further '.' is rejected, even one that would
            // replace the selected one.
            bool hasDecimal = existingText.Contains(".");
            foreach (char c in text)
            {
                // char.IsDigit also accepts non-ASCII Unicode digits, which double.TryParse may
                // later fail to read.
                if (!char.IsDigit(c))
                {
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

        private static void ValidateMinMax(TextBox textBox)
        {
            // Parsing uses the current culture, while input only allows '.', so in a culture that
            // uses a comma for decimals "2.5" may parse wrongly or not at all.
            if (double.TryParse(textBox.Text, out double value))
            {
                double? min = GetMinValue(textBox);
                double? max = GetMaxValue(textBox);

                // The minimum is checked first, so a value below min gets min even when max is set
                // as well.
                if (min.HasValue && value < min.Value)
                {
                    textBox.Text = min.Value.ToString();
                }
                else if (max.HasValue && value > max.Value)
                {
                    // With CorrectionValueToMin, a value over max is reset to min, and min has to
                    // be set or min.Value throws.
                    if (GetCorrectionValueToMin(textBox))
                    {
                        textBox.Text = min.Value.ToString();
                    }
                    else
                    {
                        textBox.Text = max.Value.ToString();
                    }
                }
            }
            else
            {
                // Empty or unparsable text goes to min when one is set; otherwise it stays as it
                // is.
                if (GetMinValue(textBox).HasValue)
                {
                    textBox.Text = GetMinValue(textBox).Value.ToString();
                }
            }
        }
    }
}
