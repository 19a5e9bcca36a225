/*
 * Holds one report and its per-profile permissions as bindable objects for the report tab. Only
 * the permission list and each Check raise change notifications; Id and Description are set once
 * when the object is built. Clone copies the report and each permission into new objects, so
 * ticking a copy never changes the original.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Database;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig.Content
{
    class ReportWithPermissions : ViewModelBase
    {
        public int Id { get; set; }
        public string Description { get; set; }
        private ObservableCollection<DetailPermission> _PermissionsIndOfReporByPerfil;
        public ObservableCollection<DetailPermission> PermissionsIndOfReportByPerfil { get => _PermissionsIndOfReporByPerfil; set { _PermissionsIndOfReporByPerfil = value; OnPropertyChanged("PermissionsIndOfReportByPerfil"); } }
        public ReportWithPermissions Clone()
        {
            return new ReportWithPermissions()
            {
                Id = Id,
                Description = Description,
                PermissionsIndOfReportByPerfil = new ObservableCollection<DetailPermission>(
                    PermissionsIndOfReportByPerfil.Select(x => x.Clone())
                )
            };
        }


        /// <summary>
        /// One permission of a report. Check is bound two-way to its checkbox and is read back when
        /// saving.
        /// </summary>
        public class DetailPermission : ViewModelBase
        {
            public int IdPermission { get; set; }
            public string Description { get; set; }
            private bool _Check;
            public bool Check { get => _Check; set { _Check = value; OnPropertyChanged(nameof(Check)); } }
            public DetailPermission Clone()
            {
                return new DetailPermission()
                {
                    IdPermission = IdPermission,
                    Description = Description,
                    Check = Check,
                };
            }
            public DetailPermission()
            {

            }
        }
    }
}
