using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Address record of admDomicilios; CFECHAENTREGARECEPCION comes from the document the
    /// address belongs to when the query joins it.
    /// </summary>
    class AdmDomicilio
    {
        public int CIDCATALOGO { get; set; }
        /// <summary>
        /// The address type is copied as the raw int, with no mapping to names.
        /// </summary>
        public int CTIPODIRECCION { get; set; }
        public string CNOMBRECALLE { get; set; }
        public string CNUMEROEXTERIOR { get; set; }
        public string CNUMEROINTERIOR { get; set; }
        public string CCOLONIA { get; set; }
        public string CCODIGOPOSTAL { get; set; }
        /// <summary>
        /// Only the first telephone column is read.
        /// </summary>
        public string CTELEFONO1 { get; set; }
        public string CPAIS { get; set; }
        public string CESTADO { get; set; }
        public string CCIUDAD { get; set; }
        public string CTEXTOEXTRA { get; set; }
        public string CMUNICIPIO { get; set; }
        /// <summary>
        /// This is a DateTime, so when the query does not join the document it arrives as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime CFECHAENTREGARECEPCION { get; set; }

        /// <summary>
        /// The extra text of the address is its reference.
        /// </summary>
        public Address ToDomain()
        {
            // Each call builds a new Address; empty or null text columns pass through unchanged.
            return new Address()
            {
                IdCatalogue = CIDCATALOGO,
                TypeAddress = CTIPODIRECCION,
                Street = CNOMBRECALLE,
                OutsideNumber = CNUMEROEXTERIOR,
                InnerNumber = CNUMEROINTERIOR,
                Neighborhood = CCOLONIA,
                ZipCode = CCODIGOPOSTAL,
                Telephone = CTELEFONO1,
                Country = CPAIS,
                State = CESTADO,
                City = CCIUDAD,
                Reference = CTEXTOEXTRA,
                Municipality = CMUNICIPIO,
                DateDelivery = CFECHAENTREGARECEPCION
            };
        }
    }
}
