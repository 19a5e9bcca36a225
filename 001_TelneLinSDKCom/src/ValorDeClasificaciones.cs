/*
 * Binds classification-value entry points of MGWServicios.dll. A value is found either by its id
 * or by aClasificacionDe, aNumClasificacion and a value code. FLeeDatoValorClasif then reads it
 * field by field, and the first and next calls walk all values.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TelneLin.SDKCom
{
    public static class ValorDeClasificaciones
    {
        //Busca valor de clasificación por clasificación y por identificador
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fBuscaValorClasif")]
        public static extern int FBuscaClasificacion(int aClasificacionDe, int aNumClasificacion, string aCodValorClasif);

        //Busca por Id de Clasificación
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fBuscaIdValorClasif")]
        public static extern int FBuscaIdValorClasif(int aIdValorClasif);

        // Variantes para desplazarse
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosPrimerValorClasif")]
        public static extern int FPosPrimerValorClasif();

        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosSiguienteValorClasif")]
        public static extern int FPosSiguienteValorClasif();

        /// <summary>
        /// Tested between FPosSiguienteValorClasif calls to stop at the end of the values.
        /// </summary>
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosEOFValorClasif")]
        public static extern int FPosEOFValorClasif();

        // Leer Datos
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fLeeDatoValorClasif")]
        public static extern int FLeeDatoValorClasif(string aCampo, StringBuilder aValor, int aLen);
    }
}
