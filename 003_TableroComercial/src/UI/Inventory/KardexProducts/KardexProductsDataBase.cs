using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    /// <summary>
    /// Direct queries of the warehouse kardex of GenerateReportExcel: the rows of a given query,
    /// and the kardex of a warehouse and product range as XML.
    /// </summary>
    internal class KardexProductsDataBase : RepositoryBase
    {
        /// <summary>
        /// Rows of the query; a failing query is logged and gives an empty table, as the other
        /// repositories do.
        /// </summary>
        public DataTable GetDbData(string query)
        {
            DataTable table = new DataTable();
            try
            {
                using (var connection = GetConnection())
                using (var adapter = new SqlDataAdapter(query, connection))
                    adapter.Fill(table);
            }
            catch (Exception ex)
            {
                json.GuardarError(query);
                json.GuardarError("KardexProductsDataBase.GetDbData\n" + ex.Message);
            }
            return table;
        }

        /// <summary>
        /// Kardex of the warehouse and product ranges between the dates, as KardexProductRepository
        /// loads it: a Kardex element with the ranges, and one Producto element per product and
        /// warehouse (inside one Almacen element per warehouse when IsShowStore) with its opening
        /// stock and cost and one Movimiento element per movement. With a final folio, only the
        /// movements whose folio is in the folio range are kept; IsShowCostLote adds the cost and
        /// the lot of each movement.
        /// </summary>
        public async Task<XElement> GetXElementSpecific(string StoreCodeStart, string StoreCodeEnd, double FolioStart, double FolioEnd, List<ClassificationValue>[] ClassificationProduct, DateTime InitialDate, DateTime FinalDate, string ProductCodeStart, string ProductCodeEnd, string SeriePattern, int Level, int Group, bool IsShowSucursal, bool IsShowStore, bool IsShowCostLote, int fiscalYear, bool IsLogicalTruco)
        {
            List<Kardex> kardex = new List<Kardex>();
            await KardexProductRepository.GetReportInventoryStore_MovementsToProducts(kardex, true, false, false, false, false, true, InitialDate, FinalDate, ProductCodeStart, ProductCodeEnd, StoreCodeStart, StoreCodeEnd);

            XElement Product(Kardex entry) => new XElement("Producto",
                new XAttribute("Codigo", entry.ProductCode ?? ""), new XAttribute("Nombre", entry.ProductName ?? ""),
                new XAttribute("Existencia", entry.StockInitial), new XAttribute("Costo", entry.InitialCost),
                entry.ListedMovementsToProducts.Where(x => FolioEnd <= 0 || (x.Invoice >= FolioStart && x.Invoice <= FolioEnd)).Select(x => new XElement("Movimiento",
                    new XAttribute("Fecha", x.Date.ToString("yyyy-MM-dd")), new XAttribute("Serie", x.Serie ?? ""), new XAttribute("Folio", x.Invoice),
                    new XAttribute("Concepto", x.NameConcept ?? ""), new XAttribute("Unidades", x.AffectsStocks == 2 ? -x.Units : x.Units),
                    IsShowCostLote ? new[] { new XAttribute("Costo", x.SpecificCost), new XAttribute("Lote", x.LotNumber ?? "") } : null)));

            return new XElement("Kardex",
                new XAttribute("Ejercicio", fiscalYear), new XAttribute("Del", InitialDate.ToString("yyyy-MM-dd")), new XAttribute("Al", FinalDate.ToString("yyyy-MM-dd")),
                IsShowStore
                    ? kardex.GroupBy(x => (x.WareHouseCode, x.WareHouseName)).Select(g => new XElement("Almacen", new XAttribute("Codigo", g.Key.WareHouseCode ?? ""), new XAttribute("Nombre", g.Key.WareHouseName ?? ""), g.Select(Product)))
                    : kardex.Select(Product));
        }
    }
}
