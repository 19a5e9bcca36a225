/*
 * Code-behind for a user control whose two mouse-button handlers forward to commands on its data
 * context. Each handler passes the control's list1, whichever element raised the event.
 */
namespace Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ContentConceptView.xaml
    /// </summary>
    public partial class ContentConceptView : UserControl
    {
        #region Constructor

        public ContentConceptView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void ToRightAuxCommand(object sender, MouseButtonEventArgs e)
        {
            ListView obj;
            obj = this.list1;

            ContentConceptViewModel vm = this.DataContext as ContentConceptViewModel;

            // The null-conditional check skips a data context that is not a
            // ContentConceptViewModel or has no command, and CanExecute is asked first so nothing
            // runs when the command refuses the list.
            if (vm?.ToRightCommand != null && vm.ToRightCommand.CanExecute(obj))
            {
                vm.ToRightCommand.Execute(obj);
            }
        }

        private void ToLeftAuxCommand(object sender, MouseButtonEventArgs e)
        {
            ListView list = this.list1;

            ContentConceptViewModel vm = this.DataContext as ContentConceptViewModel;

            if (vm?.ToLeftCommand != null && vm.ToLeftCommand.CanExecute(list))
            {
                vm.ToLeftCommand.Execute(list);
            }
        }

        #endregion
    }
}
