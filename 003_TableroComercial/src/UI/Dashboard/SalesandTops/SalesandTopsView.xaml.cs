using MaterialDesignThemes.Wpf;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Tablero_Comercial.UI.Dashboard.SalesandTops
{
    /// <summary>
    /// Interaction logic for SalesandTopsView.xaml
    /// </summary>
    public partial class SalesandTopsView : UserControl
    {
        public SalesandTopsView()
        {
            InitializeComponent();
        }
    }

    internal class ItemComboEnum
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public Enum EnumItem { get; set; }

    }
}
