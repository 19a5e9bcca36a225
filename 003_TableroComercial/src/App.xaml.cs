/*
 * Starts the dashboard in a fixed order. A per-user named mutex stops a second copy, rendering is
 * forced to software, and power events are watched. Settings are then loaded, company settings
 * cleared and the licence call made, and only then is the login window shown. On suspend the app
 * exits if the login window is visible; on resume the cursor is reset and every visible modal dialog is
 * closed through its DialogResult, owned windows first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using controllicenciascs;
using Microsoft.Win32;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.Login;
using System.Threading;
using System.Windows.Media;
using System.Windows.Interop;

namespace Tablero_Comercial
{
    /// <summary>
    /// Logica de interacción para App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static property so the mutex stays referenced, and owned, for the life of the
        /// process.
        /// </summary>
        public static Mutex TableroMute { get; set; }

        protected void ApplicationStart(object sender, StartupEventArgs e)
        {
            // Including the user name lets different users each run one copy on the same machine.
            string with = "TableroComercial3_" + Environment.UserName;
            bool createdNew;
            TableroMute = new Mutex(initiallyOwned: true, with, out createdNew);
            if (!createdNew)
            {
                MessageBox.Show("Ya hay una instancia de la aplicación ejecutándose.", "Instancia única", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Application.Current.Shutdown();
                return;
            }

            #region Renderizado de graficos

            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

            #endregion

            #region Administracion de sleep del sistema

            SystemEvents.PowerModeChanged += OnPowerModeChanged;

            #endregion
            Properties.Configuracion configuracion = new Properties.Configuracion();
            configuracion.Cargar();
            CleanCompanySettings();
            new Principal().llamadaInicial(Series.empresa, Series.producto, 5, false);
            LoginView login = new LoginView();
            login.Show();
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            #region Administracion de la suspensión de aplicación
            if (e.Mode == PowerModes.Suspend)
            {
                foreach (Window wind in Windows)
                {
                    if (wind is LoginView loginWin && loginWin.IsVisible) //Primer caso donde se cierra totalmente la aplicación por tratarse de la vista de login
                    {
                        Application.Current.Shutdown();
                    }
                }
            }

            if (e.Mode == PowerModes.Resume)
            {
                Mouse.OverrideCursor = null;
                FreeAndRestartDialogs(Windows);
            }

            #endregion
        }

        private void FreeAndRestartDialogs(WindowCollection WinColl)
        {
            foreach (Window wind in WinColl)
            {
                // Recursing before the visibility check closes owned dialogs ahead of the window
                // that owns them.
                FreeAndRestartDialogs(wind.OwnedWindows);
                if (wind.IsVisible)
                {
                    try
                    {
                        wind.DialogResult = true;
                    }
                    catch (InvalidOperationException)
                    {
                        // Ventana no modal: se deja abierta.
                    }
                }
            }
        }

        /// <summary>
        /// Runs before login, so each start begins with no company selected, and the emptied values
        /// are saved at once.
        /// </summary>
        private void CleanCompanySettings()
        {
            Settings.Default.CompanyRoute = string.Empty;
            Settings.Default.CompanyName = string.Empty;
            Settings.Default.CompanyDB = string.Empty;
            Settings.Default.CompanyId = 0;
            Settings.Default.Save();
        }
    }

    /// <summary>
    /// Holds the values passed to Principal.llamadaInicial during startup.
    /// </summary>
    class Series
    {
        public static string empresa = "YOUR_COMPANY_ID";
        public static string producto = "YOUR_PRODUCT_ID";
    }
}
