/*
 * Products tab of the operations detail window: the products sold by the agent (one row per
 * product and customer) or bought by the customer (one row per product and agent).
 */
using System.Collections.Generic;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Details.DetailsOperations.Tabs.TabProducts
{
    internal class TabProductsViewModel : TabOperationsViewModelBase<DetailProduct>
    {
        #region Properties
        public List<DetailProduct> ProductList => Rows;
        #endregion

        #region Constructors
        public TabProductsViewModel() : base(nameof(ProductList)) { }

        public TabProductsViewModel(DetailsOperationsViewModel father) : base(nameof(ProductList), father) { }
        #endregion

        #region Methods
        /// <summary>
        /// ProductAgent orders by product and customer, ProductCustomer by product and agent, the
        /// order in which the processor merges consecutive lines.
        /// </summary>
        protected override TypeReport TypeReportFor(ByWay entity) => entity == ByWay.Agent ? TypeReport.ProductAgent : TypeReport.ProductCustomer;

        protected override ByWay RowsBy => ByWay.Product;
        protected override ModeReportGeneration ModeFor(ByWay entity) => entity == ByWay.Agent ? ModeReportGeneration.ProductsOfAgent : ModeReportGeneration.ProductsOfCustomer;

        protected override DetailProduct ToRow(DocumentMovent item, int number)
        {
            DetailProduct row = item.ToDetailProduct();
            row.Number = number;
            return row;
        }

        protected override string ExportTitle => "Detalle de Operaciones Productos";
        protected override string[] ColumnHeaders => new[] { "#", "Código Cliente", "Razón Social", "Código", "Producto", "Código Agente", "Agente", "Unidades" };

        protected override object[] RowCells(DetailProduct row) => new object[]
        {
            row.Number,
            UtilitiesForExcel.NormaliceTextCodesForExcel(row.CodeCustumer), row.NameCustumer ?? "",
            UtilitiesForExcel.NormaliceTextCodesForExcel(row.CodeProduct), row.NameProduct ?? "",
            UtilitiesForExcel.NormaliceTextCodesForExcel(row.CodeAgent), row.NameAgent ?? "",
            row.UnitsHidden
        };
        #endregion
    }
}
