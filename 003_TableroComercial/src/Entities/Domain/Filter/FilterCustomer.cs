/*
 * Gathers customer criteria: code and date ranges, an inactive flag, a document concept id, and
 * classification lists whose array stays null until assigned.
 */
using System;
using System.Collections.Generic;


namespace Tablero_Comercial.Entities.Domain.Filter
{
    class FilterCustomer
    {
        public string InitialCode { get; set; }
        public string FinalCode { get; set; }
        public bool IncludeInactive { get; set; }
        public DateTime InitialDate { get; set; }
        public DateTime FinalDate { get; set; }

        public string IdConceptDocument { get; set; }


        public List<ClassificationValue>[] ClassificationCustomer { get; set; }
    }
}
