/*
 * Authenticates a user through the SDK's General class. It reads the program's base directory from
 * a WOW6432Node registry key, saves it in settings, makes it the current directory, starts an SDK
 * session and then selects the program by name. A nonzero code from that selection is turned into
 * text by RError, the SDK is shut down, and false is returned with the message.
 */
using Microsoft.Win32;
using System.Net;
using System.Xml.Serialization;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Core;
using Tablero_Comercial.Properties;
using TelneLin.SDKCom;

namespace Tablero_Comercial.Data.Repositories
{
    class UserRepository : IUserRepository
    {
        public bool AuthenticateUser(NetworkCredential credential, ref string ErrorMessage)
        {
            string UserName = credential.UserName, Password = credential.Password;

            // WOW6432Node is where 64-bit Windows keeps registry keys written by 32-bit
            // installers.
            var Route = @"SOFTWARE\WOW6432Node\Computación en Acción, SA CV\CONTPAQ I COMERCIAL";

            RegistryKey key = Registry.LocalMachine.OpenSubKey(Route);

            // If the key or the DirectorioBase value is absent, authentication fails with a message.
            object Commercial_Route = key?.GetValue("DirectorioBase");

            key?.Dispose();

            if (Commercial_Route == null)
            {
                ErrorMessage = "No se encontró la ruta de CONTPAQ I COMERCIAL en el registro.";

                return false;
            }

            Settings.Default.CommercialRoute = Commercial_Route.ToString();

            Settings.Default.Save();

            General.SetCurrentDirectory(Commercial_Route.ToString());

            General.FInicioSesionSDK(UserName, Password);

            int returnCode = General.FSetNombrePAQ("CONTPAQ I COMERCIAL");

            if (returnCode != 0)
            {

                string ret = General.RError(returnCode);
                    
                ErrorMessage = ret;

                General.FTerminaSDK();

                return false;
            }

            ErrorMessage = string.Empty;

            return true;
        }
    }
}
