using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Inventory.InventoryReport;

namespace Tablero_Comercial.Model
{
    /// <summary>
    /// Queries of the print of one product (ProductViewModelBase): its movements of the period,
    /// its record in a warehouse, the entries of a warehouse and its history. The movements come
    /// from the KardexProducts queries; the rest is T-SQL over the same CONTPAQi tables, with every
    /// value passed as a parameter. A failing query is logged and gives no rows.
    /// </summary>
    class ProductModel : RepositoryBase
    {
        #region Fields
        private readonly ProductPrint Print;
        #endregion

        public ProductModel(ProductPrint print)
        {
            Print = print;
        }

        #region Queries
        /// <summary>
        /// Movements of the product in the period, of the warehouse of the print or of every
        /// warehouse when it names none; each movement carries the opening stock and cost of its
        /// kardex entry.
        /// </summary>
        public async Task<List<ProductMovement>> ProductInventory(ProductPrint print)
        {
            var kardex = new List<Kardex>();
            if (string.IsNullOrEmpty(print.Almacene))
                await KardexProductRepository.GetReportInventory_MovementsToProductsGlobal(kardex, true, false, false, false, false, true, print.InitialDate, print.FinishDate, print.CodeProduct, print.CodeProduct);
            else
                await KardexProductRepository.GetReportInventoryStore_MovementsToProducts(kardex, true, false, false, false, false, true, print.InitialDate, print.FinishDate, print.CodeProduct, print.CodeProduct, print.Almacene, print.Almacene);

            return kardex.SelectMany(entry => entry.ListedMovementsToProducts.Select(m => new ProductMovement
            {
                IdProducto = m.IdProducto,
                ProductCode = m.ProductCode,
                ProductName = m.ProductName,
                Abbreviation = entry.Abbreviation,
                IdWareHouse = m.IdWareHouse,
                WareHouseCode = m.WareHouseCode,
                WareHouseName = m.WareHouseName,
                InitialExistence = entry.Units,
                InitialCost = entry.SpecificCost,
                TypeMovement = m.AffectsStocks,
                Quantity = m.Units,
                Amount = m.SpecificCost,
                DateOfMoviment = m.Date,
                ExistenceControl = (m.ExistenceControl & 28) != 0 ? "CONTROLABLE" : "NO CONTROLABLE",
                OrigenDocument = m.NameConcept,
                FolioOrigenDocument = m.Invoice.ToString(),
                SerieMoviment = m.Serie,
                Charact1 = m.Characteristic1,
                Charact2 = m.Characteristic2,
                Charact3 = m.Characteristic3,
                NoLote = m.LotNumber,
                FechaExpiracion = m.ExpirationDate,
                Serie = m.NumberSerie,
                Pedimento = m.Petition,
                FechaPedimento = m.PetitionDate,
                Aduana = m.Customs,
                ClaveSAT = m.KeySat
            })).ToList();
        }

        /// <summary>
        /// Whether the product has its stock record (admExistenciaCosto) in the warehouse; the
        /// message says "No Existe Registro" when it has none.
        /// </summary>
        public async Task<(bool Exists, string Message)> ProductDataWareHouse(string codeProduct, string codeWareHouse)
        {
            var rows = await Query(@"select count(*) from admExistenciaCosto e
                join admProductos p on e.CIDPRODUCTO = p.CIDPRODUCTO
                join admAlmacenes a on e.CIDALMACEN = a.CIDALMACEN
                where p.CCODIGOPRODUCTO = @Producto and a.CCODIGOALMACEN = @Almacen",
                ("@Producto", codeProduct), ("@Almacen", codeWareHouse));
            bool exists = rows.Count > 0 && Convert.ToInt32(rows[0][0]) > 0;
            return (exists, exists ? "Existe Registro" : "No Existe Registro");
        }

