using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.UI.Company
{
    /// <summary>
    /// Company picker: lists the companies of the Empresas table and, on accept, stores the chosen
    /// one in the settings that every repository reads (CompanyDB, CompanyName, CompanyRoute,
    /// CompanyId), then closes the dialog with a true result (Cancel and the close box leave it false).
    /// </summary>
    class CompanyViewModel : ViewModelBase
    {
        #region Properties

        private List<Entities.Domain.Company> _Companies;
        public List<Entities.Domain.Company> Companies
        {
            get { return _Companies; }
            set { _Companies = value; OnPropertyChanged("Companies"); }
        }

        private Entities.Domain.Company _SelectedCompany;
        public Entities.Domain.Company SelectedCompany
        {
            get { return _SelectedCompany; }
            set { _SelectedCompany = value; OnPropertyChanged("SelectedCompany"); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Receives the dialog window, so it can set its DialogResult.
        /// </summary>
        public ICommand AcceptCommand { get; }

        #endregion

        readonly ICompanyRepository companyRepository = new CompanyRepository();

        public CompanyViewModel()
        {
            AcceptCommand = new ViewModelCommand(ExecuteAcceptCommand, CanExecuteAcceptCommand);
            load();
        }

        /// <summary>
        /// async void because it is started from the constructor. GetAllCompanies gives null when
        /// the query fails, which leaves the list empty and accepting disabled. The company already
        /// in use, if any, starts selected.
        /// </summary>
        private async void load()
        {
            Companies = await companyRepository.GetAllCompanies() ?? new List<Entities.Domain.Company>();
            SelectedCompany = Companies.FirstOrDefault(c => c.DataBase == Settings.Default.CompanyDB) ?? Companies.FirstOrDefault();
        }

        private bool CanExecuteAcceptCommand(object obj)
        {
            return SelectedCompany != null;
        }

        /// <summary>
        /// The route is stored without a trailing backslash, because the report folders are built
        /// as CompanyRoute + "\Reportes Tablero".
        /// </summary>
        private void ExecuteAcceptCommand(object obj)
        {
            Settings.Default.CompanyId = SelectedCompany.Id;
            Settings.Default.CompanyName = SelectedCompany.Name?.Trim();
            Settings.Default.CompanyRoute = SelectedCompany.Route?.Trim().TrimEnd('\\');
            Settings.Default.CompanyDB = SelectedCompany.DataBase?.Trim();
            Settings.Default.Save();
            ((Window)obj).DialogResult = true;
        }
    }
}
