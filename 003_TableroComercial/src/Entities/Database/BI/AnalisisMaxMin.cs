using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database.BI
{
    /// <summary>
    /// Sales movement for the maximum and minimum analysis, with what became of it: the document
    /// model its line went to (DocDestinoMov) with those units, the invoice made from its
    /// document (DocDestino) and a global invoice that took it (MovFacG, CSISTORIG).
    /// </summary>
    class AnalisisMaxMin
    {
        public int CIDPRODUCTO { get; set; }
        public int CIDALMACEN { get; set; }
        public double CUNIDADES { get; set; }
        public double CUNIDADESPENDIENTES { get; set; }
        public int DocDestinoMov { get; set; }
        public int DocDestino { get; set; }
        public double UnidadesDestino { get; set; }
        public int MovFacG { get; set; }
        public int CSISTORIG { get; set; }
        public DateTime CFECHA { get; set; }
        public int CIDDOCUMENTO { get; set; }
        public int CIDDOCUMENTODE { get; set; }
        public int CDEVUELTO { get; set; }

        /// <summary>
        /// Units are copied as read; the movement processor decides later which of them count.
        /// </summary>
        public DocumentMovent ToDomain()
        {
            return new DocumentMovent()
            {
                IdProduct = CIDPRODUCTO,
                IDWarehouse = CIDALMACEN,
                Units = CUNIDADES,
                PendingUnits = CUNIDADESPENDIENTES,
                DestinationMovent = DocDestinoMov,
                DestinationDocument = DocDestino,
                UnitsDestination = UnidadesDestino,
                GlobalInvoiceMovement = MovFacG,
                GlobalInvoiceVerifier = CSISTORIG,
                Date = CFECHA,
                IdDocument = CIDDOCUMENTO,
                ModelDocument = CIDDOCUMENTODE,
                Returned = CDEVUELTO
            };
        }
    }
}
