/*
 * Turns a product row into a search entry or into a ranked product. The caller picks ToItemTop or
 * ToItemTopUnit to match what the query summed into CNETO, since both converters read that same
 * field.
 */
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Product record; CNETO carries whichever aggregate the query produced.
    /// </summary>
    class AdmProducto
    {
        public int CIDPRODUCTO { get; set; }
        public string CCODIGOPRODUCTO { get; set; }
        public string CNOMBREPRODUCTO { get; set; }

        public double CNETO
        {
            get;
            set;
        }

        /// <summary>
        /// Only the id, code and name are carried over, so CNETO plays no part in a search entry.
        /// </summary>
        public Search ToSearch()
        {
            return new Search()
            {
                Id = CIDPRODUCTO,
                Code = CCODIGOPRODUCTO,
                Name = CNOMBREPRODUCTO
            };
        }

        /// <summary>
        /// Puts CNETO into SalesAmount and leaves Units unset.
        /// </summary>
        public Product ToItemTop()
        {
            return new Product()
            {
                Id = CIDPRODUCTO,
                Code = CCODIGOPRODUCTO,
                Name = CNOMBREPRODUCTO,
                SalesAmount = CNETO
            };
        }

        /// <summary>
        /// Same record ranked by units: CNETO goes to Units instead.
        /// </summary>
        public Product ToItemTopUnit()
        {
            return new Product()
            {
                Id = CIDPRODUCTO,
                Code = CCODIGOPRODUCTO,
                Name = CNOMBREPRODUCTO,
                Units = CNETO
            };
        }
    }
}
