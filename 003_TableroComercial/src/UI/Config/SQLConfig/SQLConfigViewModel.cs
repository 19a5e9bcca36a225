using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Config.SQLConfig
{
    /// <summary>
    /// SQL Server connection screen: shows the stored server, instance, base database, user and
    /// password, tests them against the server and saves them to the encrypted configuration file
    /// through SQlConfigRepository.
    /// </summary>
    class SQLConfigViewModel : ViewModelBase
    {
        #region Properties

        private string _Server;
        public string Server
        {
            get { return _Server; }
            set { _Server = value; OnPropertyChanged("Server"); }
        }

        private string _Instance;
        public string Instance
        {
            get { return _Instance; }
            set { _Instance = value; OnPropertyChanged("Instance"); }
        }

        private string _DataBase;
        public string DataBase
        {
            get { return _DataBase; }
            set { _DataBase = value; OnPropertyChanged("DataBase"); }
        }

        private string _User;
        public string User
        {
            get { return _User; }
            set { _User = value; OnPropertyChanged("User"); }
        }

        /// <summary>
        /// Set by the view from its PasswordBox, which cannot bind its password.
        /// </summary>
        public string Password { get; set; }

        #endregion

        #region Commands

        public ICommand TestCommand { get; }
        /// <summary>
        /// Receives the window, which is closed with a true result once the saved settings connect.
        /// </summary>
        public ICommand SaveCommand { get; }

        #endregion

        readonly ISqlConfigRepository sqlConfigRepository = new SQlConfigRepository();

        public SQLConfigViewModel()
        {
            TestCommand = new ViewModelCommandAsync(ExecuteTestCommand, CanExecuteCommand);
            SaveCommand = new ViewModelCommandAsync(ExecuteSaveCommand, CanExecuteCommand);
            load();
        }

        /// <summary>
        /// GetConfig answers from the configuration file at once, so the fields are filled before
        /// the constructor returns and the view can copy the password into its PasswordBox.
        /// </summary>
        private async void load()
        {
            SqlConfig config = await sqlConfigRepository.GetConfig();
            Server = config.Server;
            Instance = config.Instance;
            DataBase = config.DataBase;
            User = config.User;
            Password = config.Password;
        }

        /// <summary>
        /// Server, base database and user are required; the instance may stay empty for the
        /// default instance.
        /// </summary>
        private bool CanExecuteCommand(object obj)
        {
            return !string.IsNullOrWhiteSpace(Server) && !string.IsNullOrWhiteSpace(DataBase) && !string.IsNullOrWhiteSpace(User);
        }

        private SqlConfig CurrentConfig()
        {
            return new SqlConfig()
            {
                Server = Server.Trim(),
                Instance = Instance?.Trim(),
                DataBase = DataBase.Trim(),
                User = User.Trim(),
                Password = Password ?? string.Empty
            };
        }

        /// <summary>
        /// The test runs on a thread pool thread under a wait cursor, so the window stays
        /// responsive while the server answers or times out.
        /// </summary>
        private async Task<bool> IsCorrectConnection(SqlConfig config)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            bool isCorrect = await Task.Run(() => sqlConfigRepository.IsCorrectConnection(config));
            Mouse.OverrideCursor = null;
            return isCorrect;
        }

        private async Task ExecuteTestCommand(object obj)
        {
            if (await IsCorrectConnection(CurrentConfig()))
                MessageBox.Show("Conexión realizada correctamente.", "Conexión SQL", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show("No se pudo conectar al servidor o la base de datos no contiene la tabla de empresas.", "Conexión SQL", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Saves first and tests afterwards, so settings that do not connect yet are still kept;
        /// only a working connection closes the window.
        /// </summary>
        private async Task ExecuteSaveCommand(object obj)
        {
            SqlConfig config = CurrentConfig();
            await sqlConfigRepository.SaveConfig(config);
            if (await IsCorrectConnection(config))
            {
                MessageBox.Show("La configuración se guardó y la conexión es correcta.", "Conexión SQL", MessageBoxButton.OK, MessageBoxImage.Information);
                ((Window)obj).DialogResult = true;
                return;
            }
            MessageBox.Show("La configuración se guardó, pero no se pudo conectar al servidor o la base de datos no contiene la tabla de empresas.", "Conexión SQL", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
