/*
 * Ranks product sales into ABC classes and checks the order, class, position and running share
 * that each item receives. Products are built by passing movement lines through
 * UseMovementRecordsProcessor and converting them to ABCEntity. They are then handed to
 * CalculateValuesOnSelector on a subclass instance created without any constructor running. The
 * Abc helper reduces a ranked item's entry for one measure to a tuple that the asserts can
 * compare.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>
    /// ABC classification: ABCReportsViewModelBase.CalculateValuesOnSelector, the ranking the ABC
    /// reports run after the movement processor.
    /// </summary>
    public class AbcClassificationTests
    {
        /// <summary>
        /// An ABC report whose ranking the tests call. It is made without running the base
        /// constructor, which builds WPF-typed progress and button models that Mono cannot load.
        /// </summary>
        private class AbcReport : ABCReportsViewModelBase
        {
            /// <summary>
            /// GetUninitializedObject returns an instance whose fields are all default and whose
            /// constructors never ran; the ranking is materialised with ToList so the asserts can
            /// index it.
            /// </summary>
            internal static List<ABCEntity> Rank(List<ABCEntity> items, ABCPropertyValue by) =>
                ((AbcReport)FormatterServices.GetUninitializedObject(typeof(AbcReport))).CalculateValuesOnSelector(items, by).ToList();
            /// <summary>
            /// These overrides do nothing; CreateExcel returns an already completed task holding
            /// true.
            /// </summary>
            protected override void ExecuteHelpCommand(object obj) { }
            protected override void ExecuteClassifiersCommand(object obj) { }
            protected override Task<bool> CreateExcel(string filename, List<ABCEntity> list, CancellationTokenSource cancellationTokenSource) => Task.FromResult(true);
        }

        static (string cls, int number, double cumulative) Abc(ABCEntity item, ABCPropertyValue by)
        {
            var props = item.DictionaryPropsABCValue[by];
            // Rounding the cumulative share to six places lets the asserts compare doubles such as
            // 0.95 exactly despite summation error.
            return (props.Classification, props.Number, System.Math.Round(props.CumulativePartInv, 6));
        }

        [Fact]
        public void ProductSalesAreRankedIntoABCByRunningShareOfNet()
        {
            var processor = new UseMovementRecordsProcessor();
            var filter = new FilterAnalysisABC { ModelDocument = "3,4,5,6" };
            // The nets 15, 50, 5 and 30 total 100, so each share is the net divided by 100; ids
            // follow list order, 1 to 4.
            var lines = new[] { 15.0, 50, 5, 30 }.Select((net, i) => new DocumentMovent
            {
                ModelDocument = 4, IdProduct = i + 1, CodeProduct = $"P{i + 1}", NameProduct = "Producto\nlargo", Units = 1, SalesAmount = net
            });
            var products = lines.Select(line => processor.TransformItemByWay(filter, line, ModeReportGeneration.summarized, ByWay.Product).ToABCEntity(ByWay.Product)).ToList();

            var ranked = AbcReport.Rank(products, ABCPropertyValue.Net);

            // Sorted by net descending, 50, 30, 15 and 5 give running shares 0.5, 0.8, 0.95 and
            // 1.0, which the next assert pairs with classes A, A, B and C.
            Assert.Equal(new[] { 2, 4, 1, 3 }, ranked.Select(x => x.Id));
            Assert.Equal(new[] { ("A", 1, 0.5), ("A", 2, 0.8), ("B", 3, 0.95), ("C", 4, 1.0) }, ranked.Select(x => Abc(x, ABCPropertyValue.Net)));
            Assert.Equal("Producto largo", ranked[0].Name);
            Assert.Null(products[0].DictionaryPropsABCValue); // the ranking works on copies
        }

        [Fact]
        public void ClassMovesOneStepAtATime()
        {
            // 96% alone passes the C limit but the first item is A; the next one can only reach B.
            var ranked = AbcReport.Rank(new List<ABCEntity> { new ABCEntity { Id = 1, Utility = 4 }, new ABCEntity { Id = 2, Utility = 96 } }, ABCPropertyValue.Utility);

            Assert.Equal(new[] { ("A", 1, 0.96), ("B", 2, 1.0) }, ranked.Select(x => Abc(x, ABCPropertyValue.Utility)));
        }

        [Fact]
        public void NothingSoldLeavesEverythingInClassA()
        {
            // Both items have zero units, so each share divides zero by zero and is NaN; the
            // asserts still require class A for every item.
            var ranked = AbcReport.Rank(new List<ABCEntity> { new ABCEntity { Id = 1 }, new ABCEntity { Id = 2 } }, ABCPropertyValue.Units);

            Assert.All(ranked, x => Assert.Equal("A", x.DictionaryPropsABCValue[ABCPropertyValue.Units].Classification));
            Assert.True(double.IsNaN(ranked[0].DictionaryPropsABCValue[ABCPropertyValue.Units].RelativePartInv));
        }
    }
}
