/*
 * Hosts a ContentSorterViewModel for the given Classification as the selected content and offers
 * an Accept command that closes the window passed as parameter with a true result; other
 * parameters are ignored.
 */
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter;

namespace Tablero_Comercial.UI.Dialogs.SelectSorter
{
    internal class SelectSorterViewModel : ViewModelBase
    {
        public ICommand AcceptCommand { get; }

        public SelectSorterViewModel()
        {
            AcceptCommand = new ViewModelCommand(ExecuteAcceptCommand);
        }

        public SelectSorterViewModel(Classification classification) : this()
        {
            // Only this constructor sets SelectedViewModel; the parameterless one leaves it
            // unassigned.
            SelectedViewModel = new ContentSorterViewModel(classification);
        }

        private void ExecuteAcceptCommand(object obj)
        {
            if (obj is Window window)
            {
                window.DialogResult = true;
            }
        }
    }
}