        /// <summary>
        /// Entries (movements that add stock) of the product in the warehouse and period, each
        /// with the concept and folio of its document, who it came from and its reference.
        /// </summary>
        public async Task<List<IncomeRoute>> ProductDataIncomeInventory(string codeProduct, DateTime initialDate, DateTime finishDate, string codeWareHouse)
        {
            return (await Query(@"select c.CNOMBRECONCEPTO OrigenDocument, convert(varchar(20), convert(bigint, d.CFOLIO)) Operacion,
                d.CRAZONSOCIAL Sector, d.CREFERENCIA Ruta, d.CFECHA Fecha, a.CCODIGOALMACEN WareHouseCode, a.CNOMBREALMACEN WareHouseName,
                m.CUNIDADES QuantityA, m.CCOSTOESPECIFICO AmountD
                from admMovimientos m
                join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO
                join admConceptos c on d.CIDCONCEPTODOCUMENTO = c.CIDCONCEPTODOCUMENTO
                join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                join admAlmacenes a on m.CIDALMACEN = a.CIDALMACEN
                where p.CCODIGOPRODUCTO = @Producto and a.CCODIGOALMACEN = @Almacen and m.CAFECTAEXISTENCIA = 1
                and m.CAFECTADOINVENTARIO <> 0 and d.CCANCELADO = 0 and m.CFECHA >= @FechaIni and m.CFECHA <= @FechaFin
                order by m.CFECHA, m.CIDMOVIMIENTO",
                ("@Producto", codeProduct), ("@Almacen", codeWareHouse), ("@FechaIni", initialDate.Date), ("@FechaFin", finishDate.Date)))
                .Select(row => new IncomeRoute
                {
                    OrigenDocument = row["OrigenDocument"].ToString(),
                    Operacion = row["Operacion"].ToString(),
                    Sector = row["Sector"].ToString(),
                    Ruta = row["Ruta"].ToString(),
                    Fecha = Convert.ToDateTime(row["Fecha"]),
                    WareHouseCode = row["WareHouseCode"].ToString(),
                    WareHouseName = row["WareHouseName"].ToString(),
                    QuantityA = Convert.ToDouble(row["QuantityA"]),
                    AmountD = Convert.ToDouble(row["AmountD"])
                }).ToList();
        }

        /// <summary>
        /// Every movement of the product of the print in its period, one row each, with the type
        /// of its document, its warehouse, characteristics, lot, serie and customs data.
        /// </summary>
        public async Task<List<DataRow>> QueryHistoryProduct()
        {
            return await Query(@"select dm.CDESCRIPCION OriginDocument, d.CSERIEDOCUMENTO SerieMoviment, d.CFOLIO FolioMovimiento,
                m.CFECHA DateMovimiento, p.CCODIGOPRODUCTO ProductCode, p.CNOMBREPRODUCTO ProductName,
                ISNULL(c1.CNEMOCARACTERISTICA,'') Characteristic1, ISNULL(c2.CNEMOCARACTERISTICA,'') Characteristic2,
                ISNULL(c3.CNEMOCARACTERISTICA,'') Characteristic3, a.CCODIGOALMACEN AlmAmbioCode, a.CNOMBREALMACEN AlmAmbioName,
                m.CUNIDADES Quantity, u.CABREVIATURA Abreviation, cp.CNUMEROLOTE LotNumber, cp.CFECHACADUCIDAD ExpirationDate,
                ns.CNUMEROSERIE NumberSerie, cp.CPEDIMENTO Pedimento, cp.CFECHAPEDIMENTO PetitionDate, cp.CNUMADUANA CustumsNumber,
                cp.CADUANA Customs, cp.CCLAVESAT CustomsName, cp.CTIPOCAMBIO ExchangeRate
                from admMovimientos m
                join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO
                join admDocumentosModelo dm on d.CIDDOCUMENTODE = dm.CIDDOCUMENTODE
                join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                join admAlmacenes a on m.CIDALMACEN = a.CIDALMACEN
                left join admUnidadesMedidaPeso u on p.CIDUNIDADBASE = u.CIDUNIDAD
                left join admMovimientosCapas mc on m.CIDMOVIMIENTO = mc.CIDMOVIMIENTO
                left join admCapasProducto cp on mc.CIDCAPA = cp.CIDCAPA
                left join admMovimientosSerie ms on m.CIDMOVIMIENTO = ms.CIDMOVIMIENTO
                left join admNumerosSerie ns on ms.CIDSERIE = ns.CIDSERIE
                left join admMovimientos mo on mo.CIDMOVTOOWNER = m.CIDMOVIMIENTO
                left join admProductosDetalles pd on mo.CIDPRODUCTO = pd.CIDPRODUCTO
                left join admCaracteristicasValores c1 on pd.CIDVALORCARACTERISTICA1 = c1.CIDVALORCARACTERISTICA
                left join admCaracteristicasValores c2 on pd.CIDVALORCARACTERISTICA2 = c2.CIDVALORCARACTERISTICA
                left join admCaracteristicasValores c3 on pd.CIDVALORCARACTERISTICA3 = c3.CIDVALORCARACTERISTICA
                where p.CCODIGOPRODUCTO = @Producto and m.CAFECTADOINVENTARIO <> 0 and d.CCANCELADO = 0
                and m.CFECHA >= @FechaIni and m.CFECHA <= @FechaFin
                order by m.CFECHA, m.CIDMOVIMIENTO",
                ("@Producto", Print.CodeProduct ?? string.Empty), ("@FechaIni", Print.InitialDate.Date), ("@FechaFin", Print.FinishDate.Date));
        }
        #endregion

