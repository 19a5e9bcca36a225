/*
 * Document-level row with the Amount measures, customer and agent as code and name pairs, series,
 * invoice, date and a hidden unit count. Invoice is a double, so a folio of 125 is held as 125.0.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    internal class DetailDocument : Amount
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public string CodeCustumer { get; set; }
        public string NameCustumer { get; set; }
        public string CodeAgent { get; set; }
        public string NameAgent { get; set; }
        public string Serie { get; set; }
        public double Invoice { get; set; }
        public DateTime Date { get; set; }
        public double UnitsHidden { get; set; }

    }
}
