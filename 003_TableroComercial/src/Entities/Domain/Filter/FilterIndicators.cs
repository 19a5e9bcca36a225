/*
 * Gathers indicator-report criteria: the document model, the concept, a date range, the report
 * type and one product classification.
 */
using System;
using Tablero_Comercial.Entities.Database;

namespace Tablero_Comercial.Entities.Domain.Filter
{
    class FilterIndicators
    {
        public string ModelDocument { get; set; }
        public string IdConceptDocument { get; set; }
        public DateTime InitialDate { get; set; }
        public DateTime FinalDate { get; set; }
        public TypeReport TypeReportValue { get; set; }
        public ClassificatioProduct Classification { get; set; }
    }
}
