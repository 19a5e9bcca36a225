/*
 * Turns a flat list of permission rows into one entry per report, each with its own checkable
 * permissions, and keeps one "select all" flag in step with every checkbox. LoaderTab builds the
 * list and selects the first report. The per-item check command and the select-all command change
 * Check values, and ReviewChecksAllOfReport then recomputes the flag from all reports, not only
 * the one on display. The lists are edited in place, and the save routine copies them before writing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Data.Interfaces;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig.Tabs
{
    class TabReportPermissionViewModel : ViewModelBase
    {
        private ObservableCollection<Content.ReportWithPermissions> _ReportList = new ObservableCollection<Content.ReportWithPermissions>();
        public ObservableCollection<Content.ReportWithPermissions> ReportList { get => _ReportList; set { _ReportList = value; OnPropertyChanged("ReportList"); } }
        /// <summary>
        /// The report whose permissions are listed on screen. The view's report grid writes its
        /// selection here, and the "ACCESO" rule only touches this report.
        /// </summary>
        private Content.ReportWithPermissions _ReportItem;
        public Content.ReportWithPermissions ReportItem { get => _ReportItem; set { _ReportItem = value; OnPropertyChanged("ReportItem"); } }
        private bool _Report_IsSelectedAll;
        public bool Report_IsSelectedAll { get => _Report_IsSelectedAll; set { _Report_IsSelectedAll = value; OnPropertyChanged(nameof(Report_IsSelectedAll)); } }
        public ICommand Report_SelectAllCommand { get; private set; }
        public ICommand Report_ComprobateCheckCommand { get; private set; }
        public TabReportPermissionViewModel()
        {
            Report_SelectAllCommand = new ViewModelCommand(ExecuteReport_SelectAllCommand);
            Report_ComprobateCheckCommand = new RelayCommand<object>(ExecuteReport_ComprobateCheckCommand);
        }
        void ExecuteReport_ComprobateCheckCommand(object obj)
        {
            // Only a permission row can trigger the "ACCESO" cascade; any other parameter goes
            // straight to the flag recheck.
            if (obj is Content.ReportWithPermissions.DetailPermission detailPermission)
            {
                //Valido si es el permiso de acceso al reporte que es el primero del tipo DetailPermission
                if ("ACCESO".Equals(detailPermission.Description.ToUpper().Trim()))
                {
                    // Unticking the access permission of the report on screen unticks all of that
                    // report's permissions, including the access one. Ticking it again changes
                    // nothing else.
                    if (detailPermission.Check == false)//Si el acceso es en falso, debo hacer un cambio masivo en este campo para todos los permisos
                    {
                        //Actualizo todos los demás como en falso
                        foreach (var item in ReportItem.PermissionsIndOfReportByPerfil)
                        {
                            item.Check = false;
                        }
                    }
                }
            }

            //Validar si debo colocar el boton de CheckAll en true agotando todas las inspecciones
            ReviewChecksAllOfReport();
        }
        void ExecuteReport_SelectAllCommand(object obj)
        {
            // WPF has already toggled the box when the command runs, so IsChecked holds the new
            // state, and every permission of every report receives it.
            var isChecked = ((CheckBox)obj).IsChecked.Value;
            //Esto obliga a verificar todos los reportes y moverlos de acuerdo a la opción seleccionada
            foreach (var report in ReportList)
            {
                foreach (var permission in report.PermissionsIndOfReportByPerfil)
                {
                    permission.Check = isChecked;
                }
            }
        }
        internal void LoaderTab(List<PermissionRegistration> PermissionsList)
        {
            // Rows with IdReport 0 are skipped here. Each report takes its description from its
            // first row. Example: rows (5,"Ver"), (5,"ACCESO") and (3,"Ver") give two reports
            // ordered by report description, and report 5 lists ACCESO before Ver.
            this.ReportList = new ObservableCollection<Content.ReportWithPermissions>(PermissionsList
                    .Where(x => x.IdReport != 0)
                    .Select(x => x.IdReport)
                    .Distinct()
                    .ToList()
                    .Select(item => new Content.ReportWithPermissions()
                    {
                        Id = item,
                        Description = PermissionsList.Where(x => x.IdReport == item).First().DescriptionReport,
                        PermissionsIndOfReportByPerfil = new ObservableCollection<Content.ReportWithPermissions.DetailPermission>(
                            PermissionsList.Where(x => x.IdReport == item)
                                .Select(x => new Content.ReportWithPermissions.DetailPermission()
                                {
                                    IdPermission = x.IdPermission,
                                    Description = x.DescriptionPermission,
                                    Check = x.Access
                                }).OrderBy(x => x.Description))
                    }).OrderBy(x => x.Description));

            // This is null when there are no report rows, which leaves the bound permission list
            // empty.
            this.ReportItem = this.ReportList?.FirstOrDefault();

            //Validar si debo colocar el boton de CheckAll en true agotando todas las inspecciones
            ReviewChecksAllOfReport();
        }

        /// <summary>
        /// ANDs every Check across all reports, so one unticked permission clears the flag. With no
        /// reports or no permissions, the flag ends true.
        /// </summary>
        private void ReviewChecksAllOfReport()
        {
            bool TempCheck = true;
            foreach (var report in ReportList)
            {
                foreach (var permission in report.PermissionsIndOfReportByPerfil)
                {
                    TempCheck = TempCheck && permission.Check;
                }
            }
            Report_IsSelectedAll = TempCheck;
        }
    }
}
