/*
 * Preferences window: tries to attach the caller as owner and sets a new
 * PreferenceSettingsViewModel as DataContext before InitializeComponent. On closing, the saved
 * preferences are applied to the settings.
 */
using System;
using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Config.Preference
{
    /// <summary>
    /// Lógica de interacción para PreferenceSettingsView.xaml
    /// </summary>
    public partial class PreferenceSettingsView : Window
    {
        public PreferenceSettingsView(Window pOwner)
        {
            this.TryToAssignOwner(pOwner);
            DataContext = new PreferenceSettingsViewModel();
            InitializeComponent();
            Closed += OnWindowClosed;
        }

        /// <summary>
        /// async void event handler: any exception is logged here because nothing else would
        /// observe it.
        /// </summary>
        private async void OnWindowClosed(object sender, EventArgs e)
        {
            try
            {
                await ((PreferenceSettingsViewModel)DataContext).ApplyPreferences();
            }
            catch (Exception ex)
            {
                new Properties.Configuracion().GuardarError(ex.ToString());
            }
        }
    }
}
