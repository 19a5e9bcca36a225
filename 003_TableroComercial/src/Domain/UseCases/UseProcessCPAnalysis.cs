/*
 * Works out a payment punctuality score, called CP here, for a customer's documents and sums up
 * how punctual the payments were. GroupPaymentsByDocumentAndValidateExclusions filters the payment
 * rows and groups them by document Id. CalculateDocumentCP scores each group by summing
 * CalculatePaymentCP over its payments. GetCustomerAnalysisByIntegrateInfo then copies the totals
 * into a CustomerAnalysis and clamps the score to 0..200. CalculatePaymentCP adds days and amounts
 * to instance fields under locks, and nothing in the class clears them, so the result reflects
 * every document scored on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Domain.UseCases
{
    class UseProcessCPAnalysis
    {
        #region Global Variable
        /// <summary>
        /// Whole days early for each on-time payment and whole days late for each late one,
        /// averaged into the result; a late row added for an unpaid balance still adds its days.
        /// </summary>
        internal List<int> daysBefore_OnTime = new List<int>();
        internal List<int> daysAfterTime = new List<int>();

        /// <summary>
        /// Separate locks for the on-time and the late accumulators, so the two kinds of update do
        /// not block each other.
        /// </summary>
        private readonly object lockObjectPayTime = new();
        private readonly object lockObjectPayDelay = new();

        /// <summary>
        /// Sums of real payments only; rows marked with a PendingDocument of negative infinity are
        /// left out.
        /// </summary>
        internal double AcuAmountDue = 0;
        internal double AcuAmountOnTime = 0;
        #endregion Global Variable

        #region CP Methods

        /// <summary>
        /// Returns a lazy query: the filter and grouping run only when the caller enumerates it,
        /// and they honour the token then. A single worker is used. With no token source, a new one
        /// that is never cancelled supplies the token.
        /// </summary>
        internal ParallelQuery<IGrouping<int, DocumentAnalysis>> GroupPaymentsByDocumentAndValidateExclusions(List<DocumentAnalysis> listDoc, System.Threading.CancellationTokenSource cancellationTokenSource, DateTime dateCompareDue)
        {
            // Fails at once if cancellation was already requested, before any query is built.
            if(cancellationTokenSource?.IsCancellationRequested == true)
            {
                throw new OperationCanceledException();
            }

            return listDoc
                .AsParallel()
                .WithDegreeOfParallelism(1)
                .WithCancellation(cancellationTokenSource?.Token ?? new System.Threading.CancellationTokenSource().Token)
                .Where(document =>
                {
                    if ( document is null)
                    {
                        return false;
                    }

                    // Drops rows with no payment that are not yet overdue (due on or after the
                    // compare date), and rows with a total of zero or less.
                    if ((document.PaymentAmount <= 0 && document.ExpirationDate.CompareTo(dateCompareDue) >= 0) || document.Total <= 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                })
                .GroupBy(itemSingle => itemSingle.Id);
        }

        /// <summary>
        /// The first row of the group supplies the document data (dates, pending balance). A NaN
        /// remaining balance counts as zero. If more is pending than that balance and the document
        /// is overdue, the pending amount is added as a payment made on the compare date, so it
        /// scores as late.
        /// </summary>
        internal double CalculateDocumentCP(IGrouping<int, DocumentAnalysis> itemGroup, CancellationTokenSource cancellationTokenSource, DateTime dateCompareDue, double remainingBalance)
        {
            var document = itemGroup.First();
            var listDocument = itemGroup.ToList();

            if (double.IsNaN(remainingBalance))
            {
                remainingBalance = 0;
            }

            if (document.PendingDocument > remainingBalance)
            {
                if (document.ExpirationDate.CompareTo(dateCompareDue) == -1)
                {
                    listDocument.Add(new DocumentAnalysis
                    {
                        Id = document.Id,
                        Date = document.Date,
                        Serie = document.Serie,
                        Invoice = document.Invoice,
                        ExpirationDate = document.ExpirationDate,
                        PendingDocument = double.NegativeInfinity,
                        PaymentAmount = document.PendingDocument,
                        SubscriptionDate = dateCompareDue,
                        Total = document.Total
                    });
                }
            }

            // The term counts both ends: issued on day 0 and due on day 29 gives 30 days.
            var daysOfDocumentTerm = (document.ExpirationDate - document.Date).TotalDays + 1; // # of days a concentrate bill for a customer.

            var calculatedCP = double.NaN;
            calculatedCP = listDocument
                .Where(x => x.PaymentAmount > 0)
                .Select(x => CalculatePaymentCP(x, daysOfDocumentTerm))
                .Sum()
                ;
            
            // Division by a zero term or total can give NaN or infinity; such a document then
            // scores 0.
            if (double.IsNaN(calculatedCP) || double.IsInfinity(calculatedCP))
            {
                calculatedCP = 0;
            }

            return calculatedCP;
        }

        /// <summary>
        /// A payment scores 100 when made on the due date, and above or below 100 by the share of
        /// the term it was early or late, weighted by the paid fraction of the total. Example with
        /// a 30-day term and 500 paid of 1000: 5 days early gives (100 + 16.67) × 0.5 = 58.33, and
        /// 10 days late gives (100 − 33.33) × 0.5 = 33.33.
        /// </summary>
        private double CalculatePaymentCP(DocumentAnalysis x, double daysOfDocumentTerm)
        {
            double valueDocPay = 0;
            // DateTime.CompareTo returns only -1, 0 or 1, so these cases cover every date.
            switch (x.SubscriptionDate.CompareTo(x.ExpirationDate))
            {
                case -1:
                case 0: //Pago a tiempo

                    double daysBefore = (x.ExpirationDate - x.SubscriptionDate).TotalDays;
                    double percentageDaysBefore = daysBefore / daysOfDocumentTerm * 100;

                    valueDocPay = (100 + percentageDaysBefore) * (x.PaymentAmount / x.Total);

                    lock(lockObjectPayTime)
                    {
                        daysBefore_OnTime.Add((int)daysBefore);

                        if(!double.IsNegativeInfinity(x.PendingDocument))
                        {
                            AcuAmountOnTime += x.PaymentAmount;
                        }
                    }
                    break;

                case 1: //Pago tardio

                    double daysAfter = (x.SubscriptionDate - x.ExpirationDate).TotalDays;
                    double percentageDaysAfter = daysAfter / daysOfDocumentTerm * 100;

                    valueDocPay = (100 - percentageDaysAfter) * (x.PaymentAmount / x.Total);

                    lock (lockObjectPayDelay)
                    {
                        daysAfterTime.Add((int)daysAfter);

                        if (!double.IsNegativeInfinity(x.PendingDocument))
                        {
                            AcuAmountDue += x.PaymentAmount;
                        }
                    }
                    break;
            }

            return valueDocPay;
        }

        /// <summary>
        /// With a customer, the identity fields are copied and AnalyzeFrom is set from dateForRepo,
        /// or today when it is absent. Without one, only the score, dates, counts and accumulated
        /// totals are filled.
        /// </summary>
        internal CustomerAnalysis GetCustomerAnalysisByIntegrateInfo(List<DocumentAnalysis> listDoc, double CPCustomer, DateTime dateCompareDue, CustomerAnalysis customer = null, DateTime? dateForRepo = null)
        {
            if (customer != null)
            {
                var customerbyResult = new CustomerAnalysis
                {
                    Id = customer.Id,
                    Code = customer.Code,
                    Name = customer.Name,
                    CreditDays = customer.CreditDays,
                    CreditLimit = customer.CreditLimit,
                    Number = customer.Number,

                    IdCustomer = customer.Id
                };

                // Clamps the score: 250 becomes 200 and -5 becomes 0.
                customerbyResult.CPCustomer = CPCustomer < 0 ? 0 : CPCustomer > 200 ? 200 : CPCustomer;
                customerbyResult.LastUpdate = dateCompareDue;
                // Counts distinct document Ids, so several payments on one document count once.
                customerbyResult.TotalSales = listDoc.Select(x => x.Id).Distinct().Count();

                customerbyResult.PaymentTimeAmount = AcuAmountOnTime;
                // Rounds the average up: days of 2 and 3 give 2.5, stored as 3; an empty list
                // gives 0.
                customerbyResult.PaymentTimeDay = (int)Math.Ceiling(daysBefore_OnTime?.Any() == true ? daysBefore_OnTime.Average() : 0); //# of days a concentrate bill for all customers, do be zero check
                customerbyResult.DelayPaymentAmount = AcuAmountDue;
                customerbyResult.DelayPaymentDay = (int)Math.Ceiling(daysAfterTime?.Any() == true ? daysAfterTime.Average() : 0); //# of days a concentrate bill for all customers, do be zero check
                customerbyResult.AnalyzeFrom = dateForRepo ?? DateTime.Today;

                return customerbyResult;
            }

            var customerbyResultAlternative = new CustomerAnalysis // Solo en caso de un cliente
            {
                CPCustomer = CPCustomer < 0 ? 0 : CPCustomer > 200 ? 200 : CPCustomer,
                LastUpdate = dateCompareDue
            };
            customerbyResultAlternative.TotalSales = listDoc.Select(x => x.Id).Distinct().Count();

            customerbyResultAlternative.PaymentTimeAmount = AcuAmountOnTime;
            customerbyResultAlternative.PaymentTimeDay = (int)Math.Ceiling(daysBefore_OnTime?.Any() == true ? daysBefore_OnTime.Average() : 0); //# of days a concentrate bill for all customers, do be zero check
            customerbyResultAlternative.DelayPaymentAmount = AcuAmountDue;
            customerbyResultAlternative.DelayPaymentDay = (int)Math.Ceiling(daysAfterTime?.Any() == true ? daysAfterTime.Average() : 0); //# of days a concentrate bill for all customers, do be zero check

            return customerbyResultAlternative;
        }

        #endregion
    }
}
