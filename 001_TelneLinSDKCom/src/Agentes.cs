/*
 * Binds agent entry points of MGWServicios.dll. The id lookup and the first and next calls move a
 * record cursor that the library keeps, and FPosEOFAgente tests that cursor.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TelneLin.SDKCom
{
    public static class Agentes
    {

        [DllImport("MGWServicios.dll", EntryPoint = "fBuscaIdAgente")]
        public static extern int FBuscaIdAgente(int aIdAgente);

        [DllImport("MGWServicios.dll", EntryPoint = "fPosPrimerAgente")]
        public static extern int FPosPrimerAgente();

        [DllImport("MGWServicios.dll", EntryPoint = "fPosSiguienteAgente")]
        public static extern int FPosSiguienteAgente();

        [DllImport("MGWServicios.dll", EntryPoint = "fPosEOFAgente")]
        public static extern int FPosEOFAgente();

        /// <summary>
        /// Reads a field of the current agent. The marshaler sizes the native buffer from aValor's
        /// capacity, so create it with at least aLen.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fLeeDatoAgente")]
        public static extern int FLeeDatoAgente(string aCampo, System.Text.StringBuilder aValor, int aLen);
    }
}
