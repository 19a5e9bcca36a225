/*
 * Gathers max/min criteria: date, product code and warehouse code ranges, plus classification
 * lists that stay null until assigned.
 */
using System;
using System.Collections.Generic;


namespace Tablero_Comercial.Entities.Domain.Filter
{
    class FilterMaxMin
    {
        public DateTime InitialDate { get; set; }

        public DateTime FinalDate { get; set; }

        public List<ClassificationValue>[] ClassificationProduct { get; set; }

        public string InitialCode { get; set; }

        public string FinalCode { get; set; }

        public string InitialWareHouse { get; set; }

        public string FinalWareHouse { get; set; }

        /// <summary>
        /// Both flags start true, so a caller must clear them explicitly to turn them off.
        /// </summary>
        public bool IsInner { get; set; } = true;

        public bool IsConfigured { get; set; } = true;
    }
}
