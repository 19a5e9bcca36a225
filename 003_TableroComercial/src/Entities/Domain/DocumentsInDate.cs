/*
 * Dated document row with the Amount measures and units. Month and DayOfMonth are recomputed from
 * Date on every read. Both call string.Format without a provider, so Month gives the month
 * abbreviation in the current culture's language, and DayOfMonth pads to two digits, so day 5
 * reads "05".
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    internal class DocumentsInDate : Amount
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public double Units { get; set; }

        /// <summary>
        /// Obtenemos el mes del documento
        /// </summary>
        public string Month { get { return string.Format("{0:MMM}", Date); } }

        /// <summary>
        /// Obtenemos el dia del mes del documento
        /// </summary>
        public string DayOfMonth { get { return string.Format("{0:dd}", Date); } }


    }
}
