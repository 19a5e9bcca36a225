/*
 * Gathers product criteria: a code range, and classification lists that stay null until assigned.
 */
using System.Collections.Generic;

namespace Tablero_Comercial.Entities.Domain.Filter
{
    class FilterProduct
    {
        public string InitialCode { get; set; }

        public string FinalCode { get; set; }

        public List<ClassificationValue>[] ClassificationProduct { get; set; }
    }
}
