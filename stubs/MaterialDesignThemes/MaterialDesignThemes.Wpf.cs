// Stand-in for MaterialDesignThemes.Wpf (Material Design in XAML Toolkit, a WPF UI toolkit):
// only what Tablero Comercial uses, its XAML namespace, the Card control and the PackIconKind values, plain.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>A card: a content control (no Material styling here).</summary>
    public class Card : ContentControl
    {
    }

    /// <summary>The icon kinds the program sets on its view-models.</summary>
    public enum PackIconKind
    {
        EyeOff,
        EyeOffOutline,
        EyeOpen,
        EyeOutline
    }
}
