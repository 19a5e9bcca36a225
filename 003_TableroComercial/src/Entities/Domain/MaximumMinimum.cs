namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Esta clase representa un reporte de máximos y mínimos, y sirve a modo de modelo.
    /// </summary>
    internal class MaximumMinimum
    {
        /// <summary>
        /// El identificador del producto.
        /// </summary>
        public int IdProduct { get; set; }
        /// <summary>
        /// El código del producto.
        /// </summary>
        public string CodeProduct { get; set; }
        /// <summary>
        /// El nombre del producto.
        /// </summary>
        public string NameProduct { get; set; }
        /// <summary>
        /// El identificador del almacen/bodega del producto.
        /// </summary>
        public int IdStore { get; set; }
        /// <summary>
        /// El código del almacen/bodega.
        /// </summary>
        public string CodeStore { get; set; }
        /// <summary>
        /// El nombre del almacen/bodega.
        /// </summary>
        public string NameStore { get; set; }
        /// <summary>
        /// La existencia mínima del producto.
        /// </summary>
        public double MinimumExistence { get; set; }
        /// <summary>
        /// La existencia máxima del producto.
        /// </summary>
        public double MaximumExistence { get; set; }
        /// <summary>
        /// La existencia a la fecha.
        /// </summary>
        public double ExistenceDate { get; set; }
        /// <summary>
        /// Existencia del producto al momento de reordenar.
        /// </summary>
        public double ExistenceReordering { get; set; }
        /// <summary>
        /// El punto de reordenar del producto.
        /// </summary>
        public double Reordering { get; set; }
        /// <summary>
        /// El costo del producto.
        /// </summary>
        public double CostoProducto { get; set; }
        /// <summary>
        /// El costo al momento del reordenar.
        /// </summary>
        public double CostoReorden { get; set; }
    }
}
