/*
 * Gathers warehouse-inventory criteria: date, product code and warehouse ranges, and
 * classification lists that stay null until assigned.
 */
using System;
using System.Collections.Generic;


namespace Tablero_Comercial.Entities.Domain.Filter
{
    class FilterWarehouseInventory
    {
        public DateTime InitialDate { get; set; }

        public DateTime FinalDate { get; set; }

        public List<ClassificationValue>[] ClassificationProduct { get; set; }

        public string InitialCode { get; set; }

        public string FinalCode { get; set; }

        public string InitialWareHouse { get; set; }

        public string FinalWareHouse { get; set; }

        /// <summary>
        /// These int options, through CostoBy, are zero until set.
        /// </summary>
        public int StatusProduct { get; set; }
        public int TypeUnit { get; set; }
        public int IdUnit { get; set; }

        public int CostoBy { get; set; }
    }
}
