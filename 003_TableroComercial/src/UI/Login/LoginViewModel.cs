/*
 * Signs the user in and keeps the main window alive across logins. The login command disables the
 * login window and checks the SQL configuration, preparing the database, permissions and
 * preferences. It then authenticates on a worker thread and returns to the UI thread to show the
 * main window as a modal dialog. When that dialog ends, the login window comes back with its
 * second panel. The last dialog result and the last user decide whether the next login reuses the
 * prepared main window. Error text from any step collects in one message field shown at the end.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.Data.Interfaces;
using TelneLin.SDKCom;

namespace Tablero_Comercial.UI.Login
{
    class LoginViewModel : ViewModelBase , IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Result of the last main window dialog; true means a MainView around the same view model
        /// was prepared for reuse.
        /// </summary>
        private bool lastResponseMainWindow;
        private MainView MainWindow;
        private string _UserName;
        private string _mensaje;
        private string _Password;
        private Visibility _Login1Visibility;
        private Visibility _Login2Visibility;
        /// <summary>
        /// User of the last successful login; a different user forces a new main window even after
        /// a true dialog result.
        /// </summary>
        private string lastUserValid = string.Empty;
        private readonly IUserRepository userRepository;
        private readonly ICompanyRepository companyRepository;
        private readonly ISqlConfigRepository sqlConfigRepository;
        private readonly NamedPipeManager _pipeManager;

        #endregion

        #region Public Properties
        public string UserName {
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        public string Error => null;

        /// <summary>
        /// Whatever property the bindings ask about, the only rule is that UserName is not blank,
        /// so an empty name marks every validated field with "Usuario Requerido".
        /// </summary>
        public string this[string propertyName]
        {   
            get
            {
                string error = string.Empty;
                if (string.IsNullOrWhiteSpace(UserName))
                    error = "Usuario Requerido";
                return error;
            }
        }

        public string Password {
            get { return _Password; }
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public Visibility Login1Visibility {
            get {return _Login1Visibility;}
            set {
                if(Login1Visibility != value)
                {
                    _Login1Visibility = value;
                    OnPropertyChanged("Login1Visibility");
                }
            }
        }

        public Visibility Login2Visibility {
            get { return _Login2Visibility; }
            set
            {
                if (Login2Visibility != value)
                {
                    _Login2Visibility = value;
                    OnPropertyChanged("Login2Visibility");
                }
            }
        }

        #endregion

        #region Commands

        public ICommand LoginCommand { get; }
        public ICommand EnterCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand RechargeCommand { get; }

        #endregion

        #region Constructors

        public LoginViewModel()
        {
            userRepository = new UserRepository();
            companyRepository = new CompanyRepository();
			sqlConfigRepository = new SQlConfigRepository();
            // Both login commands share the same handler and guard, so the button and the Enter
            // key behave alike.
            LoginCommand = new ViewModelCommand(ExecuteLoginCommand, CanExecuteLoginCommand);
            EnterCommand = new ViewModelCommand(ExecuteLoginCommand, CanExecuteLoginCommand);
            CloseCommand = new RelayCommand<Window>((view) => CloseView(view));
            RechargeCommand = new ViewModelCommand(ExecuteRechargeCommand);
            _pipeManager = new NamedPipeManager();
            // Prefilled from the UserSDK setting, which each successful login overwrites.
            UserName = Settings.Default.UserSDK;
            Login1Visibility = Visibility.Visible;
            Login2Visibility = Visibility.Hidden;
        }

        #endregion

        #region Private Methods

        private void ExecuteLoginCommand(object obj)
        {
            Login(obj);
        }

        /// <summary>
        /// Same rule as the validation indexer: a blank user name disables login, while an empty
        /// password does not.
        /// </summary>
        private bool CanExecuteLoginCommand(object obj)
        {
            return !string.IsNullOrWhiteSpace(UserName);
        }

        private void ExecuteRechargeCommand(object obj)
        {
            Login1Visibility = Visibility.Visible;
            Login2Visibility = Visibility.Hidden;
            // Returns to the first panel; the stored company database is cleared only when the
            // last main window dialog did not end with true.
            if(!lastResponseMainWindow)
                Settings.Default.CompanyDB = string.Empty;
        }

        private void CloseView(Window view)
        {
            view.Close();
        }

        /// <summary>
        /// Runs on the UI thread with the login window as command parameter. Being async void, it
        /// cannot pass exceptions to a caller, so both catch blocks send them to stderr and to
        /// _mensaje.
        /// </summary>
        private async void Login(object obj)
        {
            var _login = (Window)obj;
            // Disabled so a second login cannot start while this one runs; it is re-enabled at the
            // end whatever happened.
            _login.IsEnabled = false;

            try
            {
                await ValidarConfig();

                // Authentication runs off the UI thread so the window keeps repainting while it
                // waits.
                await Task.Run(() =>
                {
                    try
                    {
                        // AuthenticateUser can leave text in _mensaje through the ref parameter,
                        // which is shown after the task finishes.
                        if (userRepository.AuthenticateUser(new NetworkCredential(UserName, Password), ref _mensaje))
                        {
                            // Windows may only be touched on the UI thread, so all window work is
                            // marshalled back with Invoke, which blocks the worker until the main
                            // window closes.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // This flag is set while ValidarConfig runs, or forced to true
                                // there when the SQL connection check fails.
                                if (!RuntimeEnvironment.AccessSystemPermission)
                                {
                                    MessageBox.Show("El usuario no tiene acceso al sistema", "Login", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    _login.IsEnabled = true;
                                    return;
                                }

                                Settings.Default.UserSDK = this.UserName;
                                // The user name is kept for the next start, and the stored
                                // password is blanked.
                                Settings.Default.PassSDK = string.Empty;
                                Settings.Default.Save();
                                _login.Hide();

                                // Example: user A closes the main window with true; a next login
                                // as A skips this and shows the MainView prepared below, while a
                                // login as B builds a fresh one.
                                if (!lastResponseMainWindow || !lastUserValid.Equals(UserName))
                                {
                                    MainWindow = new MainView(_login);
                                    lastUserValid = string.Empty;
                                }

                                lastUserValid = UserName;
                                // ShowDialog blocks here until the main window closes; its
                                // nullable result is read through Value.
                                lastResponseMainWindow = MainWindow.ShowDialog().Value;

                                // True keeps the session: a new MainView wraps the same
                                // MainViewModel for the next login. Otherwise the view model is
                                // disposed, and the next login builds a new one.
                                if(lastResponseMainWindow)
                                {
                                    MainWindow = new MainView(_login, MainWindow.DataContext as MainViewModel);
                                } else
                                {
                                    (MainWindow.DataContext as MainViewModel).Dispose();
                                }

                                _login.IsEnabled = true;
                                // After the first session the second panel is shown;
                                // RechargeCommand switches back to the first.
                                Login1Visibility = Visibility.Hidden;
                                Login2Visibility = Visibility.Visible;
                                _login.Show();
                            });
                            
                            // Runs on the worker thread once Invoke returns, that is after the
                            // main window has closed.
                            General.FTerminaSDK();
                        }
                    }
                    catch (Exception e)
                    {

                        Console.Error.WriteLine(e.ToString());
                        _mensaje = e.Message;
                    }
                });
                   
            }
            catch (Exception e)
            {

                Console.Error.WriteLine(e.ToString());
                _mensaje = e.Message;
            }

            _login.IsEnabled = true;

            // Holds text from authentication or from any caught exception.
            if (!string.IsNullOrEmpty(_mensaje))  MessageBox.Show(_mensaje);
        }

        /// <summary>
        /// If the stored SQL configuration connects, the user's level is read, the system database
        /// and tables are created, permissions are loaded for that level, and preferences are
        /// applied. If it does not connect, system access and SQL configuration access are both
        /// granted.
        /// </summary>
        private async Task ValidarConfig()
        {
            if(await sqlConfigRepository.IsCorrectConnection(await sqlConfigRepository.GetConfig()))
            {
                // The level is read before the database is created, and is stored in
                // RuntimeEnvironment.LevelUser even when table creation fails.
                var levelUser = await companyRepository.GetNivelUser(UserName);
                if (await companyRepository.CreateDataBaseService())
                {
                    await companyRepository.CreateTables();
					await companyRepository.CreateTablesPreference();
                }
                else
                {
                    MessageBox.Show("Ocurrió un error en la generación de base de datos del sistema\nValidar con su distribuidor", "Generación de DB", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                RuntimeEnvironment.LevelUser = levelUser;
                var AuthObject = new Domain.Authorization ();

                await AuthObject.EvaluateStructLevelBD();
                // Only level 1 triggers the profile evaluation and update, which must happen
                // before the permission values are loaded.
                if (levelUser == 1)
                {
                    await AuthObject.EvaluateProfileAndUpdate(1);
                }
                await AuthObject.LoadPermissionValuesFromBD(levelUser);
				// Preferences are read from the database for RuntimeEnvironment.IdUser, then
				// written to the settings file, then applied as styles, in that order.
				var pController = new UsePreferenceController();
				await pController.LoadPreferencesFromDataBase(RuntimeEnvironment.IdUser);
                await pController.LoadPreferencesInSettingsFile();
                await pController.SetPreferenceStyles();
            } 
            else { 
                RuntimeEnvironment.AccessSystemPermission = true;
                RuntimeEnvironment.AccessSQLConfig = true;
			}
        }

        private async Task<bool> SendMessageAsync()
        {
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = System.IO.Directory.GetCurrentDirectory() + "\\InterfazServicio",
                CreateNoWindow = true,
                UseShellExecute = false
            };
            Process.Start(info);
            string pipeData = UserName + "|" + Password;
            var Result = await _pipeManager.SendMessageAsync(pipeData);
            if (!Result.Result)
            {
                MessageBox.Show(Result.Message);
            }
            else
            {
                Settings.Default.CommercialRoute = Result.Route;
                Settings.Default.Save();
            }
            return Result.Result;
        }

        #endregion

        
    }
}
