using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Document record of admDocumentos, with the concept, customer and agent codes some queries
    /// join in and the computed columns they add (UnidadesMov, DocDestino, MovFacG and the Abono
    /// figures). A query fills only the columns it selects; the others keep their defaults.
    /// </summary>
    class AdmDocumento
    {
        /// <summary>
        /// Document key; every conversion method copies it as Id, so it is the one field all the
        /// result shapes hold.
        /// </summary>
        public int CIDDOCUMENTO { get; set; }
        public int CIDDOCUMENTODE { get; set; }
        public int CIDCONCEPTODOCUMENTO { get; set; }
        public string CCODIGOCONCEPTO { get; set; }
        /// <summary>
        /// The concept name is the one concept field every shape carries: NameConcept in both
        /// DocumentComercial forms and ConceptDocument in the utility header.
        /// </summary>
        public string CNOMBRECONCEPTO { get; set; }
        /// <summary>
        /// Serie and folio together identify the document for display; the folio is read as a
        /// double and stays a double as Invoice in every shape.
        /// </summary>
        public string CSERIEDOCUMENTO { get; set; }
        public double CFOLIO { get; set; }
        /// <summary>
        /// Document date; it is a non-nullable DateTime, so a query that leaves it out yields
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime CFECHA { get; set; }
        /// <summary>
        /// Customer or supplier id; only the full form copies it, and the other shapes identify the
        /// customer by code and name.
        /// </summary>
        public int CIDCLIENTEPROVEEDOR { get; set; }
        /// <summary>
        /// Customer code and catalogue name go to CodeCustumer and NameCustumer in the utility
        /// header, with that spelling.
        /// </summary>
        public string CCODIGOCLIENTE { get; set; }
        public string CRAZONSOCIAL { get; set; }
        public string RazonSocialDoc { get; set; }
        public string CRFC { get; set; }
        public int CIDAGENTE { get; set; }
        public string CCODIGOAGENTE { get; set; }
        public string CNOMBREAGENTE { get; set; }
        public DateTime CFECHAVENCIMIENTO { get; set; }
        public DateTime CFECHAPRONTOPAGO { get; set; }
        public DateTime CFECHAENTREGARECEPCION { get; set; }
        public DateTime CFECHAULTIMOINTERES { get; set; }
        public int CIDMONEDA { get; set; }
        public double CTIPOCAMBIO { get; set; }
        /// <summary>
        /// The reference is in the full and the short DocumentComercial forms.
        /// </summary>
        public string CREFERENCIA { get; set; }
        public string COBSERVACIONES { get; set; }
        public int CNATURALEZA { get; set; }
        public int CIDDOCUMENTOORIGEN { get; set; }
        public int CPLANTILLA { get; set; }
        public int CUSACLIENTE { get; set; }
        public int CUSAPROVEEDOR { get; set; }
        /// <summary>
        /// Status flags are ints, not bools; they are copied as read, with no mapping to true or
        /// false.
        /// </summary>
        public int CAFECTADO { get; set; }
        public int CIMPRESO { get; set; }
        /// <summary>
        /// Canceled reaches both DocumentComercial forms but not the utility header. CDEVUELTO
        /// reaches the full form and the utility header but not the short form.
        /// </summary>
        public int CCANCELADO { get; set; }
        public int CDEVUELTO { get; set; }
        public int CIDPREPOLIZA { get; set; }
        public int CIDPREPOLIZACANCELACION { get; set; }
        public int CESTADOCONTABLE { get; set; }
        public double CNETO { get; set; }
        public double CIMPUESTO1 { get; set; }
        public double CIMPUESTO2 { get; set; }
        public double CIMPUESTO3 { get; set; }
        public double CRETENCION1 { get; set; }
        public double CRETENCION2 { get; set; }
        public double CDESCUENTOMOV { get; set; }
        public double CDESCUENTODOC1 { get; set; }
        public double CDESCUENTODOC2 { get; set; }
        public double CGASTO1 { get; set; }
        public double CGASTO2 { get; set; }
        public double CGASTO3 { get; set; }
        public double CTOTAL { get; set; }
        /// <summary>
        /// Outstanding balance; only the full form carries it, as OutstandingBalance.
        /// </summary>
        public double CPENDIENTE { get; set; }
        public double CTOTALUNIDADES { get; set; }
        public double CDESCUENTOPRONTOPAGO { get; set; }
        public double CPORCENTAJEIMPUESTO1 { get; set; }
        public double CPORCENTAJEIMPUESTO2 { get; set; }
        public double CPORCENTAJEIMPUESTO3 { get; set; }
        public double CPORCENTAJERETENCION1 { get; set; }
        public double CPORCENTAJERETENCION2 { get; set; }
        public double CPORCENTAJEINTERES { get; set; }
        public string CTEXTOEXTRA1 { get; set; }
        public string CTEXTOEXTRA2 { get; set; }
        public string CTEXTOEXTRA3 { get; set; }
        public DateTime CFECHAEXTRA { get; set; }
        public double CIMPORTEEXTRA1 { get; set; }
        public double CIMPORTEEXTRA2 { get; set; }
        public double CIMPORTEEXTRA3 { get; set; }
        public double CIMPORTEEXTRA4 { get; set; }
        public string CDESTINATARIO { get; set; }
        public string CNUMEROGUIA { get; set; }
        public string CMENSAJERIA { get; set; }
        public string CCUENTAMENSAJERIA { get; set; }
        public double CNUMEROCAJAS { get; set; }
        public double CPESO { get; set; }
        public int CBANOBSERVACIONES { get; set; }
        public int CBANDATOSENVIO { get; set; }
        public int CBANCONDICIONESCREDITO { get; set; }
        public int CBANGASTOS { get; set; }
        /// <summary>
        /// Pending units go to PendingUnits in both the full form and the utility header.
        /// </summary>
        public double CUNIDADESPENDIENTES { get; set; }
        public string CTIMESTAMP { get; set; }
        /// <summary>
        /// Read as a double and copied unchanged into IdCheckPayment.
        /// </summary>
        public double CIMPCHEQPAQ { get; set; }
        /// <summary>
        /// Origin system reaches both the full and the short DocumentComercial forms.
        /// </summary>
        public int CSISTORIG { get; set; }
        public int CESCFD { get; set; }
        public int CTIENECFD { get; set; }
        public string CLUGAREXPE { get; set; }
        /// <summary>
        /// Payment method and payment terms are strings copied as read.
        /// </summary>
        public string CMETODOPAG { get; set; }
        public int CNUMPARCIA { get; set; }
        public int CCANTPARCI { get; set; }
        public string CCONDIPAGO { get; set; }
        public string CUSUARIO { get; set; }
        public int CIDPROYECTO { get; set; }
        public int CIDCUENTA { get; set; }
        public int CIDCOPIADE { get; set; }
        public string CVERESQUE { get; set; }
        public double UnidadesMov { get; set; }
        public int DocDestino { get; set; }
        public int MovFacG { get; set; }
        /// <summary>
        /// Abono becomes Subscriber in both DocumentComercial forms; the three figures after it
        /// reach only the full form.
        /// </summary>
        public double Abono { get; set; }
        public double AbonoPorcentaje { get; set; }
        public double AbonoTiempo { get; set; }
        public double AbonoVencido { get; set; }

        /// <summary>
        /// Every column goes to DocumentComercial. RazonSocialDoc is the name printed on the
        /// document, CRAZONSOCIAL the name in the customer catalogue.
        /// </summary>
        public DocumentComercial ToDocumentComercial()
        {
            // The object initializer sets each property from one column in declaration order;
            // nothing is converted, trimmed or checked, so nulls and defaults pass straight
            // through.
            return new DocumentComercial()
            {
                Id = CIDDOCUMENTO,
                ModelDocument = CIDDOCUMENTODE,
                IdConcept = CIDCONCEPTODOCUMENTO,
                CodeConcept = CCODIGOCONCEPTO,
                NameConcept = CNOMBRECONCEPTO,
                Serie = CSERIEDOCUMENTO,
                Invoice = CFOLIO,
                Date = CFECHA,
                IdCustomer = CIDCLIENTEPROVEEDOR,
                CodeCustomer = CCODIGOCLIENTE,
                NameCustomer = CRAZONSOCIAL,
                NameCustomerDoc = RazonSocialDoc,
                RFC = CRFC,
                IdAgent = CIDAGENTE,
                CodeAgent = CCODIGOAGENTE,
                NameAgent = CNOMBREAGENTE,
                ExpirationDate = CFECHAVENCIMIENTO,
                PromptPaymentDate = CFECHAPRONTOPAGO,
                DeliveryDate = CFECHAENTREGARECEPCION,
                InterestDate = CFECHAULTIMOINTERES,
                IdCurrency = CIDMONEDA,
                ExchangeRate = CTIPOCAMBIO,
                Reference = CREFERENCIA,
                Observations = COBSERVACIONES,
                Nature = CNATURALEZA,
                IdSourceDocument = CIDDOCUMENTOORIGEN,
                Template = CPLANTILLA,
                UseClient = CUSACLIENTE,
                UseProvider = CUSAPROVEEDOR,
                Affected = CAFECTADO,
                Printed = CIMPRESO,
                Canceled = CCANCELADO,
                Returned = CDEVUELTO,
                IdPrepoliza = CIDPREPOLIZA,
                IdPrepolizaCanceled = CIDPREPOLIZACANCELACION,
                FinancialStatement = CESTADOCONTABLE,
                Net = CNETO,
                Tax1 = CIMPUESTO1,
                Tax2 = CIMPUESTO2,
                Tax3 = CIMPUESTO3,
                Retention1 = CRETENCION1,
                Retention2 = CRETENCION2,
                MovementDiscount = CDESCUENTOMOV,
                DiscountDoc1 = CDESCUENTODOC1,
                DiscountDoc2 = CDESCUENTODOC2,
                Spent1 = CGASTO1,
                Spent2 = CGASTO2,
                Spent3 = CGASTO3,
                Total = CTOTAL,
                OutstandingBalance = CPENDIENTE,
                TotalUnits = CTOTALUNIDADES,
                DiscountPromptPayment = CDESCUENTOPRONTOPAGO,
                TaxPercentage1 = CPORCENTAJEIMPUESTO1,
                TaxPercentage2 = CPORCENTAJEIMPUESTO2,
                TaxPercentage3 = CPORCENTAJEIMPUESTO3,
                RetentionPercentage1 = CPORCENTAJERETENCION1,
                RetentionPercentage2 = CPORCENTAJERETENCION2,
                InterestPercentage = CPORCENTAJEINTERES,
                ExtraText = CTEXTOEXTRA1,
                ExtraText2 = CTEXTOEXTRA2,
                ExtraText3 = CTEXTOEXTRA3,
                ExtraDate = CFECHAEXTRA,
                ExtraAmount1 = CIMPORTEEXTRA1,
                ExtraAmount2 = CIMPORTEEXTRA2,
                ExtraAmount3 = CIMPORTEEXTRA3,
                ExtraAmount4 = CIMPORTEEXTRA4,
                Addressee = CDESTINATARIO,
                GuideNumber = CNUMEROGUIA,
                Messaging = CMENSAJERIA,
                MessagingAccount = CCUENTAMENSAJERIA,
                BoxNumber = CNUMEROCAJAS,
                Weight = CPESO,
                FlagObservations = CBANOBSERVACIONES,
                FlagShipment = CBANDATOSENVIO,
                FlagCreditConditions = CBANCONDICIONESCREDITO,
                FlagBills = CBANGASTOS,
                PendingUnits = CUNIDADESPENDIENTES,
                Timestamp = CTIMESTAMP,
                IdCheckPayment = CIMPCHEQPAQ,
                OriginSystem = CSISTORIG,
                IsCFD = CESCFD,
                HaveCFD = CTIENECFD,
                ExpeditionLocation = CLUGAREXPE,
                PaymentMethod = CMETODOPAG,
                NumberPayments = CNUMPARCIA,
                QuantityPartialities = CCANTPARCI,
                TermsPayment = CCONDIPAGO,
                User = CUSUARIO,
                IdProject = CIDPROYECTO,
                IdAccount = CIDCUENTA,
                IdCopyOf = CIDCOPIADE,
                VersionScheme = CVERESQUE,
                UnitsMovement = UnidadesMov,
                DestinationDocument = DocDestino,
                GlobalInvoiceMovement = MovFacG,
                Subscriber = Abono,
                SubscriberPorcentaje = AbonoPorcentaje,
                TimelySubscription = AbonoTiempo,
                ExpiredSubscription = AbonoVencido
            };
        }

        /// <summary>
        /// Short form for the lists of related documents (origin, destination, payments and
        /// copies): only what those lists show.
        /// </summary>
        public DocumentComercial ToTransformation()
        {
            // Ten properties are set here, and every other DocumentComercial property keeps its
            // own default. A reader of this form gets no amount but Total and no customer or agent
            // data.
            return new DocumentComercial()
            {
                Id = CIDDOCUMENTO,
                NameConcept = CNOMBRECONCEPTO,
                Date = CFECHA,
                Serie = CSERIEDOCUMENTO,
                Invoice = CFOLIO,
                Total = CTOTAL,
                Reference = CREFERENCIA,
                Canceled = CCANCELADO,
                OriginSystem = CSISTORIG,
                Subscriber = Abono
            };
        }

        /// <summary>
        /// Header of a document for the document detail, with its moved units and the currency
        /// it was written in.
        /// </summary>
        public DocumentUtility ToDocumentDetail()
        {
            DocumentUtility document = ToDocumentUtility();
            document.UnitsMovement = UnidadesMov;
            document.IdCurrency = CIDMONEDA;
            document.ExchangeRate = CTIPOCAMBIO;
            // Each call returns a new object, so the caller may change it without touching this
            // row.
            return document;
        }

        /// <summary>
        /// Header of a document for the document reports, with its agent and concept.
        /// </summary>
        public DocumentUtility ToDocumentUtility()
        {
            return new DocumentUtility()
            {
                Id = CIDDOCUMENTO,
                Serie = CSERIEDOCUMENTO,
                Invoice = CFOLIO,
                Date = CFECHA,
                CodeCustumer = CCODIGOCLIENTE,
                NameCustumer = CRAZONSOCIAL,
                Returned = CDEVUELTO,
                ModelDocument = CIDDOCUMENTODE,
                PendingUnits = CUNIDADESPENDIENTES,
                CodeAgent = CCODIGOAGENTE,
                NameAgent = CNOMBREAGENTE,
                IdConceptDocument = CIDCONCEPTODOCUMENTO,
                ConceptDocument = CNOMBRECONCEPTO,
                DestinationDocument = DocDestino,
                GlobalInvoiceMovement = MovFacG
            };
        }
    }
}
