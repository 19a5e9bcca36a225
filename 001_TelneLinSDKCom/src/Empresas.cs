/*
 * Binds company entry points of MGWServicios.dll. The record calls in the other classes take no
 * company argument, so they act on the company that FAbreEmpresa opened.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TelneLin.SDKCom
{
    public static class Empresas
    {
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fAbreEmpresa")]
        public static extern int FAbreEmpresa(string Directorio);

        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fCierraEmpresa")]
        public static extern void FCierraEmpresa();

        /// <summary>
        /// The id comes back through the ref int. No length is passed, so each builder's capacity
        /// alone sizes its native buffer.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fPosPrimerEmpresa")]
        public static extern int FPosPrimerEmpresa(ref int lIdEmpresa, System.Text.StringBuilder lNombreEmpresa, System.Text.StringBuilder lDirectorioEmpresa);

        [DllImport("MGWServicios.dll", EntryPoint = "fPosSiguienteEmpresa")]
        public static extern int FPosSiguienteEmpresa(ref int aIdEmpresa, System.Text.StringBuilder aNombreEmpresa, System.Text.StringBuilder aDirectorioEmpresa);

    }
}
