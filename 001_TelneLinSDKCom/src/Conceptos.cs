/*
 * Binds document-concept entry points of MGWServicios.dll. An id lookup or the first and next
 * calls select a concept, and FLeeDatoConceptoDocto reads its named fields.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TelneLin.SDKCom
{
    public static class Conceptos
    {
        // Conceptos de Documento
        [DllImport("MGWServicios.dll", EntryPoint = "fBuscaIdConceptoDocto")]
        public static extern int FBuscaIdConceptoDocto(int aIdConcepto);

        [DllImport("MGWServicios.dll", EntryPoint = "fPosPrimerConceptoDocto")]
        public static extern int FPosPrimerConceptoDocto();

        [DllImport("MGWServicios.dll", EntryPoint = "fPosSiguienteConceptoDocto")]
        public static extern int FPosSiguienteConceptoDocto();
    
        /// <summary>
        /// aValor's capacity sets the size of the native buffer, so make it at least aLen.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fLeeDatoConceptoDocto")]
        public static extern int FLeeDatoConceptoDocto(string aCampo, StringBuilder aValor, int aLen);
    }
}
