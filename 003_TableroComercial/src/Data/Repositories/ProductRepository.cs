using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Querys;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Database.BI;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.UI.Components.SearchAproximation;

namespace Tablero_Comercial.Data.Repositories
{
    /// <summary>
    /// Implements ISearchRepository explicitly, so those four members are reachable only through an
    /// ISearchRepository reference; each one forwards to this class's own query code, with
    /// GetFirstElement, GetLastElement and GetElementsSearch forwarding to the matching public
    /// product-search methods.
    /// </summary>
    class ProductRepository : RepositoryBase, IProductRepository, ISearchRepository
    {
        public ProductRepository()
           : base()
        { }

        /// <summary>
        /// Doubles every single quote so a value placed between quotes in the SQL text stays one
        /// string literal; the result of null is null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // For example, the code O'HARA becomes O''HARA, which SQL Server reads back as O'HARA
            // inside '...'.
            return value?.Replace("'", "''");
        }

        #region Interface ISearchRepository
        /// <summary>
        /// Looks up one product by its numeric id for the search control; the result stays null
        /// when no row matches or when the query fails.
        /// </summary>
        Task<Search> ISearchRepository.GetElementById(int identifier)
        {
            Search search = null;

            // The id is an int, so String.Format inserts only digits; unlike the other search
            // queries, the code column is not trimmed here and no subtype filter is applied.
            sql = String.Format(@"select top 1 CIDPRODUCTO, CCODIGOPRODUCTO, CNOMBREPRODUCTO
                    from admProductos
                    where (CIDPRODUCTO = {0})
                    order by CIDPRODUCTO", identifier);

            SqlConnection sqlConnection = GetConnection();
            try
            {
                AdmProducto db = Get<AdmProducto>(sql, sqlConnection);
                // Get returning null means no row matched, and search is left as null for the
                // caller.
                if (db != null)
                {
                    search = db.ToSearch();
                }
            }
            catch (Exception ex)
            {
                // Two log entries are written: first the exact query text, then the class name,
                // method name and exception message.
                json.GuardarError(sql);
                json.GuardarError("ThrowIn:" + GetType().Name + ".GetElementById\n" + ex.Message);
            }

            // All work has already run synchronously, so the returned task is already completed
            // when the caller gets it.
            return Task.FromResult(search);
        }

        /// <summary>
        /// modifiersData is not used; the first product is the same whatever modifiers are passed.
        /// </summary>
        Task<Search> ISearchRepository.GetFirstElement(params object[] modifiersData)
        {
            return GetFirsProduct();
        }

        /// <summary>
        /// modifiersData is not used here either; the result is always the product with the highest
        /// code.
        /// </summary>
        Task<Search> ISearchRepository.GetLastElement(params object[] modifiersData)
        {
            return GetLastProduct();
        }

        /// <summary>
        /// modifiersData must hold at least one element and its first element must be a TypoProduc;
        /// an empty array or another type throws before any query runs and outside any try block.
        /// </summary>
        IEnumerable<Search> ISearchRepository.GetElementsSearch(string searchKeyString, CancellationToken cancellationToken, params object[] modifiersData)
        {
            return GetProductEnumerableSearch(searchKeyString, cancellationToken, (TypoProduc)modifiersData[0]);
        }
        #endregion


        /// <summary>
        /// Returns the product with the lowest trimmed code, skipping the row with id 0 and rows
        /// whose CSUBTIPO is 9.
        /// </summary>
        public Task<Search> GetFirsProduct()
        {
            // Starts as an empty Search rather than null, so a failed query hands the caller an
            // empty object instead of null.
            Search search = new Search();

            sql = @"select top 1 CIDPRODUCTO, RTRIM(CCODIGOPRODUCTO) CCODIGOPRODUCTO, CNOMBREPRODUCTO
                    from admProductos where CIDPRODUCTO <> 0
                    and CSUBTIPO not in (9)
                    order by CCODIGOPRODUCTO";

            SqlConnection sqlConnection = GetConnection();
            try
            {
                AdmProducto db = base.Get<AdmProducto>(sql, sqlConnection);
                search = db.ToSearch();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetFirsProduct\n" + ex.Message);
            }

            return Task.FromResult(search);
        }

        /// <summary>
        /// Same filters as GetFirsProduct but ordered descending, so the top row is the highest
        /// code.
        /// </summary>
        public Task<Search> GetLastProduct()
        {
            Search search = new Search();

            sql = @"select top 1 CIDPRODUCTO, RTRIM(CCODIGOPRODUCTO) CCODIGOPRODUCTO, CNOMBREPRODUCTO
                    from admProductos where CIDPRODUCTO <> 0
                    and CSUBTIPO not in (9)
                    order by CCODIGOPRODUCTO desc";

            SqlConnection sqlConnection = GetConnection();
            try
            {
                AdmProducto db = base.Get<AdmProducto>(sql, sqlConnection);
                search = db.ToSearch();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetLastProduct\n" + ex.Message);
            }

            return Task.FromResult(search);
        }

        /// <summary>
        /// Returns at most 50 matches where the search text appears anywhere in the code or the
        /// name, restricted to the product types produced by typo.ToFriendlyString().
        /// </summary>
        public Task<List<Search>> GetProductSearch(string search, TypoProduc typo)
        {
            List<Search> products = new List<Search>();

            // With search "TOR" the condition becomes CCODIGOPRODUCTO like '%TOR%' or
            // CNOMBREPRODUCTO like '%TOR%'; a null or empty search yields '%%', which matches
            // every row, so only the top 50 limit bounds the result.
            sql = @"select top 50 CIDPRODUCTO, RTRIM(CCODIGOPRODUCTO) CCODIGOPRODUCTO, CNOMBREPRODUCTO
                    from admProductos 
                    where (CCODIGOPRODUCTO like '%" + EscapeSql(search) + @"%' or CNOMBREPRODUCTO like '%" + EscapeSql(search) + @"%') and CIDPRODUCTO <> 0
                    and CSUBTIPO not in (9) and CTIPOPRODUCTO in (" + typo.ToFriendlyString() + @")
                    order by CCODIGOPRODUCTO";

            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<AdmProducto> results = GetList<AdmProducto>(sql, sqlConnection);
                if (results != null)
                {
                    // ConvertAll maps each row in order, so the list keeps the SQL ordering by
                    // code.
                    products = results.ConvertAll(x => x.ToSearch());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetProductSearch\n" + ex.Message);
            }

            return Task.FromResult(products);
        }

        /// <summary>
        /// Same filter as GetProductSearch but allows up to 500 rows and hands back a sequence for
        /// the ISearchRepository path, passing the cancellation token to the base helper.
        /// </summary>
        public IEnumerable<Search> GetProductEnumerableSearch(string search, CancellationToken cancellationToken, TypoProduc typo)
        {
            sql = @"select top 500 CIDPRODUCTO, RTRIM(CCODIGOPRODUCTO) CCODIGOPRODUCTO, CNOMBREPRODUCTO
                    from admProductos 
                    where (CCODIGOPRODUCTO like '%" + EscapeSql(search) + @"%' or CNOMBREPRODUCTO like '%" + EscapeSql(search) + @"%') and CIDPRODUCTO <> 0
                    and CSUBTIPO not in (9) and CTIPOPRODUCTO in (" + typo.ToFriendlyString() + @")
                    order by CCODIGOPRODUCTO";
            try
            {
                // Select is applied to whatever GetEnumerableFromList returns; if that is null,
                // the ?? supplies an empty list so the caller never receives null from this line.
                return GetEnumerableFromList<AdmProducto>(sql, GetConnectionBaseRepository(), cancellationToken)?.Select(x=>x.ToSearch()) ?? new List<Search>();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetProductSearch\n" + ex.Message);
            }
            // Reached only after the catch has logged an error, giving the caller an empty
            // sequence.
            return new List<Search>();
        }

        /// <summary>
        /// Returns every row with the given id as a list, with no top limit, untrimmed codes and no
        /// subtype filter; usually that is zero or one element.
        /// </summary>
        public Task<List<Search>> GetProductSearchById(int Id)
        {
            List<Search> products = new List<Search>();

            sql = String.Format(@"select CIDPRODUCTO, CCODIGOPRODUCTO, CNOMBREPRODUCTO
                    from admProductos
                    where (CIDPRODUCTO = {0})
                    order by CIDPRODUCTO", Id);

            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<AdmProducto> results = GetList<AdmProducto>(sql, sqlConnection);
                if (results != null)
                {
                    products = results.ConvertAll(x => x.ToSearch());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetProductSearchById\n" + ex.Message);
            }

            return Task.FromResult(products);
        }


        #region Product Report
        /// <summary>
        /// Builds the top ten products by signed net amount for documents in the date range, with
        /// optional discount subtraction and concept filter, and maps them with ToItemTop.
        /// </summary>
        public async Task<List<Product>> GetTopProduct(FilterReport filter, CancellationToken cancellationToken)
        {
            List<Product> products = new List<Product>();

            // Rows with CAFECTAEXISTENCIA = 2 add to the total and every other value subtracts;
            // with discounts, a movement of CNETO 100 and discounts 5, 3 and 2 adds 90 when the
            // flag is 2 and subtracts 90 otherwise.
            string stringNeto = filter.IsItIncludeDiscounts ? @"sum(iif(m.CAFECTAEXISTENCIA = 2,(m.CNETO - m.CDESCUENTO1- m.CDESCUENTO2- m.CDESCUENTO3), 
                    (-m.CNETO + m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3))) CNETO " : "sum(iif(m.CAFECTAEXISTENCIA = 2,m.CNETO, -m.cneto)) CNETO  ";

            // IdConceptDocument is inserted as a ready comma-separated id list; null or empty
            // drops the condition so every concept counts.
            string whereConceptDocument = string.IsNullOrEmpty(filter.IdConceptDocument)
                                          ? "" : "and d.CIDCONCEPTODOCUMENTO in (" + filter.IdConceptDocument + ")";

            // Dates are written as dd/MM/yyyy text and read back with CONVERT style 103, which
            // expects day/month/year; only uncancelled documents whose movements have
            // CUNIDADESPENDIENTES above zero count, and ModelDocument is placed as-is inside the
            // CIDDOCUMENTODE IN list.
            sql = string.Format(@"select top 10 p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO,
                    {0}
                    from admProductos p 
                    inner join admMovimientos m on p.CIDPRODUCTO = m.CIDPRODUCTO
                    inner join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO
                    where d.CFECHA >= CONVERT(date, '{1:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{2:dd/MM/yyyy}',103)
                    {3}
                    and d.CIDDOCUMENTODE in ({4})
                    and d.CCANCELADO = 0 and m.CUNIDADESPENDIENTES > 0
                    group by p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO
                    order by CNETO desc", stringNeto, filter.InitialDate, filter.FinalDate, whereConceptDocument, filter.ModelDocument);


            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<AdmProducto> results = await GetList<AdmProducto>(sql, sqlConnection, cancellationToken);
                if (results != null)
                {
                    // ToItemTop turns the grouped rows into Product objects, keeping the
                    // descending order of CNETO.
                    products = results.ConvertAll(x => x.ToItemTop());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetTopProduct\n" + ex.Message);
            }

            return await Task.FromResult(products);
        }

        /// <summary>
        /// Same ranking as GetTopProduct but sums units instead of money, and also excludes the
        /// product with code 01010101.
        /// </summary>
        public async Task<List<Product>> GetTopProductUnit(FilterReport filter, CancellationToken cancellationToken)
        {
            List<Product> products = new List<Product>();

            string whereConceptDocument = string.IsNullOrEmpty(filter.IdConceptDocument)
                                          ? "" : "and d.CIDCONCEPTODOCUMENTO in (" + filter.IdConceptDocument + ")";

            // The sum is written into a column aliased CNETO so the same AdmProducto row class can
            // be reused; a product with 10 units on flag-2 movements and 3 units on other
            // movements scores 7.
            sql = string.Format(@"select top 10 p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO,
                   sum(iif(m.CAFECTAEXISTENCIA = 2,m.CUNIDADES, -m.CUNIDADES)) CNETO
                    from admProductos p 
                    inner join admMovimientos m on p.CIDPRODUCTO = m.CIDPRODUCTO
                    inner join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO
                    where d.CFECHA >= CONVERT(date, '{0:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{1:dd/MM/yyyy}',103)
                    {2}
                    and d.CIDDOCUMENTODE in ({3})
                    and d.CCANCELADO = 0 and m.CUNIDADESPENDIENTES > 0
                    and p.CCODIGOPRODUCTO <> '01010101'
                    group by p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO
                    order by CNETO desc", filter.InitialDate, filter.FinalDate, whereConceptDocument, filter.ModelDocument);


            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<AdmProducto> results = await GetList<AdmProducto>(sql, sqlConnection, cancellationToken);
                if (results != null)
                {
                    // ToItemTopUnit is used instead of ToItemTop so the CNETO column is read as
                    // units.
                    products = results.ConvertAll(x => x.ToItemTopUnit());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetTopProductUnit\n" + ex.Message);
            }

            return await Task.FromResult(products);
        }


        public async Task<List<ProductInventory>> GetInventoryReport(FilterReport filter, CancellationToken cancellationToken)
        {
            List<ProductInventory> products = new List<ProductInventory>();

            sql = ReportProducts.GenerateQueryProductInventory(filter);


            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<InventarioProducto> results = await GetList<InventarioProducto>(sql, sqlConnection, cancellationToken);
                if (results != null)
                {
                    products = results.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetInventoryReport\n" + ex.Message);
            }

            return await Task.FromResult(products);
        }

        /// <summary>
        /// Same flow as GetInventoryReport, with the query built per warehouse by
        /// ReportProducts.GenerateQueryProductInventoryByWharehouse.
        /// </summary>
        public async Task<List<ProductInventory>> GetInventoryReportByWarehouse(FilterReport filter, CancellationToken cancellationToken)
        {
            List<ProductInventory> products = new List<ProductInventory>();

            sql = ReportProducts.GenerateQueryProductInventoryByWharehouse(filter);


            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<InventarioProducto> results = await GetList<InventarioProducto>(sql, sqlConnection, cancellationToken);
                if (results != null)
                {
                    products = results.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetInventoryReportByWarehouse\n" + ex.Message);
            }

            return await Task.FromResult(products);
        }

        public async Task<List<Kardex>> GetKardexGlobal(FilterReport filter, CancellationToken cancellationToken)
        {
            List<Kardex> kardexs = new List<Kardex>();

            sql = ReportKardex.GenerateQueryKardexGlobal(filter);


            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<MovimientosKardex> results = await GetList<MovimientosKardex>(sql, sqlConnection, cancellationToken);
                if (results != null)
                {
                    kardexs = results.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetKardexGlobal\n" + ex.Message);
            }

            return await Task.FromResult(kardexs);
        }

        /// <summary>
        /// Same as GetKardexGlobal but uses ReportKardex.GenerateQueryKardex, the per-store
        /// variant.
        /// </summary>
        public async Task<List<Kardex>> GetKardexStore(FilterReport filter, CancellationToken cancellationToken)
        {
            List<Kardex> kardexs = new List<Kardex>();

            sql = ReportKardex.GenerateQueryKardex(filter);


            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<MovimientosKardex> results = await GetList<MovimientosKardex>(sql, sqlConnection, cancellationToken);
                if (results != null)
                {
                    kardexs = results.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetKardexStore\n" + ex.Message);
            }

            return await Task.FromResult(kardexs);
        }

        /// <summary>
        /// Lists each product and warehouse with its configured minimum and maximum, stock at
        /// InitialDate (Cexistencia), stock at FinalDate (Corden) and the latest historical cost.
        /// </summary>
        public async Task<List<MaximumMinimum>> GetMaxMinByWarehouse(FilterMaxMin filter, CancellationToken cancellationToken)
        {
            List<MaximumMinimum> maxMin = new List<MaximumMinimum>();

            string initial;
            // January reads the opening columns; any other month m reads the period m-1 columns,
            // so InitialDate in month 5 gives sum(cEntradasPeriodo4 - cSalidasPeriodo4).
            if (filter.InitialDate.Month == 1)
            {
                initial = "sum(cEntradasIniciales - cSalidasIniciales)";
            }
            else
            {
                int valor = filter.InitialDate.Month;
                valor--;
                initial = $"sum(cEntradasPeriodo{valor} - cSalidasPeriodo{valor}) ";
            }

            string final;
            // The same month rule applied to FinalDate, used for the Corden column.
            if (filter.FinalDate.Month == 1)
            {
                final = "sum(cEntradasIniciales - cSalidasIniciales)";
            }
            else
            {
                int valor = filter.FinalDate.Month;
                valor--;
                final = $"sum(cEntradasPeriodo{valor} - cSalidasPeriodo{valor}) ";
            }

            string whereConfigured = string.Empty;
            // When not configured, the report keeps only products that have no row at all in
            // admMaximosMinimos.
            if (!filter.IsConfigured)
            {
                // This writes to the caller's filter object, so IsInner stays false on that object
                // after the method returns.
                filter.IsInner = false;
                whereConfigured = " and p.CIDPRODUCTO not in (select CIDPRODUCTO from admMaximosMinimos) ";
            }

            // Inner joins keep only product/warehouse pairs with a max/min row; left joins keep
            // every product, and since the warehouse join depends on mm, unconfigured products get
            // null warehouse data that ISNULL turns into 0.
            string inner = filter.IsInner ? " inner " : " left ";

            // Appends the product classification condition built for the table alias p; the alias
            // must match the one used in the FROM clause below.
            string classification = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");

            // The first day of each month starts the movement window: a date on day 17 of month 3
            // becomes day 1 of month 3, and movements from that day up to but excluding the given
            // date are added to the stored balance.
            var mesInicio = new DateTime(filter.InitialDate.Year, filter.InitialDate.Month, 1).ToString("dd/MM/yyyy");
            var mesFinal = new DateTime(filter.FinalDate.Year, filter.FinalDate.Month, 1).ToString("dd/MM/yyyy");


            // Each stock column is the admExistenciaCosto balance for the fiscal year found by
            // matching CEJERCICIO to the year, plus movements in that month window where
            // CAFECTAEXISTENCIA 1 adds units and 2 subtracts them; missing values become 0 through
            // ISNULL.
            sql = $@"Declare @lFechaInv as datetime;
                        declare @idEjercicioInv as int;
                        Declare @lFechaOrden as datetime;
                        declare @idEjercicioOrden as int;
                         DECLARE @linicioMesInv AS DATETIME;
                         DECLARE @linicioMesOrden AS DATETIME;

                        set @lFechaInv = CONVERT(datetime,'{filter.InitialDate:dd/MM/yyyy}',103)
                        set @lFechaOrden = CONVERT(datetime,'{filter.FinalDate:dd/MM/yyyy}',103)
                        set @idEjercicioInv = (select CIDEJERCICIO from admEjercicios where CEJERCICIO = '{filter.InitialDate.Year}')
                        set @idEjercicioOrden = (select CIDEJERCICIO from admEjercicios where CEJERCICIO = '{filter.FinalDate.Year}')
                        SET @linicioMesInv   = convert(datetime,'{mesInicio}',103)
                        SET @linicioMesOrden   = convert(datetime,'{mesFinal}',103)

                        select p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO,
                        ISNULL(a.CIDALMACEN,0) CIDALMACEN,  ISNULL(a.CCODIGOALMACEN,0) CCODIGOALMACEN,  ISNULL(a.CNOMBREALMACEN,0) CNOMBREALMACEN,
                        ISNULL(mm.CEXISTENCIAMINBASE,0) CEXISTENCIAMINBASE, ISNULL(mm.CEXISTENCIAMAXBASE,0) CEXISTENCIAMAXBASE,
                        ISNULL((select 
                        {initial} --Varia según el mes
                        from admExistenciaCosto ec
                        where ec.cIdProducto = p.cIdProducto and ec.cIdEjercicio = @idEjercicioInv
                            and  ec.CIDALMACEN = a.CIDALMACEN and ec.cTipoExistencia = 1),0.0)
                        + ISNULL((select sum(case when cAfectaExistencia = 1 then cUnidades else - cUnidades end) 
                            from admMovimientos where cIdProducto = p.cIdProducto and CIDALMACEN = a.CIDALMACEN
                            and cFecha >=  convert(datetime,@linicioMesInv,103) and cFecha < @lFechaInv and cAfectadoInventario = 1 
                            and (cAfectaExistencia = 1 or cAfectaExistencia = 2) 
                            ),0.0)  Cexistencia,
                        ISNULL((select 
                        {final} --Varia según el mes
                        from admExistenciaCosto ec
                        where ec.cIdProducto = p.cIdProducto and ec.cIdEjercicio = @idEjercicioOrden
                            and  ec.CIDALMACEN = a.CIDALMACEN and ec.cTipoExistencia = 1),0.0)
                        + ISNULL((select sum(case when cAfectaExistencia = 1 then cUnidades else - cUnidades end) 
                            from admMovimientos where cIdProducto = p.cIdProducto and CIDALMACEN = a.CIDALMACEN
                            and cFecha >=  convert(datetime,@linicioMesOrden,103) and cFecha < @lFechaOrden and cAfectadoInventario = 1 
                            and (cAfectaExistencia = 1 or cAfectaExistencia = 2) 
                            ),0.0)  Corden,
						ISNULL((select top 1 CCOSTOH from admCostosHistoricos 
							where CIDPRODUCTO = p.CIDPRODUCTO and CIDALMACEN = a.CIDALMACEN order by CFECHACOSTOH desc),0) Ccosto
                        from admProductos p
                        {inner} join admMaximosMinimos mm on p.CIDPRODUCTO = mm.CIDPRODUCTO
                        {inner} join admAlmacenes a on mm.CIDALMACEN = a.CIDALMACEN 
                            and a.CCODIGOALMACEN >= '{EscapeSql(filter.InitialWareHouse)}' 
                            and a.CCODIGOALMACEN <= '{EscapeSql(filter.FinalWareHouse)}'
                        where p.CCODIGOPRODUCTO >= '{EscapeSql(filter.InitialCode)}' and p.CCODIGOPRODUCTO <= '{EscapeSql(filter.FinalCode)}'
                        and p.CTIPOPRODUCTO = 1
                        {whereConfigured}
                        {classification}
                        order by p.CCODIGOPRODUCTO, a.CCODIGOALMACEN";

            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<AdmMaximosMinimo> results = await GetList<AdmMaximosMinimo>(sql, sqlConnection, cancellationToken);
                if (results != null)
                {
                    maxMin = results.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetMaxMinByWarehouse\n" + ex.Message);
            }
            return await Task.FromResult(maxMin);
        }

        /// <summary>
        /// Lists, per product and warehouse, the opening stock at InitialDate, units in and out
        /// during the range, the latest cost, and the most recent document that brought the product
        /// into that warehouse.
        /// </summary>
        public async Task<List<SlowMovement>> GetProductSlowMovement(FilterReport filter, CancellationToken cancellationToken)
        {
            List<SlowMovement> slowMovements = new List<SlowMovement>();

            string initial;
            // Same month rule as GetMaxMinByWarehouse: January reads the opening columns, month m
            // reads period m-1.
            if (filter.InitialDate.Month == 1)
            {
                initial = "sum(cEntradasIniciales - cSalidasIniciales)";
            }
            else
            {
                int valor = filter.InitialDate.Month;
                valor--;
                initial = $"sum(cEntradasPeriodo{valor} - cSalidasPeriodo{valor}) ";
            }

            // The empty-string assignment is replaced at once by the generated classification
            // condition for alias p.
            string classification = string.Empty;
            classification = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");

            string existenceWhareouse = string.Empty;
            // IdWarehouseSelect is inserted as a ready comma-separated list of warehouse ids; null
            // or empty leaves every warehouse in.
            if (!string.IsNullOrEmpty(filter.IdWarehouseSelect))
            {
                existenceWhareouse = " and m.CIDALMACEN  in (" + filter.IdWarehouseSelect + ") ";
            }

            // First day of the InitialDate month, starting the movement window that is added to
            // the stored balance.
            var mesInicio = new DateTime(filter.InitialDate.Year, filter.InitialDate.Month, 1).ToString("dd/MM/yyyy");

            // The document join picks, for each product and warehouse, the latest movement with
            // CAFECTAEXISTENCIA 1 whose CIDDOCUMENTODE is not 5 or 6; the GROUP BY collapses the
            // one row per movement from the admMovimientos join into one row per product,
            // warehouse and document, and products without status 1 are dropped unless
            // IsItIncludeDisabledProducts is set.
            sql = $@"Declare @lFechaIni as datetime;
                    Declare @lFechaFin as datetime;
                    Declare @codeIncial as varchar(30);
                    Declare @codeFinal as varchar(30);
                    Declare @AlmIncial as varchar(30);
                    Declare @AlmFinal as varchar(30);
                    DECLARE @linicioMes AS DATETIME; 
                    declare @idEjercicio as int;

                    set @lFechaIni = CONVERT(datetime,'{filter.InitialDate:dd/MM/yyyy}',103)
                    set @lFechaFin = CONVERT(datetime,'{filter.FinalDate:dd/MM/yyyy}',103)
                    set @codeIncial = '{EscapeSql(filter.InitialCode)}'
                    set @codeFinal = '{EscapeSql(filter.FinalCode)}'
                    set @AlmIncial = '{EscapeSql(filter.InitialWareHouse)}'
                    set @AlmFinal = '{EscapeSql(filter.FinalWareHouse)}'

                    set @idEjercicio = (select CIDEJERCICIO from admEjercicios where CEJERCICIO = '{filter.InitialDate.Year}')
                    SET @linicioMes = convert(datetime,'{mesInicio}',103)

                    select p.CIDPRODUCTO, p.CCODIGOPRODUCTO,  p.CNOMBREPRODUCTO, 
                    a.CIDALMACEN, a.CCODIGOALMACEN, a.CNOMBREALMACEN,
                    ISNULL((select 
                    {initial}  --Varia según el mes
                    from admExistenciaCosto ec
                    where ec.cIdProducto = p.cIdProducto and ec.cIdEjercicio = @idEjercicio
	                    and ec.CIDALMACEN = m.CIDALMACEN
                        and ec.cTipoExistencia = 1),0.0)
                    + ISNULL((select sum(case when cAfectaExistencia = 1 then cUnidades else - cUnidades end) 
                        from admMovimientos where cIdProducto = p.cIdProducto and CIDALMACEN = m.CIDALMACEN
                        and cFecha >=  convert(datetime,@linicioMes,103) and cFecha < @lFechaIni and cAfectadoInventario = 1 
                        and (cAfectaExistencia = 1 or cAfectaExistencia = 2) 
                        ),0.0) ExistenciaIncial,
                    d.CIDDOCUMENTO, d.CFECHA, d.CSERIEDOCUMENTO, d.CFOLIO,
                    ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 1 THEN cUnidades ELSE 0 END ) 
                        FROM admMovimientos AS m1
                        WHERE m1.cIdProducto = p.cIdProducto AND m1.cFecha >= @lFechaIni AND m1.cFecha <= @lFechaFIn 
						and m1.cidalmacen = m.cidalmacen
                        AND m1.cAfectadoInventario <> 0), 0.0) AS cEntradas,
                    ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 2 THEN cUnidades ELSE 0 END ) 
                        FROM admMovimientos AS m1
                        WHERE m1.cIdProducto = p.cIdProducto AND m1.cFecha >= @lFechaIni AND m1.cFecha <= @lFechaFIn 
						and m1.cidalmacen = m.cidalmacen
                        AND m1.cAfectadoInventario <> 0), 0.0) AS cSalidas,
							(select top 1 CCOSTOH from admCostosHistoricos 
							where CIDPRODUCTO = p.CIDPRODUCTO and CIDALMACEN = a.CIDALMACEN order by CFECHACOSTOH desc) Ccosto
                    from admproductos p
                    inner join admMovimientos m on p.CIDPRODUCTO = m.CIDPRODUCTO
                    inner join admAlmacenes a on m.CIDALMACEN = a.CIDALMACEN
                    inner join admdocumentos d on (select top 1 CIDDOCUMENTO from admMovimientos 
                        where CIDPRODUCTO = p.CIDPRODUCTO and CAFECTAEXISTENCIA = 1 and CIDALMACEN = a.CIDALMACEN 
                        and CIDDOCUMENTODE not in (5,6)
                        order by cfecha desc) = d.CIDDOCUMENTO
                    where p.CCODIGOPRODUCTO >= @codeIncial and p.CCODIGOPRODUCTO <= @codeFinal
                    ---and a.CCODIGOALMACEN >= @AlmIncial and a.CCODIGOALMACEN <= @AlmFinal
                    {classification} {existenceWhareouse} {(filter.IsItIncludeDisabledProducts ? "" : " and p.CSTATUSPRODUCTO = 1 ")}
                    group by p.CIDPRODUCTO, p.CCODIGOPRODUCTO,  p.CNOMBREPRODUCTO, 
                    a.CIDALMACEN, a.CCODIGOALMACEN, a.CNOMBREALMACEN, m.CIDALMACEN,
                    d.CIDDOCUMENTO, d.CFECHA, d.CSERIEDOCUMENTO, d.CFOLIO
                    order by p.CCODIGOPRODUCTO, a.CCODIGOALMACEN";

            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<AdmproductoLentoMovimiento> results = await GetList<AdmproductoLentoMovimiento>(sql, sqlConnection, cancellationToken);
                if (results != null)
                {
                    slowMovements = results.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetProductSlowMovement\n" + ex.Message);
            }

            return await Task.FromResult(slowMovements);
        }

        /// <summary>
        /// Builds a pivot of units sold per warehouse for documents with CIDDOCUMENTODE 3 or 4, one
        /// row per product and one column per warehouse, then reads it through ProcesaData.
        /// </summary>
        public async Task<List<ProductWarehouse>> ProductsWarehouseUnits(FilterWarehouseSale filter)
        {
            List<ProductWarehouse> products = new List<ProductWarehouse>();

            var typeProduct = string.Empty;
            // Optional filters are built as SQL fragments and left empty when the filter value is
            // null or empty, so the query still parses without them.
            string conceptDocument = string.IsNullOrEmpty(filter.IdConceptDocument) ? "" : " and d.CIDCONCEPTODOCUMENTO in (" + filter.IdConceptDocument + ") ";
            if (!string.IsNullOrEmpty(filter.TypeProduct))
            {
                typeProduct = " and P.CTIPOPRODUCTO in (" + filter.TypeProduct + ")";
            }

            string classification = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");

            // Dates use the unseparated yyyyMMdd form, which SQL Server reads the same way under
            // any language setting; SelectItem supplies the pivot column list after the three
            // product columns and InItem the PIVOT IN list, both as ready SQL text that must name
            // the same warehouse columns.
            sql = string.Format(@"DECLARE @FechaInicial as DateTime; 
                    DECLARE @FechaFinal as DateTime; 
                    DECLARE @ProductoInicial as char(30);
                    DECLARE @ProductoFinal as char(30);

                    SET @ProductoInicial = '{0}'; 
                    SET @ProductoFinal = '{1}'; 
                    SET @FechaInicial = '{2:yyyyMMdd}';  
                    SET @FechaFinal = '{3:yyyyMMdd}';
                    SELECT CIDPRODUCTO, CCODIGOPRODUCTO, CNOMBREPRODUCTO, {4}
                FROM  ( 
	                SELECT p.CIDPRODUCTO, P.CCODIGOPRODUCTO, P.CNOMBREPRODUCTO, CAST(M.CIDALMACEN AS VARCHAR) AS ALMACEN,  
		                m.CUNIDADES unidades
		                from admMovimientos as M 
		                LEFT JOIN  admProductos as P ON M.CIDPRODUCTO = P.CIDPRODUCTO 
		                INNER JOIN  admDocumentos AS D ON M.CIDDOCUMENTO = D.CIDDOCUMENTO  
		                WHERE D.CIDDOCUMENTODE IN (3,4) AND D.CCANCELADO=0 
                        {5} {6} {7}
                        and P.CSUBTIPO not in (9)
		                and (D.CFECHA between @FechaInicial AND @FechaFinal) 
		                AND (P.CCODIGOPRODUCTO BETWEEN @ProductoInicial AND @ProductoFinal) 
		                and m.CIDALMACEN in ({8})
                ) P PIVOT( SUM(unidades)  FOR ALMACEN IN ({9}) )  AS PIVOTTABLE ORDER BY CCODIGOPRODUCTO"
                , EscapeSql(filter.InitialCode), EscapeSql(filter.FinalCode), filter.InitialDate, filter.FinalDate, filter.SelectItem, typeProduct, conceptDocument, classification, filter.IDWarehouse, filter.InItem);

            try
            {
                // ProcesaData takes no arguments and runs the query held in sql, so it must come
                // after the assignment above; errors it raises, including a duplicate column name,
                // are logged by this catch.
                products = await ProcesaData();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("ProductsWarehouseUnits\n" + ex.Message);
            }

            return await Task.FromResult(products);
        }

        /// <summary>
        /// Same pivot as ProductsWarehouseUnits but sums net amounts converted to the currency
        /// idCurrent instead of units.
        /// </summary>
        public async Task<List<ProductWarehouse>> ProductsWarehouseAmounts(FilterWarehouseSale filter, int idCurrent)
        {
            List<ProductWarehouse> products = new List<ProductWarehouse>();

            var typeProduct = string.Empty;
            string conceptDocument = string.IsNullOrEmpty(filter.IdConceptDocument)
                                      ? ""
                                      : " and d.CIDCONCEPTODOCUMENTO in (" + filter.IdConceptDocument + ") ";
            if (!string.IsNullOrEmpty(filter.TypeProduct))
            {
                typeProduct = " and P.CTIPOPRODUCTO in (" + filter.TypeProduct + ")";
            }

            // Only the first discount is subtracted in this report.
            string netoFormula = filter.IsIncludeDiscount ? "(M.CNETO - M.CDESCUENTO1)" : "M.CNETO";

            string classification = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");

            // When a document's currency equals idCurrent the amount is used as-is, otherwise it
            // is multiplied by the document exchange rate; a net of 50 at rate 20 adds 1000 to
            // that warehouse column.
            sql = string.Format(@"DECLARE @FechaInicial as DateTime; 
                    DECLARE @FechaFinal as DateTime; 
                    DECLARE @ProductoInicial as char(30);
                    DECLARE @ProductoFinal as char(30);

                    SET @ProductoInicial = '{0}'; 
                    SET @ProductoFinal = '{1}'; 
                    SET @FechaInicial = '{2:yyyyMMdd}';  
                    SET @FechaFinal = '{3:yyyyMMdd}';
                    SELECT CIDPRODUCTO, CCODIGOPRODUCTO, CNOMBREPRODUCTO, {4}
                FROM  ( 
	                SELECT p.CIDPRODUCTO, P.CCODIGOPRODUCTO, P.CNOMBREPRODUCTO, CAST(M.CIDALMACEN AS VARCHAR) AS ALMACEN,  
		                (CASE WHEN D.CIDMONEDA = {5} THEN {6} ELSE({7} * D.CTIPOCAMBIO) END) AS NETO
		                from admMovimientos as M 
		                LEFT JOIN  admProductos as P ON M.CIDPRODUCTO = P.CIDPRODUCTO 
		                INNER JOIN  admDocumentos AS D ON M.CIDDOCUMENTO = D.CIDDOCUMENTO  
		                WHERE D.CIDDOCUMENTODE IN (3,4) AND D.CCANCELADO=0 
                        {8} {9} {10}
                        and P.CSUBTIPO not in (9)
		                and (D.CFECHA between @FechaInicial AND @FechaFinal) 
		                AND (P.CCODIGOPRODUCTO BETWEEN @ProductoInicial AND @ProductoFinal) 
		                and m.CIDALMACEN in ({11})
                ) P PIVOT( SUM(NETO)  FOR ALMACEN IN ({12}) )  AS PIVOTTABLE ORDER BY CCODIGOPRODUCTO"
                , EscapeSql(filter.InitialCode), EscapeSql(filter.FinalCode), filter.InitialDate, filter.FinalDate, filter.SelectItem, idCurrent, netoFormula, netoFormula, typeProduct, conceptDocument, classification, filter.IDWarehouse, filter.InItem);

            try
            {
                products = await ProcesaData();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("ProductsWarehouseAmounts\n" + ex.Message);
            }

            return await Task.FromResult(products);
        }

        /// <summary>
        /// Runs the query in sql on its own connection, disposed with the command and reader when
        /// done, and turns each pivot row into a ProductWarehouse whose dictionary holds one value
        /// per warehouse column.
        /// </summary>
        private Task<List<ProductWarehouse>> ProcesaData()
        {
            List<ProductWarehouse> results = new List<ProductWarehouse>();
            using (SqlConnection sqlConnection = GetConnection())
            using (SqlCommand sqlCommand = new SqlCommand(sql, sqlConnection))
            {
                sqlConnection.Open();

                using (SqlDataReader reader = sqlCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ProductWarehouse product = new ProductWarehouse()
                        {
                            ID_Product = Convert.ToInt32(reader["CIDPRODUCTO"].ToString()),
                            Code_Product = reader["CCODIGOPRODUCTO"].ToString(),
                            Name_Product = reader["CNOMBREPRODUCTO"].ToString()
                        };

                        // Index 3 is the first pivot column, because the query always selects
                        // CIDPRODUCTO, CCODIGOPRODUCTO and CNOMBREPRODUCTO first.
                        for (int i = 3; i < reader.FieldCount; i++)
                        {
                            string key_Name = reader.GetName(i);
                            // PIVOT yields null for a warehouse with no movements for that
                            // product, and that is stored as 0.
                            var valor = reader.IsDBNull(i) ? 0 : reader.GetValue(i);
                            // The column name is the key, so two pivot columns with the same name
                            // make Add throw and end the whole read.
                            product.DictionaryOf_SalesWareHouse.Add(key_Name, Convert.ToDouble(valor));
                        }

                        results.Add(product);
                    }//Fin While
                }
            }

            return Task.FromResult(results);
        }
        #endregion

        #region Productos Precios
        public Task<List<ProductWithPriceList>> GetProductWithPrices(FilterProduct filter)
        {
            List<ProductWithPriceList> products = new List<ProductWithPriceList>();

            string classification = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");

            // The range is inclusive and compares codes as text, so with range A to B a longer
            // code such as B1 falls outside.
            sql = @"select CCODIGOPRODUCTO, CNOMBREPRODUCTO, CIMPUESTO1, CIMPUESTO2,
                    CPRECIO1, CPRECIO2, CPRECIO3, CPRECIO4, CPRECIO5, CPRECIO6,
                    CPRECIO7, CPRECIO8, CPRECIO9, CPRECIO10
                    from admproductos p
                    where CSTATUSPRODUCTO = 1
                    and CCODIGOPRODUCTO >= '" + EscapeSql(filter.InitialCode) + @"' and CCODIGOPRODUCTO <= '" + EscapeSql(filter.FinalCode) + @"'
                    and CSUBTIPO not in (9)
                    " + classification + @"
                    order by CCODIGOPRODUCTO";


            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<AdmProductoPrecio> results = GetList<AdmProductoPrecio>(sql, sqlConnection);
                if (results != null)
                {
                    products = results.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetProductWithPrices\n" + ex.Message);
            }

            return Task.FromResult(products);
        }
        #endregion

        #region Maximos minimos

        /// <summary>
        /// Builds a product-by-warehouse grid for editing maximum and minimum stock, restricted to
        /// products with CTIPOPRODUCTO 1 and the selected warehouses.
        /// </summary>
        public Task<List<ProductMaxMin>> GetProductMaxMin(FilterAnalisisMaxMin filter)
        {
            List<ProductMaxMin> products = new List<ProductMaxMin>();

            string classification = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");

            // The cross join creates every product and warehouse pair and the left join keeps
            // pairs without a setting, whose minimum and maximum then read 0; ids above 0 exclude
            // the zero rows of both tables.
            sql = @"select p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, m.CIDALMACEN, m.CCODIGOALMACEN, 
                    m.CNOMBREALMACEN, ISNULL(mm.CEXISTENCIAMINBASE, 0) CEXISTENCIAMINBASE, ISNULL(mm.CEXISTENCIAMAXBASE,0) CEXISTENCIAMAXBASE
                    from admProductos p
                    cross join admAlmacenes m
                    left join admMaximosMinimos mm on p.CIDPRODUCTO = mm.CIDPRODUCTO and m.CIDALMACEN = mm.CIDALMACEN
                    where p.CIDPRODUCTO > 0 and m.CIDALMACEN > 0 and
                    p.CCODIGOPRODUCTO >= '" + EscapeSql(filter.InitialCode) + @"' and p.CCODIGOPRODUCTO <= '" + EscapeSql(filter.FinalCode) + @"'
                    and m.CIDALMACEN in (" + filter.IdWarehouse + @") and p.CTIPOPRODUCTO = 1
                    " + classification + @"
                    order by p.CCODIGOPRODUCTO, m.CCODIGOALMACEN";


            SqlConnection sqlConnection = GetConnection();
            try
            {
                List<ProductosMaxMIn> results = GetList<ProductosMaxMIn>(sql, sqlConnection);
                if (results != null)
                {
                    products = results.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetProductWithPrices\n" + ex.Message);
            }

            return Task.FromResult(products);
        }

        #endregion

        /// <summary>
        /// Saves the suggested minimum and maximum for one product in one warehouse, inserting the
        /// row when none exists and updating it otherwise; returns the ExecuteQuery result, or
        /// false if it throws.
        /// </summary>
        public async Task<bool> InsertOrUpdateMaxMin(SelectProductWHInventoryMaxMin item)
        {

            // Each placeholder is used once, so the ids and values repeat in the argument list; a
            // new row gets CIDPRODUCTOPADRE and both non-convertible columns set to 0, while an
            // update changes only the two base columns.
            sql = string.Format(@"if not exists (select * from admMaximosMinimos 
                        where CIDPRODUCTO = {0} and CIDALMACEN = {1})
                        insert into admMaximosMinimos (CIDALMACEN, CIDPRODUCTO, CIDPRODUCTOPADRE, 
                        CEXISTENCIAMINBASE, CEXISTENCIAMAXBASE, CEXISTMAXNOCONVERTIBLE, CEXISTMINNOCONVERTIBLE)
                        values({2},{3},0,
                        {4},{5},0,0)
                        else
                        update admMaximosMinimos set CEXISTENCIAMAXBASE = {6}, 
                        CEXISTENCIAMINBASE = {7}
                        where CIDPRODUCTO = {8} and CIDALMACEN = {9}", item.IdProduct, item.IdWarehouse,
                                                 item.IdWarehouse, item.IdProduct, item.MinInventorySuggested,
                                                                                    item.MaxInventorySuggested,
                                                                                        item.MaxInventorySuggested,
                                                                                    item.MinInventorySuggested,
                                                                    item.IdProduct, item.IdWarehouse);

            SqlConnection sqlConnection = GetConnection();
            bool resul = false;
            try
            {
                // The method name is passed to ExecuteQuery along with the query and connection.
                resul = await ExecuteQuery(sql, sqlConnection, "InsertOrUpdateMaxMin");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertOrUpdateMaxMin\n" + ex.Message);
            }

            return await Task.FromResult(resul);
        }
    }
}
