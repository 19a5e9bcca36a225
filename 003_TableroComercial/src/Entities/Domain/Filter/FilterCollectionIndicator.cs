/*
 * Gathers collection-indicator criteria: a cut-off date, a date range, a customer code range, a
 * document concept id, seven Rangue values and six customer classification slots.
 */
using System;
using System.Collections.Generic;

namespace Tablero_Comercial.Entities.Domain.Filter
{
    class FilterCollectionIndicator
    {
        public DateTime CutOffDate { get; set; }
        public DateTime InitialDate { get; set; }
        public DateTime FinalDate { get; set; }
        public string InitialCode { get; set; }
        public string FinalCode { get; set; }
        public string IdConceptDocument { get; set; }

        public int[] Rangue { get; set; }

        public List<ClassificationValue>[] ClassificationCustomer { get; set; } =
            new List<ClassificationValue>[6];


        public FilterCollectionIndicator()
        {
            // Seven entries, each zero until set.
            Rangue = new int[7];
        }
    }
}