        #region Helpers
        private async Task<List<DataRow>> Query(string query, params (string Name, object Value)[] parameters)
        {
            var table = new DataTable();
            try
            {
                using (var connection = GetConnection())
                using (var cmd = new SqlCommand(query, connection))
                {
                    foreach (var (name, value) in parameters)
                        cmd.Parameters.AddWithValue(name, value);
                    await connection.OpenAsync();
                    using (var reader = await cmd.ExecuteReaderAsync())
                        table.Load(reader);
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(query);
                json.GuardarError("ProductModel\n" + ex.Message);
            }

            return table.Rows.Cast<DataRow>().ToList();
        }
        #endregion
    }

    /// <summary>
    /// One movement of the print of a product: the inventory row of its warehouse plus the
    /// movement itself, its document and its lot, serie and customs data. ExistenceControl is
    /// the text CONTROLABLE or NO CONTROLABLE (lots, series or pedimentos or none).
    /// </summary>
    class ProductMovement : ProductInventory
    {
        public DateTime DateOfMoviment { get; set; }
        public double Quantity { get; set; }
        public double Amount { get; set; }
        public new string ExistenceControl { get; set; }
        public string OrigenDocument { get; set; }
        public string FolioOrigenDocument { get; set; }
        public string SerieMoviment { get; set; }
        public string Charact1 { get; set; }
        public string Charact2 { get; set; }
        public string Charact3 { get; set; }
        public string NoLote { get; set; }
        public DateTime FechaExpiracion { get; set; }
        public string Serie { get; set; }
        public string Pedimento { get; set; }
        public DateTime FechaPedimento { get; set; }
        public string Aduana { get; set; }
        public string ClaveSAT { get; set; }
    }

    /// <summary>
    /// One entry of a product into a warehouse: concept and folio of its document, who it came
    /// from (Sector), its reference (Ruta), date, warehouse, units and cost.
    /// </summary>
    class IncomeRoute
    {
        public string OrigenDocument { get; set; }
        public string Operacion { get; set; }
        public string Sector { get; set; }
        public string Ruta { get; set; }
        public DateTime Fecha { get; set; }
        public string WareHouseCode { get; set; }
        public string WareHouseName { get; set; }
        public double QuantityA { get; set; }
        public double AmountD { get; set; }
    }

    /// <summary>
    /// Folio the print of a product is searching for.
    /// </summary>
    static class Controller
    {
        public static string FolioSearch { get; set; } = string.Empty;
    }
}
