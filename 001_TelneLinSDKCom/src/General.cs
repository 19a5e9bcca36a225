using System.Runtime.InteropServices;
using System.Text;

namespace TelneLin.SDKCom
{
    public static class General
    {
        /// <summary>
        /// Retorna el error correspondiente de acuerdo al número devuelto
        /// en el método FError o en cualquier otro del SDK
        /// </summary>
        /// <param name="iError">Entero indicando el error</param>
        /// <returns>Cadena de caracteres indicando el error</returns>
        public static string RError(int iError)
        {
            StringBuilder sMensaje = new StringBuilder(512);
            string sError = string.Empty;

            // (Revisar paso 3 del código 1 en el documento técnico)
            if (iError != 0)
            {
                // The length passed here must match the buffer capacity so the native call does
                // not write past it.
                FError(iError, sMensaje, 512);
                sError = "Error: " + sMensaje;
            }

            return sError;
        }

        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fSetNombrePAQ")]
        public static extern int FSetNombrePAQ(string aNombrePAQ);

        // Termina la instancia que utiliza el SDK
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fTerminaSDK")]
        public static extern void FTerminaSDK();

        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fError")]
        public static extern void FError(int NumeroError, StringBuilder Mensaje, int Longitud);

        /// <summary>
        /// Win32 call that changes the process's current directory.
        /// </summary>
        [DllImport("KERNEL32", EntryPoint = "SetCurrentDirectory")]
        public static extern int SetCurrentDirectory(string pPtrDirActual);

        // Inicia el SDK y la conexión con las claves y contraseña del usuario
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fInicioSesionSDKCONTPAQi")]
        public static extern void FInicioSesionSDKCONTPAQi(string usuario, string aContrasenia);

        // Inicia el SDK y la conexión con el usuario y contraseña de la SDK
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fInicioSesionSDK")]
        public static extern void FInicioSesionSDK(string aUsuario, string aContrasenia);
    }
}
