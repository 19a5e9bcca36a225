/*
 * Pins how TransformItemByWay turns one sales line into hidden totals: units, sales, discount,
 * cost, utility and margin, signed and scaled by the line's model and its links to other
 * documents. Each test builds lines with Line, runs them through Transform in summarized mode with
 * the default model filter, and compares the six hidden fields as one tuple. A null result means
 * the line adds nothing to the totals.
 */
using System;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>UseMovementRecordsProcessor.TransformItemByWay: how each sales line counts towards the reports.</summary>
    public class MovementRecordsTests
    {
        /// <summary>
        /// Default filter for every Transform call: document models 3 to 6, given as a
        /// comma-separated list.
        /// </summary>
        static readonly FilterAnalysisABC Sales = new FilterAnalysisABC { ModelDocument = "3,4,5,6" };

        /// <summary>
        /// Defaults of 10 units, 1000 sales, 50 discount and 700 cost give utility 1000 - 50 - 700
        /// = 250 and margin 250 / 950 = 0.2632 in the assertions below.
        /// </summary>
        static DocumentMovent Line(int model, double units = 10, double sales = 1000, double discount = 50, double cost = 700) => new DocumentMovent
        {
            ModelDocument = model, Units = units, SalesAmount = sales, Discount = discount, AmountCost = cost
        };

        /// <summary>
        /// A null filter falls back to Sales, and the generation mode is always summarized, so only
        /// the line and the way vary between tests.
        /// </summary>
        static DocumentMovent Transform(DocumentMovent line, ByWay way = ByWay.Product, FilterAnalysisABC filter = null) =>
            new UseMovementRecordsProcessor().TransformItemByWay(filter ?? Sales, line, ModeReportGeneration.summarized, way);

        /// <summary>
        /// Tuple order is units, sales, discount, cost, utility, margin, the same order as every
        /// expected tuple.
        /// </summary>
        static (double, double, double, double, double, double) Hidden(DocumentMovent x) =>
            (x.UnitsHidden, x.SalesAmountHidden, x.DiscountHidden, x.AmountCostHidden, x.UtilityHidden, x.MarginHidden);

        [Fact]
        public void InvoiceLineCountsInFullRoundedToTheConfiguredPlaces()
        {
            // Worked numbers: sales 100.456 becomes 100.46, discount 10.004 becomes 10.00 and cost
            // 60.123 becomes 60.12, so utility is 100.46 - 10.00 - 60.12 = 30.34 and margin is
            // 30.34 / 90.46 = 0.3354.
            var line = Line(4, units: 3, sales: 100.456, discount: 10.004, cost: 60.123);

            var counted = Transform(line);

            Assert.Equal((3, 100.46, 10.00, 60.12, 30.34, 0.3354), Hidden(counted));
            // The visible SalesAmount and Utility carry the rounded values, but only on the
            // returned object.
            Assert.Equal((100.46, 30.34), (counted.SalesAmount, counted.Utility));
            Assert.Equal(100.456, line.SalesAmount); // the caller's line is not changed
        }

        [Fact]
        public void LinesPassedOnToAnotherDocumentCountOnlyTheirShare()
        {
            // A delivery note invoiced in part counts its pending units; a reservation sent on to an invoice, the units that went there.
            var pending = Line(3); pending.DestinationDocument = 4; pending.PendingUnits = 3;
            // Four of the ten units went on to the destination, so every amount is scaled by 4 /
            // 10.
            var reserved = Line(3); reserved.Returned = 1; reserved.DestinationMovent = 6; reserved.DestinationDocument = 4; reserved.UnitsDestination = 4;
            var settled = Line(3); settled.DestinationDocument = 4;

            // Three pending units of ten scale each amount by 0.3: 300, 15 and 210, utility 75.
            // The margin stays 75 / 285 = 0.2632, because scaling does not change the ratio.
            Assert.Equal((3, 300, 15, 210, 75, 0.2632), Hidden(Transform(pending)));
            Assert.Equal((4, 400, 20, 280, 100, 0.2632), Hidden(Transform(reserved)));
            Assert.Null(Transform(settled)); // nothing pending: adds nothing
        }

        [Fact]
        public void ReturnsSubtractAndOnTheAgentWayKeepVisibleDiscountAndCost()
        {
            var byProduct = Transform(Line(5));
            var byAgent = Transform(Line(5), ByWay.Agent);

            // A return (model 5) negates units, sales, discount, cost and utility, while the
            // margin keeps its positive sign.
            Assert.Equal((-10, -1000, -50, -700, -250, 0.2632), Hidden(byProduct));
            Assert.Equal((-1000d, -50d, -700d), (byProduct.SalesAmount, byProduct.Discount, byProduct.AmountCost));
            Assert.Equal(Hidden(byProduct), Hidden(byAgent));
            // The hidden totals are the same on both ways; only the visible discount and cost
            // differ, negated by product and left positive by agent.
            Assert.Equal((-1000d, 50d, 700d), (byAgent.SalesAmount, byAgent.Discount, byAgent.AmountCost));
        }

        [Fact]
        public void RejectedUnclassifiedAndDroppedLinesAddNothing()
        {
            // A negative unit count, a negative pending count and a Returned value with no
            // destination each make the line add nothing.
            var negative = Line(4, units: -1);
            var negativePending = Line(4); negativePending.PendingUnits = -2;
            var unknownReturn = Line(4); unknownReturn.Returned = 2;
            // This global-invoice movement and verifier pair gives null when the filter lists only
            // model 4, but a result under the full 3,4,5,6 filter.
            var cancelledInvoice = Line(4); cancelledInvoice.GlobalInvoiceMovement = 4; cancelledInvoice.GlobalInvoiceVerifier = 101;

            Assert.All(new[] { Transform(negative), Transform(negativePending), Transform(unknownReturn),
                               Transform(cancelledInvoice, filter: new FilterAnalysisABC { ModelDocument = "4" }) }, Assert.Null);
            // With every model in the filter, the same invoice line counts.
            Assert.NotNull(Transform(cancelledInvoice));
        }

        [Fact]
        public void FilterMustBeAReportOrABCFilterWithAKnownModelList()
        {
            // A filter of any type other than the filter classes is cast inside the method, so a
            // plain object fails with InvalidCastException.
            Assert.Throws<InvalidCastException>(() => new UseMovementRecordsProcessor().TransformItemByWay(new object(), Line(4), ModeReportGeneration.summarized, ByWay.Product));

            // With a model list of "7", the line comes back non-null but untouched: its hidden
            // totals stay zero and its visible sales stay at 1000.
            var untouched = Transform(Line(4), filter: new FilterAnalysisABC { ModelDocument = "7" });
            Assert.Equal((0, 0, 0, 0, 0, 0), Hidden(untouched));
            Assert.Equal(1000, untouched.SalesAmount);
        }
    }
}
