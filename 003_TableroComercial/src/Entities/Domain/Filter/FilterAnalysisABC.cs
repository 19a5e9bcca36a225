/*
 * Gathers ABC-analysis criteria: the document model, a date range, whether inactive records count,
 * and the entity the report is built by.
 */
using System;
using System.Collections.Generic;
using Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.Entities.Domain.Filter
{
    class FilterAnalysisABC
    {
        public string ModelDocument { get; set; }

        /// <summary>
        /// Six slots, each null until a list is assigned to it.
        /// </summary>
        public List<ClassificationValue>[] Classification { get; set; } =
            new List<ClassificationValue>[6];

        public bool IsItIncludingInactive { get; set; }

        public DateTime InitialDate { get; set; }

        public DateTime FinalDate { get; set; }
        public ByWay EntityFromReport { get; set; }
    }
}
