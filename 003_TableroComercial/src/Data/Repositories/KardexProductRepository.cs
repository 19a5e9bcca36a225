using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Repositories
{
    /// <summary>
    /// Loads the kardex of the KardexProducts report into the lists it is given. Each entry is the
    /// opening row of a product (or of a product in one warehouse): Units holds the stock and
    /// SpecificCost the cost at InitialDate, and ListedMovementsToProducts holds the movement rows
    /// of the range in the chosen order. The rows come from the same tables and columns as
    /// ReportKardex, with every value passed as a parameter. A failing query is logged and leaves
    /// the list empty.
    /// </summary>
    internal class KardexProductRepository : RepositoryBase
    {
        #region KardexProducts report

        /// <summary>
        /// Global kardex, one entry per product across all warehouses. A positive idProduct limits
        /// it to that product; zero or less (the report passes -20) keeps the code range. The
        /// kardex covers stock products (CTIPOPRODUCTO = 1) whatever the scope, as ReportKardex
        /// does.
        /// </summary>
        public static async Task GetReportInventory_perProduct(List<Kardex> KardexProducts, TypeProduc typeProduc, int idProduct, TypeScopeProductCKit scope, bool IsChecked_PresentationOrder_ByCapture, bool IsChecked_PresentationOrder_ByDate_Capture, bool IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, bool IsCheked_PrintProduct_OnlyProductsWithMovement, DateTime InitialDate, DateTime FinalDate, string ProductCodeStart, string ProductCodeEnd)
        {
            var rows = await new KardexProductRepository().GetRows(false, false, Status(typeProduc), idProduct, Order(IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture), InitialDate, FinalDate, ProductCodeStart, ProductCodeEnd, null, null);
            Fill(KardexProducts, GroupByProduct(rows, false), IsCheked_PrintProduct_OnlyProductsWithMovement);
        }

        /// <summary>
        /// Global kardex for every product in the state checked, one entry per product.
        /// </summary>
        public static async Task GetReportInventory_MovementsToProductsGlobal(List<Kardex> ListedMovementsToProductsGlobal, bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, bool IsChecked_PresentationOrder_ByCapture, bool IsChecked_PresentationOrder_ByDate_Capture, bool IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, DateTime InitialDate, DateTime FinalDate, string ProductCodeStart, string ProductCodeEnd)
        {
            var rows = await new KardexProductRepository().GetRows(false, false, Status(IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct), 0, Order(IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture), InitialDate, FinalDate, ProductCodeStart, ProductCodeEnd, null, null);
            Fill(ListedMovementsToProductsGlobal, GroupByProduct(rows, false), false);
        }

        /// <summary>
        /// Kardex of the warehouse range, one entry per product: its opening adds up the
        /// warehouses of the range and its movements are those of the range.
        /// </summary>
        public static async Task GetReportInventoryStore_perProduct(List<Kardex> KardexProducts, TypeProduc typeProduc, int idProduct, TypeScopeProductCKit scope, bool IsChecked_PresentationOrder_ByCapture, bool IsChecked_PresentationOrder_ByDate_Capture, bool IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, bool IsCheked_PrintProduct_OnlyProductsWithMovement, DateTime InitialDate, DateTime FinalDate, string ProductCodeStart, string ProductCodeEnd, string StoreCodeStart, string StoreCodeEnd)
        {
            var rows = await new KardexProductRepository().GetRows(true, false, Status(typeProduc), idProduct, Order(IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture), InitialDate, FinalDate, ProductCodeStart, ProductCodeEnd, StoreCodeStart, StoreCodeEnd);
            Fill(KardexProducts, GroupByProduct(rows, false), IsCheked_PrintProduct_OnlyProductsWithMovement);
        }

        /// <summary>
        /// Kardex of the warehouse range, one entry per product and warehouse, in product and
        /// warehouse code order.
        /// </summary>
        public static async Task GetReportInventoryStore_MovementsToProducts(List<Kardex> ListedMovementsToProducts, bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, bool IsChecked_PresentationOrder_ByCapture, bool IsChecked_PresentationOrder_ByDate_Capture, bool IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, DateTime InitialDate, DateTime FinalDate, string ProductCodeStart, string ProductCodeEnd, string StoreCodeStart, string StoreCodeEnd)
        {
            var rows = await new KardexProductRepository().GetRows(true, true, Status(IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct), 0, Order(IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture), InitialDate, FinalDate, ProductCodeStart, ProductCodeEnd, StoreCodeStart, StoreCodeEnd);
            Fill(ListedMovementsToProducts, GroupByProduct(rows, true), false);
        }

        #endregion KardexProducts report

        #region Helpers

        /// <summary>
        /// CSTATUSPRODUCTO is 1 for an active product and 0 for an inactive one; -1 takes both.
        /// </summary>
        private static int Status(TypeProduc typeProduc) => typeProduc == TypeProduc.Activo ? 1 : typeProduc == TypeProduc.Desactivo ? 0 : -1;

        private static int Status(bool active, bool inactive) => active ? 1 : inactive ? 0 : -1;

        /// <summary>
        /// The date, model and capture order is the default, as in ReportKardex.
        /// </summary>
        private static KardexOrder Order(bool byCapture, bool byDateCapture) => byCapture ? KardexOrder.CaptureOrder : byDateCapture ? KardexOrder.DateCaptureOrder : KardexOrder.DateModelCaptureOrder;

        /// <summary>
        /// The list is refilled, so a second run does not repeat the products of the first.
        /// </summary>
        private static void Fill(List<Kardex> target, List<Kardex> entries, bool onlyWithMovement)
        {
            target.Clear();
            target.AddRange(entries.Where(x => !onlyWithMovement || x.ListedMovementsToProducts.Count > 0));
        }

        /// <summary>
        /// An opening row (Tipo 0) starts the entry of its product, or of its product and
        /// warehouse; a later opening of the same product, from another warehouse, adds its stock
        /// and cost to it. Movement rows go to their entry in query order, and every product in
        /// range has its opening row ahead of its movements in each order.
        /// </summary>
        private static List<Kardex> GroupByProduct(List<Kardex> rows, bool perWarehouse)
        {
            var entries = new List<Kardex>();
            var byKey = new Dictionary<(int, int), Kardex>();
            foreach (var row in rows)
            {
                var key = (row.IdProducto, perWarehouse ? row.IdWareHouse : 0);
                if (!byKey.TryGetValue(key, out Kardex entry))
                {
                    byKey.Add(key, row);
                    entries.Add(row);
                }
                else if (row.Type == 0)
                {
                    entry.Units += row.Units;
                    entry.SpecificCost += row.SpecificCost;
                }
                else
                    entry.ListedMovementsToProducts.Add(row);
            }
            return entries;
        }

        /// <summary>
        /// One opening row per product, or per product and warehouse of the range when byStore,
        /// followed by the movement rows of the date range. The opening stock is the stored balance
        /// at the end of the previous month (admExistenciaCosto) plus the movements from the first
        /// of the month to the day before InitialDate. sortByWarehouse keeps each warehouse of a
        /// product in its own block.
        /// </summary>
        private async Task<List<Kardex>> GetRows(bool byStore, bool sortByWarehouse, int status, int idProduct, KardexOrder order, DateTime initialDate, DateTime finalDate, string productStart, string productEnd, string storeStart, string storeEnd)
        {
            var kardexs = new List<Kardex>();
            int lastMonth = initialDate.Month - 1;
            string units = lastMonth == 0 ? "cEntradasIniciales - cSalidasIniciales" : $"cEntradasPeriodo{lastMonth} - cSalidasPeriodo{lastMonth}";
            string cost = lastMonth == 0 ? "cCostoInicialEntradas - cCostoInicialSalidas" : $"cCostoEntradasPeriodo{lastMonth} - cCostoSalidasPeriodo{lastMonth}";
            string products = "and p.CCODIGOPRODUCTO >= @ProductoInicial and p.CCODIGOPRODUCTO <= @ProductoFinal and (@Estado < 0 or p.CSTATUSPRODUCTO = @Estado) and (@IdProducto <= 0 or p.CIDPRODUCTO = @IdProducto)";
            string stores = byStore ? "and a.CCODIGOALMACEN >= @AlmacenInicial and a.CCODIGOALMACEN <= @AlmacenFinal" : "";
            string openingStore = byStore ? "and CIDALMACEN = a.CIDALMACEN" : "";
            string warehouse = sortByWarehouse ? " CCODIGOALMACEN," : "";
            string orderBy = order == KardexOrder.CaptureOrder ? $"CCODIGOPRODUCTO,{warehouse} CIDMOVIMIENTO"
                : order == KardexOrder.DateCaptureOrder ? $"CCODIGOPRODUCTO,{warehouse} CFECHA, CIDMOVIMIENTO"
                : $"CCODIGOPRODUCTO,{warehouse} CFECHA, Tipo, CIDMOVIMIENTO";

            string query = $@"declare @IdEjercicio as int = (select CIDEJERCICIO from admEjercicios where CEJERCICIO = @Ejercicio);

                    select 0 Tipo, 0 CIDDOCUMENTODE, a.CIDALMACEN, a.CCODIGOALMACEN, a.CNOMBREALMACEN,
                    p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CMETODOCOSTEO, u.CABREVIATURA UnidadM, p.CIDUNIDADBASE,
                    p.CCONTROLEXISTENCIA, 0 CIDMOVIMIENTO, 0 CIDDOCUMENTO,
                    ROUND(ISNULL((select sum({units}) from admExistenciaCosto
                        where CIDPRODUCTO = p.CIDPRODUCTO and CIDEJERCICIO = @IdEjercicio and CTIPOEXISTENCIA = 1 {openingStore}), 0.0)
                    + ISNULL((select sum(case when CAFECTAEXISTENCIA = 1 then CUNIDADES else -CUNIDADES end) from admMovimientos
                        where CIDPRODUCTO = p.CIDPRODUCTO and CFECHA >= @InicioMes and CFECHA < @FechaIni and CAFECTADOINVENTARIO = 1
                        and CAFECTAEXISTENCIA in (1, 2) {openingStore}), 0.0), @Unidades) CUNIDADES,
                    0 CUNIDADESOCULTAS, 0 UnidadesCapa,
                    ROUND(ISNULL((select sum({cost}) from admExistenciaCosto
                        where CIDPRODUCTO = p.CIDPRODUCTO and CIDEJERCICIO = @IdEjercicio and CTIPOEXISTENCIA = 1 {openingStore}), 0.0)
                    + ISNULL((select sum(case when CAFECTAEXISTENCIA = 1 then CCOSTOESPECIFICO else -CCOSTOESPECIFICO end) from admMovimientos
                        where CIDPRODUCTO = p.CIDPRODUCTO and CFECHA >= @InicioMes and CFECHA < @FechaIni and CAFECTADOINVENTARIO = 1
                        and CAFECTAEXISTENCIA in (1, 2) {openingStore}), 0.0), @Costo) CCOSTOESPECIFICO,
                    @FechaIni CFECHA, 0 CAFECTAEXISTENCIA, 0 CIDMOVTOOWNER, 0 CMOVTOOCULTO,
                    '' CSERIEDOCUMENTO, 0 CFOLIO, '' CNOMBRECONCEPTO,
                    '' CNUMEROLOTE, '' CFECHACADUCIDAD, '' CPEDIMENTO, 0 CNUMADUANA, '' CADUANA, '' CFECHAPEDIMENTO,
                    '' CCLAVESAT, 0 CTIPOCAMBIO, '' CNUMEROSERIE, 0 CESTADO,
                    0 CIDVALORCARACTERISTICA1, 0 CIDVALORCARACTERISTICA2, 0 CIDVALORCARACTERISTICA3,
                    '' Caracteristica1, '' Caracteristica2, '' Caracteristica3, 0 CTIPOTRASPASO
                    from admProductos p
                    cross join {(byStore ? "admAlmacenes a" : "(select 0 CIDALMACEN, '' CCODIGOALMACEN, '' CNOMBREALMACEN) a")}
                    left join admUnidadesMedidaPeso u on p.CIDUNIDADBASE = u.CIDUNIDAD
                    where p.CTIPOPRODUCTO = 1 {products} {(byStore ? "and a.CIDALMACEN <> 0" : "")} {stores}
                    union all
                    select
                    case
                    when m.CIDDOCUMENTODE = 19 then 1
                    when m.CIDDOCUMENTODE = 18 then 2
                    when m.CIDDOCUMENTODE = 32 then 3
                    when m.CIDDOCUMENTODE =  5 and m.CIDMOVTOORIGEN > 0 and m.CFECHA =
                    (select CFECHA from admMovimientos admDestino where admDestino.CIDMOVIMIENTO = m.CIDMOVTOORIGEN) then 9
                    when m.CIDDOCUMENTODE =  5 then 4
                    when m.CIDDOCUMENTODE = 36 then 5
                    when m.CIDDOCUMENTODE = 34 then 6
                    when m.CIDDOCUMENTODE =  3 then 7
                    when m.CIDDOCUMENTODE =  6 then 8
                    when m.CIDDOCUMENTODE =  4 then 9
                    when m.CIDDOCUMENTODE = 35 then 10
                    when m.CIDDOCUMENTODE = 33 then 11
                    when m.CIDDOCUMENTODE = 20 then 12
                    when m.CIDDOCUMENTODE = 21 then 13
                    else 14 end as Tipo,
                    m.CIDDOCUMENTODE, a.CIDALMACEN, a.CCODIGOALMACEN, a.CNOMBREALMACEN,
                    p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CMETODOCOSTEO, '' UnidadM, p.CIDUNIDADBASE,
                    p.CCONTROLEXISTENCIA, m.CIDMOVIMIENTO, m.CIDDOCUMENTO,
                    m.CUNIDADES, ISNULL(mo.CUNIDADES,0) CUNIDADESOCULTAS, ISNULL(mc.CUNIDADES,0) UnidadesCapa,
                    m.CCOSTOESPECIFICO, m.CFECHA, m.CAFECTAEXISTENCIA, m.CIDMOVTOOWNER, m.CMOVTOOCULTO,
                    d.CSERIEDOCUMENTO, d.CFOLIO, c.CNOMBRECONCEPTO,
                    COALESCE(cp.CNUMEROLOTE,COALESCE(ns.CNUMEROLOTE,'')) CNUMEROLOTE,
                    ISNULL(cp.CFECHACADUCIDAD,ISNULL(ns.CFECHACADUCIDAD,'')) CFECHACADUCIDAD,
                    COALESCE(cp.CPEDIMENTO,COALESCE(ns.CPEDIMENTO,'')) CPEDIMENTO,
                    ISNULL(cp.CNUMADUANA,ISNULL(ns.CNUMADUANA,0)) CNUMADUANA,
                    COALESCE(cp.CADUANA,ISNULL(ns.CADUANA,'')) CADUANA,
                    ISNULL(cp.CFECHAPEDIMENTO,ISNULL(ns.CFECHAPEDIMENTO,'')) CFECHAPEDIMENTO,
                    ISNULL(cp.CCLAVESAT, ISNULL(ns.CCLAVESAT,'')) CCLAVESAT,
                    ISNULL(cp.CTIPOCAMBIO, ISNULL(ns.CTIPOCAMBIO,0)) CTIPOCAMBIO,
                    ISNULL(ns.CNUMEROSERIE,'') CNUMEROSERIE, ISNULL(ns.CESTADO,0) CESTADO,
                    ISNULL(pd.CIDVALORCARACTERISTICA1,0) CIDVALORCARACTERISTICA1,
                    ISNULL(pd.CIDVALORCARACTERISTICA2,0) CIDVALORCARACTERISTICA2,
                    ISNULL(pd.CIDVALORCARACTERISTICA3,0) CIDVALORCARACTERISTICA3,
                    ISNULL(c1.CNEMOCARACTERISTICA,'') Caracteristica1,
                    ISNULL(c2.CNEMOCARACTERISTICA,'') Caracteristica2,
                    ISNULL(c3.CNEMOCARACTERISTICA,'') Caracteristica3, ISNULL(mo.CTIPOTRASPASO, 0) CTIPOTRASPASO
                    from admMovimientos m
                    join admAlmacenes a on a.CIDALMACEN = m.CIDALMACEN
                    join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                    left join admMovimientos mo on (case m.CMOVTOOCULTO when 0 then m.CIDMOVIMIENTO else
                        iif(p.CCONTROLEXISTENCIA = 2 or p.CCONTROLEXISTENCIA = 3, m.CIDMOVTOOWNER, m.CIDMOVIMIENTO) end)
                        = mo.CIDMOVTOOWNER and mo.CIDALMACEN = a.CIDALMACEN
                    left join admProductosDetalles pd on mo.CIDPRODUCTO = pd.CIDPRODUCTO and pd.CIDPRODUCTOPADRE = m.CIDPRODUCTO
                    left join admMovimientos m1 on m.CIDMOVTOOWNER = m1.CIDMOVIMIENTO
                    left join admDocumentos d on d.CIDDOCUMENTO = (case m.CMOVTOOCULTO when 0 then m.CIDDOCUMENTO else m1.CIDDOCUMENTO end)
                    left join admConceptos c on d.CIDCONCEPTODOCUMENTO = c.CIDCONCEPTODOCUMENTO
                    left join admMovimientosCapas mc on m.CIDMOVIMIENTO = mc.CIDMOVIMIENTO
                    left join admCapasProducto cp on mc.CIDCAPA = cp.CIDCAPA
                    left join admMovimientosSerie ms on m.CIDMOVIMIENTO = ms.CIDMOVIMIENTO
                    left join admNumerosSerie ns on ms.CIDSERIE = ns.CIDSERIE
                    left join admCaracteristicasValores c1 on pd.CIDVALORCARACTERISTICA1 = c1.CIDVALORCARACTERISTICA
                    left join admCaracteristicasValores c2 on pd.CIDVALORCARACTERISTICA2 = c2.CIDVALORCARACTERISTICA
                    left join admCaracteristicasValores c3 on pd.CIDVALORCARACTERISTICA3 = c3.CIDVALORCARACTERISTICA
                    where p.CTIPOPRODUCTO = 1 and d.CCANCELADO = 0 and m.CAFECTAEXISTENCIA <> 3
                    and m.CFECHA >= @FechaIni and m.CFECHA <= @FechaFin {products} {stores}
                    order by {orderBy}";

            try
            {
                using (var connection = GetConnection())
                using (var cmd = new SqlCommand(query, connection))
                {
                    cmd.CommandTimeout = 0;
                    cmd.Parameters.AddWithValue("@Ejercicio", initialDate.Year);
                    cmd.Parameters.AddWithValue("@FechaIni", initialDate.Date);
                    cmd.Parameters.AddWithValue("@FechaFin", finalDate.Date);
                    cmd.Parameters.AddWithValue("@InicioMes", new DateTime(initialDate.Year, initialDate.Month, 1));
                    cmd.Parameters.AddWithValue("@ProductoInicial", productStart ?? string.Empty);
                    cmd.Parameters.AddWithValue("@ProductoFinal", productEnd ?? string.Empty);
                    cmd.Parameters.AddWithValue("@AlmacenInicial", storeStart ?? string.Empty);
                    cmd.Parameters.AddWithValue("@AlmacenFinal", storeEnd ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Estado", status);
                    cmd.Parameters.AddWithValue("@IdProducto", idProduct);
                    cmd.Parameters.AddWithValue("@Unidades", RuntimeEnvironment.UnitsDecimals);
                    cmd.Parameters.AddWithValue("@Costo", RuntimeEnvironment.CostDecimals);

                    await connection.OpenAsync();
                    using (var reader = await cmd.ExecuteReaderAsync())
                        kardexs = reader.MapToList<MovimientosKardex>()?.ConvertAll(x => x.ToDomain()) ?? kardexs;
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(query);
                json.GuardarError("KardexProductRepository.GetRows\n" + ex.Message);
            }

            return kardexs;
        }

        #endregion Helpers
    }
}
