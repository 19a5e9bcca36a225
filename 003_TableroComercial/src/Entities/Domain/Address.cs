/*
 * One address of a document or catalogue: its owner (IdCatalogue), its kind (TypeAddress, 0 fiscal
 * and 1 shipping) and its parts as text, plus the delivery date of the document it came with.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    internal class Address
    {
        public int IdCatalogue { get; set; }
        public int TypeAddress { get; set; }
        public string Country { get; set; }
        public string ZipCode { get; set; }
        /// <summary>
        /// admDomicilios has no column for it, so the repositories leave it null.
        /// </summary>
        public string ZipCodeExt { get; set; }
        public string State { get; set; }
        public string Municipality { get; set; }
        public string City { get; set; }
        public string Neighborhood { get; set; }
        public string Street { get; set; }
        public string OutsideNumber { get; set; }
        public string InnerNumber { get; set; }
        public string Telephone { get; set; }
        public string Reference { get; set; }
        public DateTime DateDelivery { get; set; }
    }
}
