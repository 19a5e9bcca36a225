/*
 * Drives UseProcessCPAnalysis as the analysis dialogs do. Documents are grouped by id with
 * exclusions applied, and each group receives a CP score. The scores are averaged, weighted by
 * document total, and then folded into a CustomerAnalysis together with payment figures. The tests
 * cover the weighting, which documents are excluded, how an overdue remainder is scored against
 * the tolerated balance, clamping of the final score, and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Entities.Domain;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>Customer payment analysis (CP) through UseProcessCPAnalysis, joined as the analysis dialogs join it.</summary>
    public class CustomerPaymentAnalysisTests
    {
        /// <summary>
        /// Analysis date shared by most tests; Doc fixes every issue date to Jan 1, 2024.
        /// </summary>
        static readonly DateTime Due = new DateTime(2024, 3, 1);

        static DocumentAnalysis Doc(int id, double total, double paid, DateTime paidOn, DateTime expiration, double pending = 0) => new DocumentAnalysis
        {
            Id = id, Date = new DateTime(2024, 1, 1), ExpirationDate = expiration, Total = total,
            PaymentAmount = paid, SubscriptionDate = paidOn, PendingDocument = pending
        };

        /// <summary>Groups, scores each document and weights the scores by document total, as the dialogs do.</summary>
        static (double cp, UseProcessCPAnalysis process) Score(List<DocumentAnalysis> docs, double remainingBalance = 0)
        {
            var process = new UseProcessCPAnalysis();
            // Each group's score is multiplied by the Total of its first document, taken as the
            // document total; dividing by the sum of those totals gives the weighted mean, or 0
            // when no group survives.
            var sums = process.GroupPaymentsByDocumentAndValidateExclusions(docs, new CancellationTokenSource(), Due)
                .Select(group => (cp: process.CalculateDocumentCP(group, new CancellationTokenSource(), Due, remainingBalance), total: group.First().Total))
                .Aggregate((cp: 0d, total: 0d), (acc, x) => (acc.cp + x.cp * x.total, acc.total + x.total));
            return (sums.total != 0 ? sums.cp / sums.total : 0, process);
        }

        [Fact]
        public void CustomerScoreWeightsEarlyOnTimeAndLatePaymentsByDocumentTotal()
        {
            var jan30 = new DateTime(2024, 1, 30); // 30-day term counting both ends
            var docs = new List<DocumentAnalysis>
            {
                Doc(1, 1000, 1000, new DateTime(2024, 1, 20), jan30),  // 10 days early: 133.33
                Doc(2, 3000, 1500, jan30, jan30),                      // on the due date: 50
                Doc(2, 3000, 1500, new DateTime(2024, 2, 9), jan30),   // 10 days late: 33.33
            };
            var (cp, process) = Score(docs);
            var customer = new CustomerAnalysis { Id = 7, Code = "C7", Name = "Cliente" };

            var result = process.GetCustomerAnalysisByIntegrateInfo(docs, cp, Due, customer, new DateTime(2023, 6, 1));

            // Document 2's two half payments contribute 50 and 33.33, summed to 83.33; weighting
            // by total gives (133.33 × 1000 + 83.33 × 3000) / 4000 ≈ 95.83.
            Assert.Equal((133.3333 * 1000 + 83.3333 * 3000) / 4000, result.CPCustomer, 3);
            Assert.Equal((7, "C7", 2), (result.IdCustomer, result.Code, result.TotalSales));
            // By timing, the 1000 paid early plus the 1500 paid on the due date give 2500 on time,
            // and the 1500 paid ten days late is the delay amount, with 10 delay days.
            Assert.Equal((2500d, 5, 1500d, 10), (result.PaymentTimeAmount, result.PaymentTimeDay, result.DelayPaymentAmount, result.DelayPaymentDay));
            Assert.Equal((Due, new DateTime(2023, 6, 1)), (result.LastUpdate, result.AnalyzeFrom));
        }

        [Fact]
        public void DocumentsWithoutTotalOrUnpaidAndNotYetDueAreLeftOut()
        {
            var docs = new List<DocumentAnalysis>
            {
                null,
                Doc(3, 0, 100, Due, Due),                         // no total
                Doc(4, 500, 0, Due, Due),                         // unpaid, due on the analysis date itself
                Doc(5, 500, 0, Due, new DateTime(2024, 2, 1)),    // unpaid and overdue
                Doc(6, 500, 500, Due, new DateTime(2024, 4, 1)),  // paid before being due
            };

            // Only 5, unpaid and overdue, and 6, paid, survive; the null entry, the zero-total
            // document and the unpaid one due exactly on the analysis date are dropped.
            var groups = new UseProcessCPAnalysis().GroupPaymentsByDocumentAndValidateExclusions(docs, new CancellationTokenSource(), Due);

            Assert.Equal(new[] { 5, 6 }, groups.Select(g => g.Key).OrderBy(k => k));
        }

        [Fact]
        public void OverdueRemainderAboveTheToleratedBalanceCountsAsPaidLateOnTheAnalysisDate()
        {
            // 400 of 1000 paid on the due date; 600 still owed, 10 days overdue on Feb 9.
            var due = new DateTime(2024, 1, 30);
            // Docs() builds a new list on each call, so the grouping and the customer summary each
            // get their own instances.
            List<DocumentAnalysis> Docs() => new List<DocumentAnalysis> { Doc(8, 1000, 400, due, due, pending: 600) };
            var process = new UseProcessCPAnalysis();
            var group = process.GroupPaymentsByDocumentAndValidateExclusions(Docs(), new CancellationTokenSource(), new DateTime(2024, 2, 9)).Single();

            double cp = process.CalculateDocumentCP(group, new CancellationTokenSource(), new DateTime(2024, 2, 9), double.NaN);
            var result = process.GetCustomerAnalysisByIntegrateInfo(Docs(), cp, new DateTime(2024, 2, 9));

            // Trace: the 400 paid on time scores 100 × 0.4 = 40; the 600 remainder, 10 days late
            // on a 30-day term, scores (100 − 10/30 × 100) × 0.6 = 40, for a total of 80.
            Assert.Equal(40 + (100 - 10 / 30.0 * 100) * 0.6, cp, 6);
            // The remainder adds its delay in days, not its amount.
            Assert.Equal((400d, 0d, 10), (result.PaymentTimeAmount, result.DelayPaymentAmount, result.DelayPaymentDay));
            // A remainder within the tolerated balance is not scored.
            Assert.Equal(40, new UseProcessCPAnalysis().CalculateDocumentCP(group, new CancellationTokenSource(), new DateTime(2024, 2, 9), 600), 6);
        }

        [Fact]
        public void CustomerScoreIsClampedAndWithoutCustomerOnlyScoreAndFiguresAreFilled()
        {
            var process = new UseProcessCPAnalysis();
            var docs = new List<DocumentAnalysis> { Doc(1, 100, 100, Due, Due) };

            // A score of 250 comes back capped at 200, and on the next line −5 is raised to 0.
            Assert.Equal(200, process.GetCustomerAnalysisByIntegrateInfo(docs, 250, Due, new CustomerAnalysis { Id = 1 }).CPCustomer);
            var alone = process.GetCustomerAnalysisByIntegrateInfo(docs, -5, Due);
            Assert.Equal((0d, 0, null, 1, default(DateTime)), (alone.CPCustomer, alone.IdCustomer, alone.Name, alone.TotalSales, alone.AnalyzeFrom));
        }

        [Fact]
        public void CancelledAnalysisStopsBeforeGrouping()
        {
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();

            // The token is cancelled before the call, so even an empty list throws instead of
            // returning no groups.
            Assert.Throws<OperationCanceledException>(() => new UseProcessCPAnalysis().GroupPaymentsByDocumentAndValidateExclusions(new List<DocumentAnalysis>(), cancelled, Due));
        }
    }
}
