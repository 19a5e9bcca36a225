/*
 * Plain data record that pairs one product with one warehouse, holding the product's sales amount
 * and percentage there alongside its total sales amount, with no logic of its own.
 */
using System;

namespace Tablero_Comercial.UI.Sales.SalesByWarehouse.Graph
{
    class ProductInWarehouse
    {
        #region Property

        public int ID_Product { get; set; }
        public String Code_Product { get; set; }
        public String Name_Product { get; set; }

        public int ID_Warehouse { get; set; }
        public String Name_Warehouse { get; set; }

        public double AmountSalesInWarehouse { get; set; }
        public double PercentageSalesInWarehouse { get; set; }

        public double AmountSalesTotalProduct { get; set; }        

        #endregion

        #region Constructoe

        #endregion
    }
}
