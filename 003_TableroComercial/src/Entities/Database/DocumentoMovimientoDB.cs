using System;

namespace Tablero_Comercial.Entities.Database
{
    internal class DocumentoMovimientoDB
    {
        public int CIDDOCUMENTO { get; set; }
        public string CCODIGOCLIENTE { get; set; }
        public int CIDCLIENTEPROVEEDOR { get; set; }
        public string CRAZONSOCIAL { get; set; }
        public string CSERIEDOCUMENTO { get; set; }
        /// <summary>
        /// CFOLIO is a double and reaches Invoice unchanged, so any display as a whole folio number
        /// is left to whoever reads the domain object.
        /// </summary>
        public double CFOLIO { get; set; }
        public DateTime CFECHA { get; set; }
        public int CDEVUELTO { get; set; }
        public int CIDDOCUMENTODE { get; set; }
        public int CIDAGENTE { get; set; }
        public string CCODIGOAGENTE { get; set; }
        public string CNOMBREAGENTE { get; set; }
        public int CIDCONCEPTODOCUMENTO { get; set; }
        public string CCODIGOCONCEPTO { get; set; }
        public string CNOMBRECONCEPTO { get; set; }
        /// <summary>
        /// DocDestino feeds DestinationDocument while DocDestinoMov feeds DestinationMovent; the
        /// two are kept apart in the mapping.
        /// </summary>
        public int DocDestino { get; set; }
        /// <summary>
        /// MovFacG and CSISTORIG map to GlobalInvoiceMovement and GlobalInvoiceVerifier and are
        /// copied as plain ints with no check.
        /// </summary>
        public int MovFacG { get; set; }
        public int CSISTORIG { get; set; }
        public int CIDMOVIMIENTO { get; set; }
        public int CIDPRODUCTO { get; set; }
        public string CCODIGOPRODUCTO { get; set; }
        public string CNOMBREPRODUCTO { get; set; }
        public int CTIPOPRODUCTO { get; set; }
        public double CUNIDADESCAPTURADAS { get; set; }
        public double CPRECIO { get; set; }
        public double CNETO { get; set; }
        public double CDESCUENTO { get; set; }
        public double CCOSTOESPECIFICO { get; set; }
        /// <summary>
        /// CAFECTAEXISTENCIA and CMOVTOOCULTO stay int in the domain object as AffectsStocks and
        /// HiddenMovement, so any test on them compares numbers rather than booleans.
        /// </summary>
        public int CAFECTAEXISTENCIA { get; set; }
        public int CMOVTOOCULTO { get; set; }
        public double CUNIDADESPENDIENTES { get; set; }
        public int DocDestinoMov { get; set; }
        public double UnidadesDestino { get; set; }
        /// <summary>
        /// The six classification ids map one to one by number, CIDVALORCLASIFICACION1 to
        /// IdClassificationValue1 through CIDVALORCLASIFICACION6 to IdClassificationValue6.
        /// </summary>
        public int CIDVALORCLASIFICACION1 { get; set; }
        public int CIDVALORCLASIFICACION2 { get; set; }
        public int CIDVALORCLASIFICACION3 { get; set; }
        public int CIDVALORCLASIFICACION4 { get; set; }
        public int CIDVALORCLASIFICACION5 { get; set; }
        public int CIDVALORCLASIFICACION6 { get; set; }
        public int CIDMONEDA { get; set; }
        /// <summary>
        /// CTIPOCAMBIO is copied as ExchangeRate without being applied to CPRECIO, CNETO or CTOTAL,
        /// so those amounts stay in the currency named by CIDMONEDA.
        /// </summary>
        public double CTIPOCAMBIO { get; set; }
        public double CTOTAL { get; set; }
        /// <summary>
        /// Builds the domain object in one initializer; a property added to either class is not
        /// carried over until it is listed here, because every value is assigned by hand.
        /// </summary>
        public Domain.DocumentMovent ToDomain() =>
           new Domain.DocumentMovent()
           {
               IdDocument = CIDDOCUMENTO,
               IdCustumer = CIDCLIENTEPROVEEDOR,
               CodeCustumer = CCODIGOCLIENTE,
               NameCustumer = CRAZONSOCIAL,
               Serie = CSERIEDOCUMENTO,
               Invoice = CFOLIO,
               Date = CFECHA,
               Returned = CDEVUELTO,
               ModelDocument = CIDDOCUMENTODE,
               IdAgent = CIDAGENTE,
               CodeAgent = CCODIGOAGENTE,
               NameAgent = CNOMBREAGENTE,
               IdConceptDocument = CIDCONCEPTODOCUMENTO,
               CodeConcept = CCODIGOCONCEPTO,
               ConceptDocument = CNOMBRECONCEPTO,
               DestinationDocument = DocDestino,
               GlobalInvoiceMovement = MovFacG,
               GlobalInvoiceVerifier = CSISTORIG,
               IdMovent = CIDMOVIMIENTO,
               IdProduct = CIDPRODUCTO,
               CodeProduct = CCODIGOPRODUCTO,
               NameProduct = CNOMBREPRODUCTO,
               TypeProduct = CTIPOPRODUCTO,
               Units = CUNIDADESCAPTURADAS,
               PriceProduct = CPRECIO,
               SalesAmount = CNETO,
               Discount = CDESCUENTO,
               AmountCost = CCOSTOESPECIFICO,
               AffectsStocks = CAFECTAEXISTENCIA,
               HiddenMovement = CMOVTOOCULTO,
               PendingUnits = CUNIDADESPENDIENTES,
               DestinationMovent = DocDestinoMov,
               UnitsDestination = UnidadesDestino,
               IdClassificationValue1 = CIDVALORCLASIFICACION1,
               IdClassificationValue2 = CIDVALORCLASIFICACION2,
               IdClassificationValue3 = CIDVALORCLASIFICACION3,
               IdClassificationValue4 = CIDVALORCLASIFICACION4,
               IdClassificationValue5 = CIDVALORCLASIFICACION5,
               IdClassificationValue6 = CIDVALORCLASIFICACION6,
               IdCurrency = CIDMONEDA,
               ExchangeRate = CTIPOCAMBIO,
               TOTAL = CTOTAL,
           };
    }
}
