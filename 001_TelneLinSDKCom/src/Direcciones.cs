/*
 * Binds address entry points of MGWServicios.dll. An address is found by its owner's customer or
 * supplier code plus a type byte, then read field by field through FLeeDatoDireccion.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TelneLin.SDKCom
{
    public static class Direcciones
    {
        // Buscar posición con base en el código registrado y el tipo de dirección
        [DllImport("MGWServicios.dll", EntryPoint = "fBuscaDireccionCteProv")]
        public static extern int FBuscaDireccionCteProv(string aCodCteProv, byte aTipoDireccion);

        [DllImport("MGWServicios.dll", EntryPoint = "fLeeDatoDireccion")]
        public static extern int FLeeDatoDireccion(string aCampo, StringBuilder aValor, int aLen);

        /// <summary>
        /// Binds the same entry point as ClientesProveedores.fAltaDireccion.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fAltaDireccion")]
        public static extern int fAltaDireccion(ref int aIdDireccion, ref Estructuras.tDireccion astDireccion);

    }
}
