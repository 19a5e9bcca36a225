/*
 * Flat record of one commercial document: identity, dates, parties, currency, status flags,
 * amounts, taxes, retentions, discounts, shipping data, payment terms and electronic-document
 * markers. The code and name fields at the end, plus the movement and subscription figures, carry
 * joined or derived values next to the raw ids. Every member is an unchecked auto-property, so
 * consistency between related fields depends entirely on whoever fills the row.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    internal class DocumentComercial
    {
        public int Id { get; set; }
        public int ModelDocument { get; set; }
        public int IdConcept { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// Invoice is a double, as in DigitalFolio, so folio numbers are carried as floating point.
        /// </summary>
        public double Invoice { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// IdCustomer and IdAgent sit apart from the CodeCustomer, NameCustomer, CodeAgent and
        /// NameAgent text at the end of the class. Nothing here keeps the id and the text in step,
        /// so a loader must fill both.
        /// </summary>
        public int IdCustomer { get; set; }
        public string NameCustomerDoc { get; set; }
        public string RFC { get; set; }
        public int IdAgent { get; set; }
        /// <summary>
        /// All DateTime members are non-nullable, so an unset expiration, prompt-payment, delivery,
        /// interest or extra date reads as DateTime.MinValue.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public DateTime PromptPaymentDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public DateTime InterestDate { get; set; }
        public int IdCurrency { get; set; }
        /// <summary>
        /// ExchangeRate is a double here but a string in DigitalFolio.
        /// </summary>
        public double ExchangeRate { get; set; }
        public string Reference { get; set; }
        public string Observations { get; set; }
        public int Nature { get; set; }
        public int IdSourceDocument { get; set; }
        public int Template { get; set; }
        public int UseClient { get; set; }
        public int UseProvider { get; set; }
        /// <summary>
        /// Affected, Printed, Canceled and Returned are ints rather than bools, so status tests
        /// compare numbers.
        /// </summary>
        public int Affected { get; set; }
        public int Printed { get; set; }
        public int Canceled { get; set; }
        public int Returned { get; set; }
        public int IdPrepoliza { get; set; }
        public int IdPrepolizaCanceled { get; set; }
        public int FinancialStatement { get; set; }
        /// <summary>
        /// Net, the taxes, retentions, discounts, spent amounts and Total are stored side by side.
        /// Nothing here computes Total from the others.
        /// </summary>
        public double Net { get; set; }
        public double Tax1 { get; set; }
        public double Tax2 { get; set; }
        public double Tax3 { get; set; }
        public double Retention1 { get; set; }
        public double Retention2 { get; set; }
        public double MovementDiscount { get; set; }
        public double DiscountDoc1 { get; set; }
        public double DiscountDoc2 { get; set; }
        public double Spent1 { get; set; }
        public double Spent2 { get; set; }
        public double Spent3 { get; set; }
        public double Total { get; set; }
        public double OutstandingBalance { get; set; }
        public double TotalUnits { get; set; }
        public double DiscountPromptPayment { get; set; }
        /// <summary>
        /// The tax, retention and interest percentages are plain doubles with no range check.
        /// </summary>
        public double TaxPercentage1 { get; set; }
        public double TaxPercentage2 { get; set; }
        public double TaxPercentage3 { get; set; }
        public double RetentionPercentage1 { get; set; }
        public double RetentionPercentage2 { get; set; }
        public double InterestPercentage { get; set; }
        public string ExtraText { get; set; }
        public string ExtraText2 { get; set; }
        public string ExtraText3 { get; set; }
        public DateTime ExtraDate { get; set; }
        public double ExtraAmount1 { get; set; }
        public double ExtraAmount2 { get; set; }
        public double ExtraAmount3 { get; set; }
        public double ExtraAmount4 { get; set; }
        public string Addressee { get; set; }
        public string GuideNumber { get; set; }
        public string Messaging { get; set; }
        public string MessagingAccount { get; set; }
        public double BoxNumber { get; set; }
        public double Weight { get; set; }
        public int FlagObservations { get; set; }
        public int FlagShipment { get; set; }
        public int FlagCreditConditions { get; set; }
        public int FlagBills { get; set; }
        public double PendingUnits { get; set; }
        /// <summary>
        /// Timestamp is text and IdCheckPayment is a double, unlike the integer ids around them.
        /// </summary>
        public string Timestamp { get; set; }
        public double IdCheckPayment { get; set; }
        public int OriginSystem { get; set; }
        public int IsCFD { get; set; }
        public int HaveCFD { get; set; }
        public string ExpeditionLocation { get; set; }
        public string PaymentMethod { get; set; }
        public int NumberPayments { get; set; }
        public int QuantityPartialities { get; set; }
        public string TermsPayment { get; set; }
        public string User { get; set; }
        public int IdProject { get; set; }
        public int IdAccount { get; set; }
        public int IdCopyOf { get; set; }
        public string VersionScheme { get; set; }
        public string CodeConcept { get; set; }
        public string NameConcept { get; set; }

        public string CodeAgent { get; set; }
        public string NameAgent { get; set; }

        public string CodeCustomer { get; set; }
        public string NameCustomer { get; set; }

        /// <summary>
        /// UnitsMovement, DestinationDocument and GlobalInvoiceMovement echo fields of
        /// AnalysisMaxMin but are plain independent values on this class.
        /// </summary>
        public double UnitsMovement { get; set; }

        public int DestinationDocument { get; set; }

        public int GlobalInvoiceMovement { get; set; }

        public double Subscriber { get; set; }

        public double SubscriberPorcentaje { get; set; }

        public double TimelySubscription { get; set; }

        public double ExpiredSubscription { get; set; }
    }
}
