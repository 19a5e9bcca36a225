using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Product and warehouse with its configured minimum and maximum, its stock at the inventory
    /// date (Cexistencia), at the reorder date (Corden) and its last historical cost (Ccosto).
    /// </summary>
    class AdmMaximosMinimo
    {
        public int CIDPRODUCTO { get; set; }
        public string CCODIGOPRODUCTO { get; set; }
        public string CNOMBREPRODUCTO { get; set; }
        public int CIDALMACEN { get; set; }
        public string CCODIGOALMACEN { get; set; }
        public string CNOMBREALMACEN { get; set; }
        public double CEXISTENCIAMINBASE { get; set; }
        public double CEXISTENCIAMAXBASE { get; set; }
        public double Cexistencia { get; set; }
        public double Corden { get; set; }
        public double Ccosto { get; set; }

        /// <summary>
        /// The reorder quantity and its cost are left for the report to work out.
        /// </summary>
        public MaximumMinimum ToDomain()
        {
            return new MaximumMinimum()
            {
                IdProduct = CIDPRODUCTO,
                CodeProduct = CCODIGOPRODUCTO,
                NameProduct = CNOMBREPRODUCTO,
                IdStore = CIDALMACEN,
                CodeStore = CCODIGOALMACEN,
                NameStore = CNOMBREALMACEN,
                MinimumExistence = CEXISTENCIAMINBASE,
                MaximumExistence = CEXISTENCIAMAXBASE,
                ExistenceDate = Cexistencia,
                ExistenceReordering = Corden,
                CostoProducto = Ccosto
            };
        }
    }
}
