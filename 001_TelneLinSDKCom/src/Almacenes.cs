/*
 * Binds warehouse entry points of MGWServicios.dll. The code search, the id search and the first
 * and next calls each select a record that FLeeDatoAlmacen then reads. The read takes only a field
 * name and a buffer, so it acts on whatever record was selected last. The buffer's capacity should
 * be at least aLen.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TelneLin.SDKCom
{
    public static class Almacenes
    {
        // Busca por Código de Almacén
        [DllImport("MGWServicios.dll", EntryPoint = "fBuscaAlmacen")]
        public static extern int FBuscaAlmacen(string aCodigoAlmacen);

        // Busca por id de Almacén
        [DllImport("MGWServicios.dll", EntryPoint = "fBuscaIdAlmacen")]
        public static extern int FBuscaIdAlmacen(int aIdAlmacen);

        // Funciones de lectura de datos
        [DllImport("MGWServicios.dll", EntryPoint = "fLeeDatoAlmacen")]
        public static extern int FLeeDatoAlmacen(string aCampo, StringBuilder aValor, int aLen);

        // Funciones de Búsqueda y Posicionamiento de Registros
        [DllImport("MGWServicios.dll", EntryPoint = "fPosPrimerAlmacen")]
        public static extern int FPosPrimerAlmacen();

        [DllImport("MGWServicios.dll", EntryPoint = "fPosSiguienteAlmacen")]
        public static extern int FPosSiguienteAlmacen();

        /// <summary>
        /// Lets a walk over warehouses started with FPosPrimerAlmacen decide when to stop.
        /// </summary>
        [DllImport("MGWServicios.dll", EntryPoint = "fPosEOFAlmacen")]
        public static extern int FPosEOFAlmacen();
    }

}
