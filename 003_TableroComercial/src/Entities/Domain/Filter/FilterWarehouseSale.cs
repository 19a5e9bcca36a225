/*
 * Gathers warehouse-sales criteria: date and product code ranges, a document concept, and the
 * product type, warehouse, SelectItem and InItem as text. It also holds a discount flag and
 * classification lists that stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Tablero_Comercial.Entities.Domain.Filter
{
    class FilterWarehouseSale
    {
        public DateTime InitialDate { get; set; }

        public DateTime FinalDate { get; set; }

        public List<ClassificationValue>[] ClassificationProduct { get; set; }

        public string InitialCode { get; set; }

        public string FinalCode { get; set; }

        public string IdConceptDocument { get; set; }

        public string TypeProduct { get; set; }

        public string IDWarehouse { get; set; }

        public string SelectItem { get; set; }

        public string InItem { get; set; }

        public bool IsIncludeDiscount { get; set; }
    }
}
