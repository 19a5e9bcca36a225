/*
 * Carries one database row of a product's base minimum and maximum stock in a warehouse and turns
 * it into the domain ProductMaxMin.
 */
using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database.BI
{
    class ProductosMaxMIn
    {
        public int CIDPRODUCTO { get; set; }
        public String CCODIGOPRODUCTO { get; set; }
        public String CNOMBREPRODUCTO { get; set; }
        public int CIDALMACEN { get; set; }
        public String CCODIGOALMACEN { get; set; }
        public String CNOMBREALMACEN { get; set; }
        public double CEXISTENCIAMINBASE { get; set; }
        public double CEXISTENCIAMAXBASE { get; set; }

        /// <summary>
        /// Each call makes a new object and copies every field unchanged, with no checks, so null
        /// codes or names and any stock values pass straight through.
        /// </summary>
        public ProductMaxMin ToDomain()
        {
            return new ProductMaxMin
            {
                IdProduct = CIDPRODUCTO,
                CodeProduct = CCODIGOPRODUCTO,
                NameProduct = CNOMBREPRODUCTO,
                IdWarehouse = CIDALMACEN,
                CodeWarehouse = CCODIGOALMACEN,
                NameWarehouse = CNOMBREALMACEN,
                MinimumStock = CEXISTENCIAMINBASE,
                MaximumStock = CEXISTENCIAMAXBASE
            };
        }
    }
}
