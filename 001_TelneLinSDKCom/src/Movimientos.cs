/*
 * Declares P/Invoke entry points into MGWServicios.dll for creating, locating, editing and saving
 * the movements of a document. Each returns an int status: callers treat 0 as success and pass any
 * other value to General.RError. Editing runs in this order: locate by id, enter edit mode, set a
 * field by name, then save.
 */
using System.Runtime.InteropServices;

namespace TelneLin.SDKCom
{
    public class Movimientos
    {
        [DllImport("MGWServicios.dll", EntryPoint = "fAltaMovimiento")]
        public static extern int FAltaMovimiento(int aIdDocumento, ref int aIdMovimiento, ref Estructuras.tMovimiento astMovimiento);

        [DllImport("MGWServicios.dll", EntryPoint = "fBuscarIdMovimiento")]
        public static extern int FBuscarIdMovimiento(int aIdMovimiento);

        [DllImport("MGWServicios.dll", EntryPoint = "fEditarMovimiento")]
        public static extern int FEditarMovimiento();

        [DllImport("MGWServicios.dll", EntryPoint = "fGuardaMovimiento")]
        public static extern int FGuardaMovimiento();

        [DllImport("MGWServicios.dll", EntryPoint = "fSetDatoMovimiento")]
        public static extern int FSetDatoMovimiento(string aCampo, string aValor);

        [DllImport("MGWServicios.dll", EntryPoint = "fAltaMovimientoCDesct")]
        public static extern int FAltaMovimientoCDesct(int aldDocumento, ref int aldMovimiento, ref Estructuras.tMovmientoDesc mov);
    }
}
