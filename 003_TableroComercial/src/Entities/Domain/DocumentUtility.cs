using System;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Esta clase complementa el objeto Document, tiene todos los datos
    /// del encabezado de un documento.
    /// </summary>
    internal class DocumentUtility : Amount , ICloneable
    {
        /// <summary>
        /// Identificador del documento.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// El número de documento, ej, número de factura, número de venta, etc.
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// La serie del docuemnto.
        /// </summary>
        public string Serie { get; set; }
        /// <summary>
        /// El número de la factura.
        /// </summary>
        public Double Invoice { get; set; }
        /// <summary>
        /// La fecha del documento.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// Es el código del cliente del documento.
        /// </summary>
        public string CodeCustumer { get; set; }
        /// <summary>
        /// Es el nombre del cliente, que corresponde al código.
        /// </summary>
        public string NameCustumer { get; set; }
        /// <summary>
        /// El código del concepto del documento (documento de venta).
        /// </summary>
        public string CodeConcept { get; set; }
        /// <summary>
        /// El nombre del concepto (del documento del concepto).
        /// </summary>
        public string NameConcept { get; set; }
        /// <summary>
        /// El cual, determina si el documento es una devolución, (20 significa
        /// que sí y 0 significa que no).
        /// </summary>
        public int Returned { get; set; }
        /// <summary>
        /// Determina lo que el documento es, (si es una venta, una compra, un
        /// pedido, etc.).
        /// </summary>
        public int ModelDocument { get; set; }
        /// <summary>
        /// Unidades pendientes, sirve para los documentos "Pendientes por facturar",
        /// determina el detalle de lo que falta por facturar.
        /// </summary>
        public Double  PendingUnits { get; set; }
        /// <summary>
        /// Unidades de un movimientos (venta de X producto). Se ha implementado
        /// en la funcionalidad de "Pendientes por facturar".
        /// </summary>
        public double UnitsMovement { get; set; }
        /// <summary>
        /// El código del agente de venta del documento.
        /// </summary>
        public string CodeAgent { get; set; }
        /// <summary>
        /// El nombre del agente de venta, que corresponde al código de agente.
        /// </summary>
        public string NameAgent { get; set; }
        /// <summary>
        /// El Identificador del concepto del documento.
        /// </summary>
        public int IdConceptDocument { get; set; }
        /// <summary>
        /// Es el concepto del docuemento, cuenta el nombre del tipo de
        /// concepto asociado. (por defecto se está mostrando crédito o efectivo).
        /// </summary>
        public string ConceptDocument { get; set; }
        public int DestinationDocument { get; set; }
        /// <summary>
        /// Verifica si un movimiento de un documento, tiene un documento
        /// origen anterior que apunta a es documento, este se usa cuando
        /// se quieren mostrar los documentos facturados, de solo lo que falta
        /// por ver en otro documento, ejemplo,las ventas que no se han 
        /// remisionado.
        /// Con este se determina que se hizo un documento en base a este
        /// documento anterior.0 es que el documento actual ha tenido documentos
        /// anteriores mientras que otro numero significa que no.
        /// </summary>
        public int GlobalInvoiceMovement { get; set; }
        public int IdCurrency { get; set; }
        public double ExchangeRate { get; set; }

        /// <summary>
        /// Copies the header fields and the amount fields inherited from Amount. Strings and
        /// DateTime cannot be changed in place, so changing a copied value on the clone does not
        /// affect the original.
        /// </summary>
        public object Clone()
        {
            return new DocumentUtility
            {
                Id = this.Id,
                Number = this.Number,
                Serie = this.Serie,
                Invoice = this.Invoice,
                Date = this.Date,
                CodeCustumer = this.CodeCustumer,
                NameCustumer = this.NameCustumer,
                CodeConcept = this.CodeConcept,
                NameConcept = this.NameConcept,
                Returned = this.Returned,
                ModelDocument = this.ModelDocument,
                PendingUnits = this.PendingUnits,
                UnitsMovement = this.UnitsMovement,
                CodeAgent = this.CodeAgent,
                NameAgent = this.NameAgent,
                IdConceptDocument = this.IdConceptDocument,
                ConceptDocument = this.ConceptDocument,
                DestinationDocument = this.DestinationDocument,
                GlobalInvoiceMovement = this.GlobalInvoiceMovement,
                IdCurrency = this.IdCurrency,
                ExchangeRate = this.ExchangeRate,
                SalesAmount = this.SalesAmount,
                SalesAmountHidden = this.SalesAmountHidden,
                Discount = this.Discount,
                DiscountHidden = this.DiscountHidden,
                AmountCost = this.AmountCost,
                AmountCostHidden = this.AmountCostHidden,
                Utility = this.Utility,
                UtilityHidden = this.UtilityHidden,
                Margin = this.Margin,
                MarginHidden = this.MarginHidden,
            };
        }

        /// <summary>
        /// Builds one chart point per document. Documents are grouped by IdConceptDocument, the
        /// concept text becomes the label, and SalesAmount is used exactly as it is stored at the
        /// time of the call.
        /// </summary>
        public ItemGrafica ToItemGrafca()
        {
            return new ItemGrafica
            {
                Id = this.IdConceptDocument,
                Description = this.ConceptDocument,
                Value = this.SalesAmount,
            };
        }
    }

}
