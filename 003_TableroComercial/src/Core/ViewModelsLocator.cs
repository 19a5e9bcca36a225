using Tablero_Comercial.UI.Components.MessageWait;

namespace Tablero_Comercial.Core
{
    /// <summary>
    /// View models shared by the whole program, an application resource under the key
    /// "ViewModelsLocator" (App.xaml).
    /// </summary>
    internal class ViewModelsLocator
    {
        public MessageWaitViewModel MessageWaitContext { get; } = new MessageWaitViewModel();
    }
}
