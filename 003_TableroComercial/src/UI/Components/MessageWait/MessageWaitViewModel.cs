using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Components.MessageWait
{
    /// <summary>
    /// Message shown while a long step runs (ExecuteCommand sets and clears it); the views bind
    /// to the one the ViewModelsLocator holds.
    /// </summary>
    internal class MessageWaitViewModel : ViewModelBase
    {
        #region Attributes
        private string _message = string.Empty;
        private Visibility _visibilityMessage = Visibility.Collapsed;
        #endregion

        #region Properties
        public string Message { get => _message; set { _message = value; OnPropertyChanged(); } }
        public Visibility VisibilityMessage { get => _visibilityMessage; set { _visibilityMessage = value; OnPropertyChanged(); } }
        #endregion
    }
}
