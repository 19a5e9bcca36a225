/*
 * Binds unit-of-measure entry points of MGWServicios.dll. A search by name or id, or the first and
 * next calls, selects the unit whose named fields FLeeDatoUnidad copies into a caller buffer.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TelneLin.SDKCom
{
    public static class UnidadesDeMedida
    {
        //Busca por Nombre de Unidad
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fBuscaUnidad")]
        public static extern int FBuscaUnidad(string aNombreUnidad);

        //Busca por ID de Unidad
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fBuscaIdUnidad")]
        public static extern int FBuscaIdUnidad(int id);
        
        //Variantes para desplazarse
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosPrimerUnidad")]
        public static extern int FPosPrimerUnidad();

        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosSiguienteUnidad")]
        public static extern int FPosSiguienteUnidad();

        /// <summary>
        /// Ends a walk made with FPosPrimerUnidad and FPosSiguienteUnidad once the cursor has
        /// passed the last unit.
        /// </summary>
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosEOFUnidad")]
        public static extern int FPosEOFUnidad();

        //Leer Datos Unidad
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fLeeDatoUnidad")]
        public static extern int FLeeDatoUnidad(string aCampo, StringBuilder aValor, int aLen);
    }
}
