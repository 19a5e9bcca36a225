/*
 * Offers a fixed Vertical or Horizontal choice with Vertical preselected. On accept, it maps the
 * chosen entry's ID to the orientation enum, stores the result on the view passed as the command
 * parameter and closes that view with a true result.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Entities.Domain;





namespace Tablero_Comercial.UI.Dialogs.SelectOrientation
{
    internal class SelectOrientationViewModel : ViewModelBase
    {
        ObservableCollection<ItemSimpleComboBox> _CollectionOf_Orientation = new ObservableCollection<ItemSimpleComboBox>()
        {
            new ItemSimpleComboBox(){ID = 1, Description = "Vertical" },
            new ItemSimpleComboBox(){ID = 2, Description = "Horizontal" }
        };

        ItemSimpleComboBox _ItemOf_Orientation;

        public ObservableCollection<ItemSimpleComboBox> CollectionOf_Orientation { get => _CollectionOf_Orientation;
            set { _CollectionOf_Orientation = value; OnPropertyChanged(); } }
        
        public ItemSimpleComboBox ItemOf_Orientation { get => _ItemOf_Orientation;
            set { _ItemOf_Orientation = value; OnPropertyChanged(); } }

        public ICommand AcceptCommand { get; set; }

        public SelectOrientationViewModel()
        {
            ItemOf_Orientation = CollectionOf_Orientation?.FirstOrDefault();
            AcceptCommand = new ViewModelCommand(ExecuteAcceptCommand, CanAcceptCommand);
        }

        /// <summary>
        /// Because ?? binds tighter than ?:, this reads (Any() ?? false) ? item != null : false, so
        /// an empty or null collection, or no chosen item, disables Accept.
        /// </summary>
        private bool CanAcceptCommand(object obj) => CollectionOf_Orientation?.Any() ?? false ? ItemOf_Orientation != null : false;

        private void ExecuteAcceptCommand(object obj)
        {
            // The command parameter must be the SelectOrientationView itself; any other object
            // makes this cast throw.
            SelectOrientationView view = (SelectOrientationView)obj;
            // IDs match the collection above: 1 gives Vertical and 2 gives Horizontal; any other
            // ID leaves OrientationResponse unchanged.
            switch (ItemOf_Orientation.ID)
            {
                case 1:
                    {
                        view.OrientationResponse = Domain.Enums.Orientation.Vertical;
                        break;
                    }
                case 2:
                    {
                        view.OrientationResponse = Domain.Enums.Orientation.Horizontal;
                        break;
                    }
            }
            view.DialogResult = true;
        }
    }
}
