/*
 * Backs the help window with four commands. Three of them each create a new
 * controllicenciascs.Principal and call activacion, revocar or verificarEstadoInterno with
 * Series.empresa and Series.producto. Any exception from those calls is written to the console,
 * and the window stays open. The close command ends the dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;

namespace Tablero_Comercial.UI.Help
{
    class HelpViewModel : ViewModelBase
    {
        public ICommand Activeccommand { get; }
        public ICommand Revocateccommand { get; }
        public ICommand Verificateccommand { get; }
        public ICommand Closecommand { get; }

        public HelpViewModel()
        {
            Activeccommand = new ViewModelCommand(ExecuteActiveccommand);
            Revocateccommand = new ViewModelCommand(ExecuteRevocateccommand);
            Verificateccommand = new ViewModelCommand(ExecuteVerificateccommand);
            Closecommand = new ViewModelCommand(ExecuteClosecommand);
        }

        private void ExecuteActiveccommand(object obj)
        {

            try
            {
                var Licence = new controllicenciascs.Principal();
                Licence.activacion(Series.empresa, Series.producto,5);

            }
            catch (Exception ex)
            {

                Console.WriteLine("error: " + ex);
            }
        }

        private void ExecuteRevocateccommand(object obj)
        {

            try
            {
                var Licence = new controllicenciascs.Principal();
                Licence.revocar(Series.empresa, Series.producto);

            }
            catch (Exception ex)
            {

                Console.WriteLine("error: " + ex);
            }
        }

        private void ExecuteVerificateccommand(object obj)
        {
            try
            {
                 var Licence = new controllicenciascs.Principal();
                 Licence.verificarEstadoInterno(Series.empresa, Series.producto);

            }
            catch (Exception ex)
            {

                Console.WriteLine("error: " + ex);
            }
        }

        private void ExecuteClosecommand(object obj)
        {
            // The command parameter must be the Window itself. WPF only allows DialogResult on a
            // window opened with ShowDialog, and setting it already closes the window.
            var _close = (Window)obj;
            _close.DialogResult = true;
            _close.Close();
        }
    }
}
