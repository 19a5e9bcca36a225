/*
 * Gathers max/min analysis criteria: a date range, a product code range, a warehouse id, and an
 * array of six classification lists whose slots start out null.
 */
using System;
using System.Collections.Generic;

namespace Tablero_Comercial.Entities.Domain.Filter
{
    class FilterAnalisisMaxMin
    {
        public DateTime InitialDate { get; set; }

        public DateTime FinalDate { get; set; }

        public List<ClassificationValue>[] ClassificationProduct { get; set; } =
            new List<ClassificationValue>[6];

        public string InitialCode { get; set; }

        public string FinalCode { get; set; }

        public string IdWarehouse { get; set; }
    }
}
