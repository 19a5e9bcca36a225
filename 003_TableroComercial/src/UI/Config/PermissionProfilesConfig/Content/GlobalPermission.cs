/*
 * A bindable general permission with a change-notifying Check. Clone returns a new object with the
 * same Id, description and state, so editing the copy leaves the original unchanged.
 */
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig.Content
{
    class GlobalPermission : ViewModelBase
    {
        public int IdPermission { get; set; }
        public string Description { get; set; }
        private bool _Check;
        public bool Check { get => _Check; set { _Check = value; OnPropertyChanged(nameof(Check)); } }
        public GlobalPermission Clone()
        {
            return new GlobalPermission()
            {
                IdPermission = IdPermission,
                Description = Description,
                Check = Check,
            };
        }
    }
}
