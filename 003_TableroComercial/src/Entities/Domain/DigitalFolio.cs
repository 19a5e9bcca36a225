/*
 * Flat record for one electronic folio, holding approval, emission, cancellation, policy, global
 * billing, payment and currency data as independent auto-properties. Nothing here checks the
 * values or links them to each other or to a document, so each consumer reads only the fields it
 * needs and handles defaults itself.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    internal class DigitalFolio
    {
        public int Id { get; set; }
        public int ModelDocument { get; set; }
        public int IdConcept { get; set; }
        public int IdDocument { get; set; }
        public int IdDocumentWareHouse { get; set; }
        public int IdFirma { get; set; }
        public int NoOrder { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// Invoice and FolioReceived are doubles, so a folio of 125 is held as 125.0 and shows
        /// decimals unless formatted without them.
        /// </summary>
        public double Invoice { get; set; }
        public int NoApproval { get; set; }
        /// <summary>
        /// Every DateTime member here is non-nullable, so an unset approval, emission, cancellation
        /// or validity date reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime ApprovalDate { get; set; }
        public int State { get; set; }
        public int Delivered { get; set; }
        public DateTime EmissionDate { get; set; }
        /// <summary>
        /// The emission time is text kept apart from EmissionDate, as CancellationTime is from
        /// CancellationDate. Combining a date with its time requires parsing the string.
        /// </summary>
        public string EmissionHour { get; set; }
        public string Email { get; set; }
        public string DiskFile { get; set; }
        public int ConceptOrigin { get; set; }
        public DateTime CancellationDate { get; set; }
        public string CancellationTime { get; set; }
        public int DocumentStatus { get; set; }
        public string UUIDRelated { get; set; }
        public string BarcodeFile { get; set; }
        public DateTime HomeValidity { get; set; }
        public DateTime EndTerm { get; set; }
        public string TypeCFD { get; set; }
        public string ReceivedSerie { get; set; }
        public double FolioReceived { get; set; }
        public string RFC { get; set; }
        public string NameCustomer { get; set; }
        public int OriginSystem { get; set; }
        public int PolicyExercise { get; set; }
        public int PolicyType { get; set; }
        public int PolicyNumber { get; set; }
        public string PolicyDescription { get; set; }
        /// <summary>
        /// TOTAL is the only all-caps member, so any code that binds by property name must match
        /// that spelling exactly.
        /// </summary>
        public double TOTAL { get; set; }
        public string AliasDB { get; set; }
        public int TestCertificate { get; set; }
        public string RelatedCancellation { get; set; }
        public int GlobalBillingYear { get; set; }
        public string GlobalBillingPeriodicity { get; set; }
        public string ReasonCancellation { get; set; }
        public string ObservationsXML { get; set; }
        public string UseCFDI { get; set; }
        public string OperationNumber { get; set; }
        public string AccountNumber { get; set; }
        public string GlobalBillingMonth { get; set; }
        public int IdBankDocument { get; set; }
        public string PaymentType { get; set; }
        public string ConfirmationKey { get; set; }
        public int CancellationStatus { get; set; }
        public string RelationshipTypeDocument { get; set; }
        public int RingingOptionsXML { get; set; }
        public string PaymentTime { get; set; }
        public int Export { get; set; }
        public string CurrencyXML { get; set; }
        /// <summary>
        /// ExchangeRate is a string here but a double in DocumentComercial, so moving a rate
        /// between the two needs parsing or formatting.
        /// </summary>
        public string ExchangeRate { get; set; }
        public string RecipientTaxRegime { get; set; }
        public int ErrorManagement { get; set; }
        public string NameAcknowledgment { get; set; }


    }
}
