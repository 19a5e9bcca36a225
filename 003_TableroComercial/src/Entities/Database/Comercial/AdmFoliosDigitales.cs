using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database.Comercial
{
    /// <summary>
    /// Digital folio record of admFoliosDigitales for one document. The CFDI 4.0 data (use of
    /// CFDI, export key, tax regime, global billing, payment and currency fields) is kept in the
    /// bank and authorization columns, which is why those columns map to unrelated names.
    /// </summary>
    class AdmFoliosDigitales
    {
        public int CIDFOLDIG { get; set; }
        public int CIDDOCTODE { get; set; }
        public int CIDCPTODOC { get; set; }
        public int CIDDOCTO { get; set; }
        public int CIDDOCALDI { get; set; }
        public int CIDFIRMARL { get; set; }
        public int CNOORDEN { get; set; }
        public string CSERIE { get; set; }
        public double CFOLIO { get; set; }
        public int CNOAPROB { get; set; }
        public DateTime CFECAPROB { get; set; }
        public int CESTADO { get; set; }
        public int CENTREGADO { get; set; }
        public DateTime CFECHAEMI { get; set; }
        /// <summary>
        /// Emission time is text kept apart from CFECHAEMI; the pair reaches EmissionDate and
        /// EmissionHour separately, and CHORACANC does the same for the cancellation.
        /// </summary>
        public string CHORAEMI { get; set; }
        public string CEMAIL { get; set; }
        public string CARCHDIDIS { get; set; }
        public int CIDCPTOORI { get; set; }
        public DateTime CFECHACANC { get; set; }
        public string CHORACANC { get; set; }
        public int CESTRAD { get; set; }
        public string CCADPEDI { get; set; }
        public string CARCHCBB { get; set; }
        public DateTime CINIVIG { get; set; }
        public DateTime CFINVIG { get; set; }
        public string CTIPO { get; set; }
        public string CSERIEREC { get; set; }
        public double CFOLIOREC { get; set; }
        public string CRFC { get; set; }
        public string CRAZON { get; set; }
        public int CSISORIGEN { get; set; }
        public int CEJERPOL { get; set; }
        public int CTIPOPOL { get; set; }
        public int CNUMPOL { get; set; }
        public string CTIPOLDESC { get; set; }
        public double CTOTAL { get; set; }
        public string CALIASBDCT { get; set; }
        public int CCFDPRUEBA { get; set; }
        public string CDESESTADO { get; set; }
        public int CPAGADOBAN { get; set; }
        public string CREFEREN01 { get; set; }
        public string COBSERVA01 { get; set; }
        public string CCODCONCBA { get; set; }
        public string CDESCONCBA { get; set; }
        public string CNUMCTABAN { get; set; }
        public string CFOLIOBAN { get; set; }
        public int CIDDOCDEBA { get; set; }
        public string CUSUAUTBAN { get; set; }
        public string CUUID { get; set; }
        /// <summary>
        /// The three bank user and authorization pairs hold six CFDI values: ints CUSUBAN01 to 03
        /// become CancellationStatus, RingingOptionsXML and Export, and strings CAUTUSBA01 to 03
        /// become RelationshipTypeDocument, PaymentTime and CurrencyXML.
        /// </summary>
        public int CUSUBAN01 { get; set; }
        public string CAUTUSBA01 { get; set; }
        public int CUSUBAN02 { get; set; }
        public string CAUTUSBA02 { get; set; }
        public int CUSUBAN03 { get; set; }
        public string CAUTUSBA03 { get; set; }
        /// <summary>
        /// The three authorization descriptions carry ExchangeRate, RecipientTaxRegime and
        /// GlobalBillingMonth, all as text.
        /// </summary>
        public string CDESCAUT01 { get; set; }
        public string CDESCAUT02 { get; set; }
        public string CDESCAUT03 { get; set; }
        public int CERRORVAL { get; set; }
        public string CACUSECAN { get; set; }

        /// <summary>
        /// Copies every column one to one into the domain folio.
        /// </summary>
        public DigitalFolio ToDomain()
        {
            // Object initializer with no checks: a null string column stays null, and a DateTime
            // the reader never set stays DateTime.MinValue in the domain object.
            return new DigitalFolio()
            {
                Id = CIDFOLDIG,
                ModelDocument = CIDDOCTODE,
                IdConcept = CIDCPTODOC,
                IdDocument = CIDDOCTO,
                IdDocumentWareHouse = CIDDOCALDI,
                IdFirma = CIDFIRMARL,
                NoOrder = CNOORDEN,
                Serie = CSERIE,
                Invoice = CFOLIO,
                NoApproval = CNOAPROB,
                ApprovalDate = CFECAPROB,
                State = CESTADO,
                Delivered = CENTREGADO,
                EmissionDate = CFECHAEMI,
                EmissionHour = CHORAEMI,
                Email = CEMAIL,
                DiskFile = CARCHDIDIS,
                ConceptOrigin = CIDCPTOORI,
                CancellationDate = CFECHACANC,
                CancellationTime = CHORACANC,
                DocumentStatus = CESTRAD,
                UUIDRelated = CCADPEDI,
                BarcodeFile = CARCHCBB,
                HomeValidity = CINIVIG,
                EndTerm = CFINVIG,
                TypeCFD = CTIPO,
                ReceivedSerie = CSERIEREC,
                FolioReceived = CFOLIOREC,
                RFC = CRFC,
                NameCustomer = CRAZON,
                OriginSystem = CSISORIGEN,
                PolicyExercise = CEJERPOL,
                PolicyType = CTIPOPOL,
                PolicyNumber = CNUMPOL,
                PolicyDescription = CTIPOLDESC,
                TOTAL = CTOTAL,
                AliasDB = CALIASBDCT,
                TestCertificate = CCFDPRUEBA,
                RelatedCancellation = CDESESTADO,
                GlobalBillingYear = CPAGADOBAN,
                GlobalBillingPeriodicity = CREFEREN01,
                ReasonCancellation = COBSERVA01,
                ObservationsXML = CCODCONCBA,
                UseCFDI = CDESCONCBA,
                OperationNumber = CNUMCTABAN,
                AccountNumber = CFOLIOBAN,
                IdBankDocument = CIDDOCDEBA,
                PaymentType = CUSUAUTBAN,
                ConfirmationKey = CUUID,
                CancellationStatus = CUSUBAN01,
                RelationshipTypeDocument = CAUTUSBA01,
                RingingOptionsXML = CUSUBAN02,
                PaymentTime = CAUTUSBA02,
                Export = CUSUBAN03,
                CurrencyXML = CAUTUSBA03,
                ExchangeRate = CDESCAUT01,
                RecipientTaxRegime = CDESCAUT02,
                GlobalBillingMonth = CDESCAUT03,
                ErrorManagement = CERRORVAL,
                NameAcknowledgment = CACUSECAN
            };
        }
    }
}
