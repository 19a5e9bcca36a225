namespace Tablero_Comercial.Domain.Constants
{
    /// <summary>
    /// Fixed titles of the heading of the product report that ConsultKardexProducts builds, one
    /// per sheet column from the first to the sixth (to the tenth in the transaction rows). The
    /// positions that the report fills with other data are left empty.
    /// </summary>
    internal static class Constantes
    {
        /// <summary>
        /// Row of the report data: which report, of which company and warehouse, and its currency.
        /// </summary>
        public static readonly string[] TitulosProductosCol1 = { "Reporte", "Empresa", "", "Almacén", "Usuario", "Moneda" };

        /// <summary>
        /// Labels of the date row: the period queried and the working date.
        /// </summary>
        public static readonly string[] TitulosProductosCol2 = { "Fecha inicial", "Fecha final", "", "Fecha de trabajo", "", "Periodo" };

        /// <summary>
        /// Labels of the product data.
        /// </summary>
        public static readonly string[] TitulosProductosCol5 = { "Código", "Nombre", "Referencia", "Unidad", "", "Existencia" };

        /// <summary>
        /// Exit columns per transaction, after the initial inventory (the fourth place holds the
        /// Zoe exits).
        /// </summary>
        public static readonly string[] Product_ColInvIniTrans = { "Ventas", "Productos terminados", "Ensambles", "", "Devoluciones de compra", "Ajustes de salida", "Traspasos de salida", "Préstamos", "Existencia final" };

        /// <summary>
        /// Entry columns per transaction, after the entries (the fourth place holds the manual
        /// exits).
        /// </summary>
        public static readonly string[] Product_ColEntTrans = { "Compras", "Recepciones", "Devoluciones de venta", "", "Ajustes de entrada", "Traspasos de entrada", "Producción", "Consignación", "Costo total" };
    }
}
