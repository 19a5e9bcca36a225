/*
 * Binds sales-document entry points of MGWServicios.dll. The first and next calls select a current
 * document, which FLeeDatoDocumento reads and FSetDatoDocumento writes by field name.
 * FSiguienteFolio returns a series and a number for a concept code through its StringBuilder and
 * ref double. FAltaDocumento takes a tDocumento and a ref int that the library can write an id
 * into.
 */
using System.Runtime.InteropServices;
using System.Text;
using TelneLin.SDKCom.Estructuras;

namespace TelneLin.SDKCom
{
    /// <summary>
    /// Every call here acts on document state held inside the library. That is why the read, set,
    /// unlock and edit calls take no document argument.
    /// </summary>
    public static class Documentos
    {
        // Busca primer Documento
        [DllImport("MGWServicios.dll", EntryPoint = "fPosPrimerDocumento")]
        public static extern int FPosPrimerDocumento();

        // Busca siguiente Documento
        [DllImport("MGWServicios.dll", EntryPoint = "fPosSiguienteDocumento")]
        public static extern int FPosSiguienteDocumento();

        // Lee el valor de un campo del Documento Seleccionado
        [DllImport("MGWServicios.dll", EntryPoint = "fLeeDatoDocumento")]
        public static extern int FLeeDatoDocumento(string aCampo, StringBuilder aValor, int aLongitud);

        // Siguiente Folio
        [DllImport("MGWServicios.dll", EntryPoint = "fSiguienteFolio")]
        public static extern int FSiguienteFolio(string aCodigoConcepto, StringBuilder aSerie, ref double aFolio);

        // Asigna el valor de un campo del Documento.
        [DllImport("MGWServicios.dll", EntryPoint = "fSetDatoDocumento")]
        public static extern int FSetDatoDocumento(string aCampo, string aValor);

        // Función para dar de alta un Documento
        [DllImport("MGWServicios.dll", EntryPoint = "fAltaDocumento")]
        public static extern int FAltaDocumento(ref int aIdDocumento, ref tDocumento aDocumento);

        // Documentos: Funciones Adicionales

        [DllImport("MGWServicios.dll", EntryPoint = "fDesbloqueaDocumento")]
        public static extern int FDesbloqueaDocumento();

        /// <summary>
        /// idDocu is passed as a pointer to an int, so the library can both read it and overwrite
        /// it.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fBuscaDocumento")]
        public static extern int fBuscaDocumento(ref int idDocu);

       //FEditarDocumento habilita las funciones de editar del documento.
        [DllImport("MGWServicios.dll", EntryPoint = "fEditarDocumento")]
        public static extern int fEditarDocumento();
    }
}
