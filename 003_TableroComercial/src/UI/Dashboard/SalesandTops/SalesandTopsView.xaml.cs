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

        /// <summary>
        /// Runs the command that the changed combo box carries in its Tag, with the combo box as
        /// the parameter, when the view model allows it.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox && comboBox.Tag is System.Windows.Input.ICommand command && command.CanExecute(comboBox))
                command.Execute(comboBox);
        }
    }

    internal class ItemComboEnum
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public Enum EnumItem { get; set; }

    }
}
