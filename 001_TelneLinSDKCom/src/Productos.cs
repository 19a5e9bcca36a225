/*
 * Binds product and stock entry points of MGWServicios.dll. The library is named in capitals here,
 * and Windows resolves that to the same module as the mixed-case name used elsewhere. Code or id
 * searches and the first and next calls select the product that FLeeDatoProducto reads. The stock
 * queries instead take product and warehouse codes directly.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TelneLin.SDKCom
{
    public static class Productos
    {
        //Busca por Id Producto
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fBuscaIdProducto")]
        public static extern int FBuscaIdProducto(int aIdProducto);

        //Busca por Código de Producto
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fBuscaProducto")]
        public static extern int FBuscaProducto(string aCodProducto);

        //Variantes para desplazarse
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosPrimerProducto")]
        public static extern int FPosPrimerProducto();

        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosSiguienteProducto")]
        public static extern int FPosSiguienteProducto();

        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosBOFProducto")]
        public static extern int FPosBOFProducto();

        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fPosEOFProducto")]
        public static extern int FPosEOFProducto();

        //Leer Datos Productos
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fLeeDatoProducto")]
        public static extern int FLeeDatoProducto(string aCampo, StringBuilder aValor, int aLen);

        /// <summary>
        /// The date goes as separate year, month and day strings, and the stock figure comes back
        /// through the ref double.
        /// </summary>
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fRegresaExistencia")]
        public static extern int FRegresaExistencia(string aCodigoProducto, string aCodigoAlmacen, string aAnio, string aMes, string aDia, ref double aExistencia);

        /// <summary>
        /// Takes the same codes and date parts plus three characteristic values, all as strings.
        /// </summary>
        [DllImport("MGWSERVICIOS.DLL", EntryPoint = "fRegresaExistenciaCaracteristicas")]
        public static extern int FRegresaExistenciaCaracteristicas(string aCodigoProducto, string aCodigoAlmacen, string aAnio, string aMes, string aDia, string aValorCaracteristica1, string aValorCaracteristica2, string aValorCaracteristica3, ref double aExistencia);
      
    }
}
