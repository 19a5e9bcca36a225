/*
 * Wraps the permission-profile configuration screen. The constructor makes a new
 * ContentPermissionProfilesConfigViewModel the selected view model.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.UI.Config.PermissionProfilesConfig.Content;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig
{
    /// <summary>
    /// PermissionProfilesConfig's ViewModel
    /// </summary>
    internal class PermissionProfilesConfigViewModel : ViewModelBase
    {
        #region CONSTRUCTOR
        public PermissionProfilesConfigViewModel()
        {
            SelectedViewModel = new ContentPermissionProfilesConfigViewModel();
        }
        #endregion
    }
}
