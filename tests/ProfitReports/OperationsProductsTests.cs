using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Xunit;

namespace TableroComercial.Tests.ProfitReports
{
    /// <summary>
    /// Products tab of a customer's operations (ProductsOfCustomer layout): how a line counts before
    /// the rows of one product and agent are merged.
    /// </summary>
    public class OperationsProductsTests
    {
        [Fact]
        public void ReturnLineSubtractsItsVisibleAmountsToo()
        {
            var line = new DocumentMovent { ModelDocument = 5, Units = 2, SalesAmount = 100, Discount = 10, AmountCost = 60 };

            var counted = new UseMovementRecordsProcessor().TransformItemByWay(new FilterReport { ModelDocument = "4,5" }, line,
                ModeReportGeneration.ProductsOfCustomer, ByWay.Product);

            Assert.Equal((-2d, -100d, -10d, -60d, -30d), (counted.UnitsHidden, counted.SalesAmount, counted.Discount, counted.AmountCost, counted.Utility));
        }
    }
}
