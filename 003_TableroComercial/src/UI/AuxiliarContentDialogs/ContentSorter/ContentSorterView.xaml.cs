/*
 * Code-behind for a view with six lists, list1 to list6, that forwards mouse gestures on list
 * items to the view model's move-right and move-left commands. Each handler reads the clicked
 * item's Tag to choose which of the six lists to pass as the command parameter.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter
{
    /// <summary>
    /// Lógica de interacción para ContentSorterView.xaml
    /// </summary>
    public partial class ContentSorterView : UserControl
    {
        public ContentSorterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps the sender's Tag, "1" to "6", to list1 to list6. Any other Tag leaves listView
        /// null, and null is still offered to CanExecute. A non-ListViewItem sender makes item
        /// null, so reading item.Tag throws.
        /// </summary>
        void ToRightAuxCommand(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            ListView listView = null;
            switch (item.Tag as string)
            {
                case "1":
                    listView = list1;
                    break;
                case "2":
                    listView = list2;
                    break;
                case "3":
                    listView = list3;
                    break;
                case "4":
                    listView = list4;
                    break;
                case "5":
                    listView = list5;
                    break;
                case "6":
                    listView = list6;
                    break;
                default:
                    break;
            }
            // Runs only when the DataContext is a ContentSorterViewModel, its ToRightCommand is
            // set, and that command accepts the chosen list.
            if (DataContext is ContentSorterViewModel vm && vm.ToRightCommand != null && vm.ToRightCommand.CanExecute(listView))
            {
                vm.ToRightCommand.Execute(listView);
            }
        }

        /// <summary>
        /// Mirrors ToRightAuxCommand, using the same Tag mapping but calling ToLeftCommand instead.
        /// </summary>
        void ToLeftAuxCommand(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            ListView listView = null;
            switch (item.Tag as string)
            {
                case "1":
                    listView = list1;
                    break;
                case "2":
                    listView = list2;
                    break;
                case "3":
                    listView = list3;
                    break;
                case "4":
                    listView = list4;
                    break;
                case "5":
                    listView = list5;
                    break;
                case "6":
                    listView = list6;
                    break;
                default:
                    break;
            }
            if (DataContext is ContentSorterViewModel vm && vm.ToLeftCommand != null && vm.ToLeftCommand.CanExecute(listView))
            {
                vm.ToLeftCommand.Execute(listView);
            }
        }
    }
}
