/*
 * Describes the per-warehouse sales of one product and that product's stock limits.
 * ProductWarehouse keeps sales in a dictionary keyed by warehouse name, and stores each
 * warehouse's percentage under that name followed by " %"; Total holds the product's overall
 * figure. ToProductInWarehouse reads both keys for one warehouse to build a ProductInWarehouse
 * row. ProductMaxMin pairs a product and a warehouse with their minimum and maximum stock.
 */
using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.UI.Sales.SalesByWarehouse.Graph;

namespace Tablero_Comercial.Entities.Domain
{

    class ProductMaxMin
    {
        #region AUX
        public int IdProduct { get; set; }

        public string CodeProduct { get; set; }

        public string NameProduct { get; set; }

        public int IdWarehouse { get; set; }

        public string CodeWarehouse { get; set; }

        public string NameWarehouse { get; set; }

        public double MinimumStock { get; set; }

        public double MaximumStock { get; set; }
        #endregion
    }

    class ProductWarehouse
    {
        public int ID_Product { get; set; }
        public string Code_Product { get; set; }
        public string Name_Product { get; set; }

        public Dictionary<string,double> DictionaryOf_SalesWareHouse { get; set; }
        //
        //     *
        //     * K: nameOf_Warehouse
        //     * V: ValueOf_Warehouse
        //     * 
        //     * Dynamic DB:
        //     * salesWarehouse_1
        //     * salesWarehouse_2
        //     * salesWarehouse_3
        //     * ... Depend from Technical Papers create by the WarehouseRelation interface 

        public ProductWarehouse()
        {
            // Starts empty, so the lookups in ToProductInWarehouse work on a new instance; the
            // public setter can still replace it.
            DictionaryOf_SalesWareHouse = new Dictionary<string, double>();
        }


        public double Total { get; set; }

        public static List<string> GetFixedPropsNames()
        {
            // Returns the fixed column names through nameof, so renaming either property updates
            // the list; Total and the dictionary are not in it.
            return new List<string>() { nameof(Code_Product), nameof(Name_Product) };//for datagrdi no total
        }

        public static string GetNameDictionary()
        {
            // Returns the dictionary property's name through nameof, so the string stays in step
            // if the property is renamed.
            return nameof(DictionaryOf_SalesWareHouse);
        }

        public ProductInWarehouse ToProductInWarehouse(int ID_Warehouse,
                                                       string NameOf_Warehouse)
        {
            ProductInWarehouse productInWarehouse = new ProductInWarehouse()
            {
                ID_Product = this.ID_Product,
                Code_Product = this.Code_Product,
                Name_Product=this.Name_Product,
                ID_Warehouse=ID_Warehouse,
                Name_Warehouse=NameOf_Warehouse,
                AmountSalesInWarehouse=0,
                PercentageSalesInWarehouse=0,
                AmountSalesTotalProduct=Total
            };
                    

            //Fill Amount Sales in Warehouse (persist in dictionary )
            if(DictionaryOf_SalesWareHouse.TryGetValue(NameOf_Warehouse??"",out double value))
            {
                // A missing key leaves the amount at 0. A null warehouse name is looked up as ""
                // here, but as " %" in the percentage lookup, because null + " %" gives " %".
                productInWarehouse.AmountSalesInWarehouse = value;
            }
            else
            {
                productInWarehouse.ID_Warehouse = -1;//marked as temp by diference using for classificator
            }

            //Fill PercentageSalesInWarehouse 

            if(DictionaryOf_SalesWareHouse.TryGetValue(NameOf_Warehouse + " %",out double value2))
            {
                productInWarehouse.PercentageSalesInWarehouse = value2;
            }
            else
            {
                // Either failed lookup sets the id to -1, so a row keeps its real warehouse id
                // only when both entries exist. For example, with "North" present but "North %"
                // missing, the amount is filled in and the id still becomes -1.
                productInWarehouse.ID_Warehouse = -1;//marked as temp by diference using for classificator
            }


            return productInWarehouse;
            
        }

        /// <summary>
        /// Copies the fields but assigns the same dictionary instance, so adding or changing
        /// entries through the copy also changes the original.
        /// </summary>
        public object Clone()
        {
            return new ProductWarehouse
            {
                ID_Product = ID_Product,
                Code_Product = Code_Product,
                Name_Product=Name_Product,
                DictionaryOf_SalesWareHouse=DictionaryOf_SalesWareHouse,
                Total=Total
            };


        }
    }
}
