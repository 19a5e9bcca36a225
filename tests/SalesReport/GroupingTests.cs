/*
 * Exercises two grouping helpers on small integer inputs: the header-and-elements view of a
 * grouping, and the paging of a group's records, asserting on what each returns.
 */
using System.Linq;
using Tablero_Comercial.Domain.Enums;
using Xunit;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

namespace TableroComercial.Tests.SalesReport
{
    /// <summary>The grouping helpers behind the sales report's style ranges and detailed pages.</summary>
    public class GroupingTests
    {
        [Fact]
        public void GroupedStylesKeepEveryColumnAfterTheHeader()
        {
            // Grouping every index under key 0 gives one group; its first element, 3, becomes the
            // header while all three values stay in Elements.
            var style = new[] { 3, 4, 7 }.GroupBy(index => 0).First().GetHeaderAndEnumerable();

            Assert.Equal(3, style.Header);
            Assert.Equal(new[] { 3, 4, 7 }, style.Elements);
        }

        [Fact]
        public void OwnerLargerThanThePageStartsTheFirstPageWithTheHeader()
        {
            var group = new GroupEntity<int, int>(7, new[] { new GroupRecord<int, int>(1, Enumerable.Range(1, 20)) });

            var page = Assert.Single(group.SplitRecordsOnGroupRecord(10, 50));

            Assert.False(page.IsEntityUsePreview);
            Assert.Equal(20, Assert.Single(page.CollectionEntity).CollectionRecord.Count);
        }
    }
}
