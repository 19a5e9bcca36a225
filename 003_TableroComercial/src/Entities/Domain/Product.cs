using Tablero_Comercial.UI.Dashboard.SalesandTops;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Product totals for charts; amounts come from Amount.
    /// </summary>
    class Product : Amount
    {
        #region Helpers

        public int Id { get; set; }

        public int Number { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public double Units { get; set; }

        public DateTime Date { get; set; }

        public int TypeProduct { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the Amount fields too except those not listed; does not implement ICloneable, so
        /// callers cast the result.
        /// </summary>
        public object Clone()
        {
            return new Product
            {
                Id = Id,
                Number = Number,
                Code = Code,
                Name = Name,
                Units = Units,
                Date = Date,
                TypeProduct = TypeProduct,


                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin
            };
        }

        /// <summary>
        /// The chart value is SalesAmount, not Utility.
        /// </summary>
        public ItemGrafica ToItemGrafica()
        {
            return new ItemGrafica
            {
                Id = Id,
                Description = Name,
                Value = SalesAmount
            };
        }
        #endregion

        #region Figures

        /// <summary>
        /// Product figures that are worked out from the database rather than read from one row.
        /// </summary>
        internal static class Figures
        {
            /// <summary>
            /// A product in a warehouse; two equal pairs are the same dictionary key.
            /// </summary>
            internal record ProductsAndStoresOfKardex(int IdProduct, int IdStore);

            /// <summary>
            /// Stock of each product in its warehouse when the given date starts, left by the
            /// movements before it; it is the opening stock of the inventory report by warehouse
            /// for that day. A pair with no row in that report gets 0.
            /// </summary>
            internal static async Task<Dictionary<ProductsAndStoresOfKardex, double>> GetExistenceOfInputMovements(ProductsAndStoresOfKardex[] groups, DateTime date)
            {
                IProductRepository productRepository = new ProductRepository();
                IStoreRepository storeRepository = new StoreRepository();
                var existences = new Dictionary<ProductsAndStoresOfKardex, double>();

                foreach (var group in groups)
                {
                    string product = (await productRepository.GetProductSearchById(group.IdProduct)).FirstOrDefault()?.Code;
                    string store = (await storeRepository.GetStoreSearchById(group.IdStore)).FirstOrDefault()?.Code;

                    var rows = await productRepository.GetInventoryReportByWarehouse(new FilterReport
                    {
                        InitialDate = date,
                        FinalDate = date,
                        InitialCode = product,
                        FinalCode = product,
                        InitialWareHouse = store,
                        FinalWareHouse = store
                    }, CancellationToken.None);

                    // Type 1 is the product row; the lot, characteristic and serie rows under it
                    // would count its stock again.
                    existences[group] = rows.Where(x => x.TypeMovement == 1 && x.IdProducto == group.IdProduct && x.IdWareHouse == group.IdStore).Sum(x => x.InitialExistence);
                }

                return existences;
            }
        }

        #endregion
    }
}
