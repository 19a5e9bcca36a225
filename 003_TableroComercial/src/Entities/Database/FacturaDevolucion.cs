/*
 * Maps one movement row of a document, with its currency, customer, units and amounts, into a
 * Domain.SalesReturn through a single field-by-field copy.
 */
namespace Tablero_Comercial.Entities.Database
{
    internal class FacturaDevolucion
    {
        public int CIDDOCUMENTO { get; set; }
        public int CIDMONEDA { get; set; }
        public double CTIPOCAMBIO { get; set; }
        public int CIDDOCUMENTODE { get; set; }
        public int CIDCLIENTEPROVEEDOR { get; set; }
        public int CIDMOVIMIENTO { get; set; }
        public double CUNIDADESCAPTURADAS { get; set; }
        public double CUNIDADESPENDIENTES { get; set; }
        /// <summary>
        /// Here DocDestino is assigned to DestinationMovent, whereas DocumentoMovimientoDB sends
        /// DocDestino to DestinationDocument.
        /// </summary>
        public int DocDestino { get; set; }
        public double UnidadesDestino { get; set; }
        public int CSISTORIG { get; set; }
        public double CNETO { get; set; }
        /// <summary>
        /// Descuento is the source of Discount; CNETO and CTOTAL go to SalesAmount and TOTAL
        /// without any conversion by CTIPOCAMBIO.
        /// </summary>
        public double Descuento { get; set; }
        public double CTOTAL { get; set; }

        public Domain.SalesReturn ToDomain() =>
            new Domain.SalesReturn()
            {
                IdDocument = CIDDOCUMENTO,
                IdCurrency = CIDMONEDA,
                ExchangeRate = CTIPOCAMBIO,
                ModelDocument = CIDDOCUMENTODE,
                IdCustumer = CIDCLIENTEPROVEEDOR,
                IdMovent = CIDMOVIMIENTO,
                Units = CUNIDADESCAPTURADAS,
                PendingUnits = CUNIDADESPENDIENTES,
                DestinationMovent = DocDestino,
                UnitsDestination = UnidadesDestino,
                GlobalInvoiceVerifier = CSISTORIG,
                SalesAmount = CNETO,
                Discount = Descuento,
                TOTAL = CTOTAL

            };
    }
}
