/*
 * Binds customer and supplier entry points of MGWServicios.dll. Searches and the first and next
 * calls select a current record for FLeeDatoCteProv. A new record is passed whole as a
 * tClienteProveedor by reference. An existing record is changed field by field through
 * FSetDatoCteProv, alongside the edit, insert and save calls. Addresses are created the same way,
 * through a tDireccion.
 */
using System.Runtime.InteropServices;
using System.Text;
using TelneLin.SDKCom.Estructuras;

namespace TelneLin.SDKCom
{
    public static class ClientesProveedores
    {
        // Busca un Cliente o Proveedor por su Código
        [DllImport("MGWServicios.dll", EntryPoint = "fBuscaCteProv")]
        public static extern int FBuscaCteProv(string aCodCteProv);

        // Busca un Cliente o Proveedor por su id
        [DllImport("MGWServicios.dll", EntryPoint = "fBuscaIdCteProv")]
        public static extern int FBuscaIdCteProv(int aIdCteProv);
      
        // Funciones de Lectura de Datos
        [DllImport("MGWServicios.dll", EntryPoint = "fLeeDatoCteProv")]
        public static extern int FLeeDatoCteProv(string aCampo, StringBuilder aValor, int aLen);

        [DllImport("MGWServicios.dll", EntryPoint = "fPosPrimerCteProv")]
        public static extern int FPosPrimerCteProv();

        [DllImport("MGWServicios.dll", EntryPoint = "fPosSiguienteCteProv")]
        public static extern int FPosSiguienteCteProv();

        /// <summary>
        /// Tested after FPosSiguienteCteProv to end a walk started by FPosPrimerCteProv.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fPosEOFCteProv")]
        public static extern int FPosEOFCteProv();

        //Alta
        [DllImport("MGWServicios.dll", EntryPoint = "fAltaCteProv")]
        public static extern int FAltaCteProv(ref int aIdCteProv, ref tClienteProveedor astCteProv);

        //Alta de dirección
        [DllImport("MGWServicios.dll", EntryPoint = "fAltaDireccion")]
        public static extern int fAltaDireccion(ref int aIdDireccion, ref tDireccion astDireccion);

        // Fucniones para Editar
        [DllImport("MGWServicios.dll", EntryPoint = "fEditaCteProv")]
        public static extern int fEditaCteProv();

        [DllImport("MGWServicios.dll", EntryPoint = "fInsertaCteProv")]
        public static extern int fInsertaCteProv();

        [DllImport("MGWServicios.dll", EntryPoint = "fGuardaCteProv")]
        public static extern int fGuardaCteProv();

        /// <summary>
        /// The struct is marshaled into its fixed native layout and copied back after the call, so
        /// fields the library writes are visible in the caller's copy.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fLlenaRegistroCteProv")]
        public static extern int fLlenaRegistroCteProv(ref tClienteProveedor astCteProv, int aEsalta);

        /// <summary>
        /// Binds the same native entry point as fEditaCteProv above under a name that differs only
        /// in case, so both call one function.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fEditaCteProv")]
        public static extern int FEditaCteProv();

        /// <summary>
        /// Both strings go out as ANSI text. The value is written to the field named by aCampo on
        /// the current record.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fSetDatoCteProv")]
        public static extern int FSetDatoCteProv(string aCampo, string aValor);

        /// <summary>
        /// Binds the same native entry point as fGuardaCteProv above.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fGuardaCteProv")]
        public static extern int FGuardaCteProv();

        // Obtener información del Cliente
        [DllImport("MGWServicios.dll", EntryPoint = "fInformacionCliente")]
        public static extern int FInformacionCliente(string aCodigo, ref int aPermiteCredito, ref double aLimiteCredito, ref int aLimiteDoctosVencidos, ref int aPermiteExcederCredito, string aFecha, ref double aSaldo, ref double aSaldoPendiente, ref int aDoctosVencidos);

    }
}
