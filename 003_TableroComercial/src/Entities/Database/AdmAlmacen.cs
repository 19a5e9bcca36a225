/*
 * Holds one warehouse row and maps it to a search entry or to a selectable item. The item is
 * either always checked or checked according to the Access value.
 */
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class AdmAlmacen
    {
        public int CIDALMACEN { get; set; }
        public string CCODIGOALMACEN { get; set; }
        public string CNOMBREALMACEN { get; set; }

        public int Access { get; set; }

        public Search ToSearch()
        {
            return new Search()
            {
                Id = CIDALMACEN,
                Code = CCODIGOALMACEN,
                Name = CNOMBREALMACEN
            };
        }

        public SelectItem ToItem()
        {
            return new SelectItem()
            {
                Id = CIDALMACEN,
                Code = CCODIGOALMACEN,
                Name = CNOMBREALMACEN,
                IsChecked = true
            };
        }

        /// <summary>
        /// Convert.ToBoolean on an int is true for any non-zero value, so an Access of 1 or 2
        /// checks the item and 0 leaves it unchecked.
        /// </summary>
        public SelectItem ToItemPermission()
        {
            return new SelectItem()
            {
                Id = CIDALMACEN,
                Code = CCODIGOALMACEN,
                Name = CNOMBREALMACEN,
                IsChecked = System.Convert.ToBoolean(Access)
            };
        }
    }
}
