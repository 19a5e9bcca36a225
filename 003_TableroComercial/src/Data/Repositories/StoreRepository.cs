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
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.UI.Components.SearchAproximation;


namespace Tablero_Comercial.Data.Repositories
{
    /// <summary>
    /// Implements ISearchRepository explicitly, so generic search calls unpack a permission level
    /// from modifiersData and reach the public store methods.
    /// </summary>
    class StoreRepository : RepositoryBase , IStoreRepository, ISearchRepository
    {
        /// <summary>
        /// Looks up one warehouse by ID with no permission filter; every query here excludes
        /// cidalmacen 0. It returns null when no row matches or the query fails, unlike
        /// GetFirstStore and GetLastStore, which return an empty Search.
        /// </summary>
        Task<Search> ISearchRepository.GetElementById(int identifier)
        {
            Search search = null;

            sql = string.Format(@"select top 1 CIDALMACEN, RTRIM(CCODIGOALMACEN) CCODIGOALMACEN, CNOMBREALMACEN 
                    from admAlmacenes 
                    where cidalmacen <> 0 and (CIDALMACEN = '{0}')", identifier);

            // The connection is obtained before the try, so an exception raised while getting it
            // is not caught or logged here.
            SqlConnection sqlConnection = GetConnection();

            try
            {
                AdmAlmacen cliente = Get<AdmAlmacen>(sql, sqlConnection);

                if (cliente != null)
                {
                    search = cliente.ToSearch();
                }
            }
            catch (System.Exception ex)
            {
                // Logs the failing statement first, then the method tag and exception message;
                // every catch in this class follows the same pattern.
                json.GuardarError(sql);
                json.GuardarError(@"ThrowIn:" + GetType().Name + ".GetElementById" + "\n" + ex.Message);
            }

            return Task.FromResult(search);
        }

        /// <summary>
        /// modifiersData[0] must be a boxed int permission level. An empty array or another type
        /// throws before any query runs.
        /// </summary>
        Task<Search> ISearchRepository.GetFirstElement(params object[] modifiersData)
        {
            return GetFirstStore((int)modifiersData[0]);
        }

        Task<Search> ISearchRepository.GetLastElement(params object[] modifiersData)
        {
            return GetLastStore((int)modifiersData[0]);
        }

        /// <summary>
        /// The same modifiersData rule applies as in GetFirstElement.
        /// </summary>
        IEnumerable<Search> ISearchRepository.GetElementsSearch(string searchKeyString, CancellationToken cancellationToken, params object[] modifiersData)
        {
            return GetStoreEnumerableSearch(searchKeyString, cancellationToken, (int)modifiersData[0]);
        }

        /// <summary>
        /// Returns the permitted warehouse that sorts first by CCODIGOALMACEN, not by ID. It starts
        /// from an empty Search, so the caller gets a non-null object even when no warehouse is
        /// permitted or the query fails.
        /// </summary>
        public Task<Search> GetFirstStore(int nivel)
        {
            Search search = new Search();

            sql = $@"select top 1 CIDALMACEN, RTRIM(CCODIGOALMACEN) CCODIGOALMACEN, CNOMBREALMACEN 
                    from admAlmacenes 
                    where cidalmacen <> 0 AND CIDALMACEN IN ({AuxiliaryQuery.GeneratePermissionsWarehouse(nivel)})
                    order by CCODIGOALMACEN ";

            SqlConnection sqlConnection = GetConnection();

            try
            {
                AdmAlmacen cliente = Get<AdmAlmacen>(sql, sqlConnection);

                if (cliente != null)
                {
                    search = cliente.ToSearch();
                }
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError(@"GetFirstStore" + "\n" + ex.Message);
            }

            return Task.FromResult(search);
        }

        /// <summary>
        /// Mirrors GetFirstStore with descending code order, giving the last permitted warehouse.
        /// </summary>
        public Task<Search> GetLastStore(int nivel)
        {
            Search search = new Search();

            sql = $@"select top 1 CIDALMACEN, RTRIM(CCODIGOALMACEN) CCODIGOALMACEN, CNOMBREALMACEN 
                    from admAlmacenes   
                    where cidalmacen <> 0 AND CIDALMACEN IN ({AuxiliaryQuery.GeneratePermissionsWarehouse(nivel)})
                    order by CCODIGOALMACEN desc";

            SqlConnection sqlConnection = GetConnection();

            try
            {
                AdmAlmacen cliente = Get<AdmAlmacen>(sql, sqlConnection);

                if (cliente != null)
                {
                    search = cliente.ToSearch();
                }
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError(@"GetLastStore" + "\n" + ex.Message);
            }

            return Task.FromResult(search);
        }

        /// <summary>
        /// Returns every permitted warehouse whose code or name contains the text, with no cap on
        /// rows.
        /// </summary>
        public Task<List<Search>> GetStoreSearch(string search, int nivel)
        {
            List<Search> responses = new List<Search>();

            // A null search interpolates as empty text, so like '%%' matches every non-null code.
            // Any % or _ in the text still acts as a LIKE wildcard.
            string searchText = EscapeSqlText(search);

            sql = $@"select CIDALMACEN, RTRIM(CCODIGOALMACEN) CCODIGOALMACEN, CNOMBREALMACEN 
                    from admAlmacenes 
                    where cidalmacen <> 0 AND CIDALMACEN IN ({AuxiliaryQuery.GeneratePermissionsWarehouse(nivel)})
                    and (CCODIGOALMACEN like '%{searchText}%' or CNOMBREALMACEN like '%{searchText}%')
                    order by CCODIGOALMACEN";

            SqlConnection sqlConnection = GetConnection();

            try
            {
                List<AdmAlmacen> AdmMovimientos = GetList<AdmAlmacen>(sql, sqlConnection);

                if (AdmMovimientos != null)
                {

                    responses = AdmMovimientos.ConvertAll(x => x.ToSearch());
                }
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError(@"GetStoreSearch" + "\n" + ex.Message);
            }

            return Task.FromResult(responses);
        }

        /// <summary>
        /// Uses the same filter as GetStoreSearch but caps the result at 500 rows. It hands the
        /// caller's cancellation token and a connection from GetConnectionBaseRepository to
        /// GetEnumerableFromList.
        /// </summary>
        public IEnumerable<Search> GetStoreEnumerableSearch(string search, CancellationToken cancellationToken, int nivel)
        {
            string searchText = EscapeSqlText(search);

            sql = $@"select top 500 CIDALMACEN, RTRIM(CCODIGOALMACEN) CCODIGOALMACEN, CNOMBREALMACEN 
                    from admAlmacenes 
                    where cidalmacen <> 0 AND CIDALMACEN IN ({AuxiliaryQuery.GeneratePermissionsWarehouse(nivel)})
                    and (CCODIGOALMACEN like '%{searchText}%' or CNOMBREALMACEN like '%{searchText}%')
                    order by CCODIGOALMACEN";

            try
            {
                IEnumerable<AdmAlmacen> AdmMovimientos = GetEnumerableFromList<AdmAlmacen>(sql, GetConnectionBaseRepository(), cancellationToken);

                // A null source becomes an empty list, so callers can always enumerate the result.
                return AdmMovimientos?.Select(x => x.ToSearch()) ?? new List<Search>();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError(@"GetStoreSearch" + "\n" + ex.Message);
            }

            return new List<Search>();
        }

        /// <summary>
        /// Like GetElementById, this applies no permission filter. The int is written inside
        /// quotes, so the comparison relies on SQL Server converting that literal.
        /// </summary>
        public Task<List<Search>> GetStoreSearchById(int Id)
        {
            List<Search> responses = new List<Search>();

            sql = string.Format(@"select CIDALMACEN, RTRIM(CCODIGOALMACEN) CCODIGOALMACEN, CNOMBREALMACEN 
                    from admAlmacenes 
                    where cidalmacen <> 0 and (CIDALMACEN = '{0}')", Id);

            SqlConnection sqlConnection = GetConnection();

            try
            {
                List<AdmAlmacen> AdmMovimientos = GetList<AdmAlmacen>(sql, sqlConnection);

                if (AdmMovimientos != null)
                {

                    responses = AdmMovimientos.ConvertAll(x => x.ToSearch());
                }
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError(@"GetStoreSearchById" + "\n" + ex.Message);
            }

            return Task.FromResult(responses);
        }

        /// <summary>
        /// Builds SelectItem entries through ToItem for permitted warehouses only. Unlike the
        /// Search queries, it also trims the names.
        /// </summary>
        public Task<List<SelectItem>> GetStoreAll(int nivel)
        {
            List<SelectItem> responses = new List<SelectItem>();

            sql = $@"select CIDALMACEN, RTRIM(CCODIGOALMACEN) CCODIGOALMACEN, RTRIM(CNOMBREALMACEN) CNOMBREALMACEN
                    from admAlmacenes 
                    where cidalmacen <> 0 AND CIDALMACEN IN ({AuxiliaryQuery.GeneratePermissionsWarehouse(nivel)})
                    order by CCODIGOALMACEN";

            SqlConnection sqlConnection = GetConnection();

            try
            {
                List<AdmAlmacen> AdmMovimientos = GetList<AdmAlmacen>(sql, sqlConnection);

                if (AdmMovimientos != null)
                {

                    responses = AdmMovimientos.ConvertAll(x => x.ToItem());
                }
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError(@"GetStoreAll" + "\n" + ex.Message);
            }

            return Task.FromResult(responses);
        }

        /// <summary>
        /// This overload takes no permission level and lists every warehouse except ID 0.
        /// </summary>
        public Task<List<SelectItem>> GetStoreAll()
        {
            List<SelectItem> responses = new List<SelectItem>();

            sql = $@"select CIDALMACEN, RTRIM(CCODIGOALMACEN) CCODIGOALMACEN, RTRIM(CNOMBREALMACEN) CNOMBREALMACEN
                    from admAlmacenes 
                    where cidalmacen <> 0 
                    order by CCODIGOALMACEN";

            SqlConnection sqlConnection = GetConnection();

            try
            {
                List<AdmAlmacen> AdmMovimientos = GetList<AdmAlmacen>(sql, sqlConnection);

                if (AdmMovimientos != null)
                {

                    responses = AdmMovimientos.ConvertAll(x => x.ToItem());
                }
            }
            catch (System.Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError(@"GetStoreAll" + "\n" + ex.Message);
            }

            return Task.FromResult(responses);
        }

        /// <summary>
        /// For every permitted warehouse and every cTipoProducto 1 product within the code ranges,
        /// computes opening units before InitialDate, entries and exits from InitialDate through
        /// FinalDate, their costs, a last cost and a display unit. Only movements with non-zero
        /// cAfectadoInventario count; cAfectaExistencia 1 adds and 2 subtracts. FROM is a cross
        /// product of admAlmacenes and admProductos, so a product with no movements still yields a
        /// row of zeros from the ISNULL wrappers. StatusProduct 0 keeps cStatusProducto 1, 1 keeps
        /// 0, and any other value applies no status filter.
        /// </summary>
        public async Task<List<WarehouseInventory>> GetWarehouseInventory(FilterWarehouseInventory filter, CancellationToken cancellationToken, int nivel)
        {
            List<WarehouseInventory> inventories = new List<WarehouseInventory>();

            string query2 = string.Empty;

            // Builds the classification filter on the prod alias, which is appended last to the
            // WHERE clause as {17}.
            query2 = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "prod");

            // Dates are written as dd/MM/yyyy and converted with style 103, which reads
            // day/month/year. Code and warehouse bounds use BETWEEN on trimmed codes, an inclusive
            // text range. {6}, {7}, {9} and {10} come from AuxiliarytypeChange(1, 0) and close a
            // CASE with a divisor. With idMoneda 1 it evaluates CASE WHEN 1 <> 1 ... ELSE 1, so
            // each cost is divided by 1. {8} is the matching exchange-rate join that supplies TC;
            // the later cost subqueries write that join inline.
            sql = string.Format(@" Declare @lFechaIni as datetime; 
                    Declare @lFechaFin as datetime; 
                    Declare @lDelProducto as char(30); 
                    Declare @lAlProducto as char(30); 
                    Declare @AlmacenIni as char(30); 
                    Declare @AlmacenFin as char(30); 
                    Declare @StatusProducto as int;

                    set @lFechaIni = convert(date,'{0:dd/MM/yyyy}',103); 
                    set @lFechaFin = convert(date,'{1:dd/MM/yyyy}',103); 
                    set @lDelProducto = '{2}';
                    set @lAlProducto = '{3}';
                    set @AlmacenIni = '{4}';
                    set @AlmacenFin = '{5}';

                    SELECT prod.cIdProducto, prod.cCodigoProducto, prod.cNombreProducto, prod.cIdUnidadBase, prod.cIdUnidadNoConvertible, 
                    prod.cStatusProducto, prod.cMetodoCosteo, prod.cCostoEstandar, prod.cErrorCosto, prod.cFechaErrorCosto, 
                    prod.cIdUnidadCompra, prod.cIdUnidadVenta, alm.cIdAlmacen, alm.cCodigoAlmacen as almCodigoAlmacen, alm.cNombreAlmacen, 
                    ROUND(ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 1 THEN cUnidades ELSE 0 END ) 
                        - SUM(CASE WHEN cAfectaExistencia = 2 THEN  cUnidades ELSE 0 END ) FROM admMovimientos AS Movto 
                        LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto WHERE movto.cIdAlmacen=alm.cIdAlmacen 
                        AND movto.cIdProducto = prod.cIdProducto AND movto.cFecha < @lFechaIni 
                        AND cAfectadoInventario <> 0), 0.0),5,0) AS cUnidades, 

                    ISNULL((SELECT SUM(CASE cAfectaExistencia  WHEN 1 THEN cUnidadesNC ELSE 0 END) 
                        - SUM(CASE cAfectaExistencia WHEN 2 THEN cUnidadesNC ELSE 0 END) FROM admMovimientos movto 
                        WHERE movto.cIdAlmacen=alm.cIdAlmacen AND cIdProducto = prod.cIdProducto AND movto.cFecha < @lFechaIni 
                        AND cAfectadoInventario <> 0 ), 0.0) AS cUnidadesNC, 

                    ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 1 THEN cUnidades ELSE 0 END ) FROM admMovimientos AS Movto 
                        LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto WHERE movto.cIdAlmacen=alm.cIdAlmacen 
                        AND movto.cIdProducto = prod.cIdProducto AND movto.cFecha >= @lFechaIni AND movto.cFecha <= @lFechaFIn 
                        AND cAfectadoInventario <> 0 ), 0.0) AS cEntradas, 

                    ISNULL((SELECT SUM(CASE cAfectaExistencia WHEN 1 THEN cUnidadesNC ELSE 0 END) FROM admMovimientos movto 
                        WHERE movto.cIdAlmacen=alm.cIdAlmacen AND cIdProducto = prod.cIdProducto AND movto.cFecha >= @lFechaIni 
                        AND movto.cFecha <= @lFechaFIn AND cAfectadoInventario <> 0), 0.0) AS cEntradasNC, 

                    ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 2 THEN cUnidades ELSE 0 END ) FROM admMovimientos AS Movto 
                        LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto WHERE movto.cIdAlmacen=alm.cIdAlmacen 
                        AND movto.cIdProducto = prod.cIdProducto AND movto.cFecha >= @lFechaIni AND movto.cFecha <= @lFechaFIn 
                        AND cAfectadoInventario <> 0 ), 0.0) AS cSalidas, 

                    ISNULL((SELECT SUM(CASE cAfectaExistencia WHEN 2 THEN cUnidadesNC ELSE 0 END) FROM admMovimientos movto 
                        WHERE movto.cIdAlmacen=alm.cIdAlmacen AND cIdProducto = prod.cIdProducto AND movto.cFecha >= @lFechaIni 
                        AND movto.cFecha <= @lFechaFIn AND cAfectadoInventario <> 0), 0.0) AS cSalidasNC, 

                    ISNULL((SELECT SUM(CASE WHEN Movto.cAfectaExistencia = 1 THEN Movto.cCostoEspecifico / 
                        {6}
                        - SUM(CASE WHEN Movto.cAfectaExistencia = 2 THEN  Movto.cCostoEspecifico / 
                        {7}
                        FROM admMovimientos AS Movto LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto 
                        LEFT JOIN admMovimientos MP ON Movto.CIDMOVTOOWNER = MP.CIDMOVIMIENTO 
                        LEFT JOIN admDocumentos D ON D.CIDDOCUMENTO = (CASE Movto.CMOVTOOCULTO WHEN 0 THEN Movto.CIDDOCUMENTO 
                            ELSE MP.CIDDOCUMENTO END)  
                        {8}
                        WHERE movto.cIdAlmacen=alm.cIdAlmacen AND movto.cIdProducto = prod.cIdProducto AND movto.cFecha < @lFechaIni 
                        AND Movto.cAfectadoInventario <> 0 ), 0.0) AS cCostoEspecifico, 

                        ISNULL((SELECT SUM(CASE WHEN Movto.cAfectaExistencia = 1 THEN Movto.cCostoEspecifico / 
                            {9}
                            FROM admMovimientos AS Movto LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto LEFT JOIN admMovimientos MP ON Movto.CIDMOVTOOWNER = MP.CIDMOVIMIENTO 
                            LEFT JOIN admDocumentos D ON D.CIDDOCUMENTO = (CASE Movto.CMOVTOOCULTO WHEN 0 THEN Movto.CIDDOCUMENTO ELSE MP.CIDDOCUMENTO END)  
                            LEFT JOIN admTiposCambio AS TC ON TC.CIDTIPOCAMBIO = (SELECT TOP 1 CIDTIPOCAMBIO FROM admTiposCambio WHERE CIDMONEDA = 1 ORDER BY ABS(DATEDIFF(DAY, CFECHA,D.CFECHA)), cFecha)
                            WHERE movto.cIdAlmacen=alm.cIdAlmacen AND movto.cIdProducto = prod.cIdProducto AND movto.cFecha >= @lFechaIni 
                            AND movto.cFecha <= @lFechaFIn AND Movto.cAfectadoInventario <> 0 ), 0.0) AS cCostoEntradas, 

                        ISNULL((SELECT SUM(CASE WHEN Movto.cAfectaExistencia = 2 THEN Movto.cCostoEspecifico / 
                            {10}
                            FROM admMovimientos AS Movto LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto LEFT JOIN admMovimientos MP ON Movto.CIDMOVTOOWNER = MP.CIDMOVIMIENTO 
                            LEFT JOIN admDocumentos D ON D.CIDDOCUMENTO = (CASE Movto.CMOVTOOCULTO WHEN 0 THEN Movto.CIDDOCUMENTO ELSE MP.CIDDOCUMENTO END)  
                            --configurablefTipoCambioSubquery
                            LEFT JOIN admTiposCambio AS TC ON TC.CIDTIPOCAMBIO = (SELECT TOP 1 CIDTIPOCAMBIO FROM admTiposCambio 
                            WHERE CIDMONEDA = 1 ORDER BY ABS(DATEDIFF(DAY, CFECHA,D.CFECHA)), cFecha)  

                            WHERE movto.cIdAlmacen=alm.cIdAlmacen AND movto.cIdProducto = prod.cIdProducto AND movto.cFecha >= @lFechaIni AND movto.cFecha <= @lFechaFIn 
                            AND Movto.cAfectadoInventario <> 0), 0.0) AS cCostoSalidas, 

                    
                    {11}
                        c.cFechaCostoH <= @lFechaFin order by c.CFECHACOSTOH desc),0) as impUltimoCosto,   
                    {12}
                    FROM admAlmacenes alm, admProductos AS prod
                    {13}
                    WHERE rTrim(ltrim(prod.cCodigoProducto)) between @lDelProducto 
                    and @lAlProducto and rTrim(ltrim(alm.cCodigoAlmacen)) between @AlmacenIni and @AlmacenFin 
                    and prod.cidproducto <> 0 and prod.cTipoProducto = 1
                    AND alm.CIDALMACEN IN ({14})
                    {15}
                    {16}
                    {17}
                    ORDER BY almCodigoAlmacen, prod.cCodigoProducto ",
                    filter.InitialDate, 
                    filter.FinalDate, 
                    EscapeSqlText(filter.InitialCode), 
                    EscapeSqlText(filter.FinalCode), 
                    EscapeSqlText(filter.InitialWareHouse), 
                    EscapeSqlText(filter.FinalWareHouse),
                    this.AuxiliarytypeChange(1, 0),
                    this.AuxiliarytypeChange(1, 0),
                    this.AuxiliarytypeChange(1, 1),
                    this.AuxiliarytypeChange(1, 0),
                    this.AuxiliarytypeChange(1, 0),
                    this.AuxiliaryCost(filter.CostoBy),
                    (filter.IdUnit >= 2 ? " ISNULL(unid.cDespliegue, ' ') AS cDespliegue, ISNULL(conv.cFactorConversion, 1) AS cFactorConversion " : " ISNULL(unid.cDespliegue, ' ') AS cDespliegue, 1 AS cFactorConversion  "),
                    this.AuxiliaryUnits(filter.TypeUnit, filter.IdUnit),
                    AuxiliaryQuery.GeneratePermissionsWarehouse(nivel),
                    (filter.StatusProduct == 0 ? " and prod.cStatusProducto = 1  " : ""),
                    (filter.StatusProduct == 1 ? " and prod.cStatusProducto = 0 " : ""),
                    query2
            );

            // This is the only awaited call here, using the GetList overload that takes the token.
            // If cancellation surfaces as an exception, it is caught and logged like any other
            // failure, and the empty list returns.
            var connection = GetConnection();

            try
            {
                var inventoriesDb = await GetList<InventarioAlmacen>(sql, connection, cancellationToken);

                if (inventoriesDb != null)
                {
                    inventories = inventoriesDb.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetWarehouseInventory\n" + ex.Message);
            }

            // inventories stays the empty list when the query fails or returns null.
            return await Task.FromResult(inventories);
        }

        /// <summary>
        /// Doubles each single quote so the text stays inside a quoted literal; for example, ab'c
        /// becomes ab''c. It takes object so filter values of any type can be passed. Null yields
        /// null, which string.Format and interpolation both render as empty text.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Builds the join placed as {13} between FROM and WHERE. It defines the unid alias, plus
        /// conv for cases 2 to 4, which the {12} select list reads. Case 2 joins the conversion
        /// from cIdUnidadBase to idUnit, case 3 to cIdUnidadCompra, and case 4 to cIdUnidadVenta.
        /// {12} reads conv.cFactorConversion when IdUnit &gt;= 2, so that case needs a TypeUnit
        /// from 2 to 4 for conv to exist. A unit outside 0 to 4 returns empty text, leaving unid
        /// undefined.
        /// </summary>
        private string AuxiliaryUnits(int unit, int idUnit)
        {
            string units = "";

            switch (unit)
            {
                case 0:
                    units = $@" LEFT JOIN admUnidadesMedidaPeso unid ON unid.cIdUnidad = prod.cIdUnidadBase ";
                    break;
                case 1:
                    units = $@" LEFT JOIN admUnidadesMedidaPeso unid ON unid.cIdUnidad = prod.cIdUnidadNoconvertible ";
                    break;
                case 2:
                    units = $@" LEFT JOIN admConversionesUnidad conv ON conv.cIdUnidad1 = prod.cIdUnidadBase AND conv.cIdUnidad2 = {idUnit}
                                LEFT JOIN admUnidadesMedidaPeso unid ON unid.cIdUnidad = conv.cIdUnidad2 ";
                    break;
                case 3:
                    units = $@" LEFT JOIN admConversionesUnidad conv ON conv.cIdUnidad1 = prod.cIdUnidadBase 
                                    AND conv.cIdUnidad2 = prod.cIdUnidadCompra 
                                LEFT JOIN admUnidadesMedidaPeso unid ON unid.cIdUnidad = conv.cIdUnidad2 ";
                    break;
                case 4:
                    units = $@" LEFT JOIN admConversionesUnidad conv ON conv.cIdUnidad1 = prod.cIdUnidadBase AND conv.cIdUnidad2 = prod.cIdUnidadVenta 
                                LEFT JOIN admUnidadesMedidaPeso unid ON unid.cIdUnidad = conv.cIdUnidad2 ";
                    break;
            }

            return units;
        }

        /// <summary>
        /// TypeQuery 0 returns a divisor followed by ELSE 0 END ), which closes the SUM(CASE WHEN
        /// ... THEN cost / opened in the template; it reads TC.CIMPORTE only when idMoneda is not
        /// 1. TypeQuery 1 returns the join that defines TC. That join picks the admTiposCambio row
        /// for idMoneda nearest the document date D.CFECHA, with the earliest cFecha breaking ties,
        /// so D must already be joined. Any other TypeQuery returns empty text.
        /// </summary>
        private string AuxiliarytypeChange(int idMoneda, int TypeQuery)
        {
            string queryTypeCurrency = "";

            switch (TypeQuery)
            {
                case 0:
                    queryTypeCurrency = $@" ISNULL(CASE WHEN {idMoneda} <> 1 THEN ISNULL(TC.CIMPORTE,1) ELSE  1 END ,1)  ELSE 0 END ) ";
                    break;
                case 1:
                    queryTypeCurrency = $@" LEFT JOIN admTiposCambio AS TC ON TC.CIDTIPOCAMBIO = (SELECT TOP 1 CIDTIPOCAMBIO 
                                FROM admTiposCambio WHERE CIDMONEDA = {idMoneda} 
                                ORDER BY ABS(DATEDIFF(DAY, CFECHA, D.CFECHA)), cFecha) ";
                    break;
            }

            return queryTypeCurrency;
        }

        private string AuxiliaryCost(int costo)
        {
            string cost = "";

            switch (costo)
            {
                case 0:
                    cost = $@" ISNULL((SELECT TOP 1 case when prod.cMetodoCosteo = 3 then c.cUltimoCostoH 
                                when prod.cMetodoCosteo = 7 then prod.cCostoEstandar else c.cCostoH end 
                                FROM admCostosHistoricos c WHERE c.cIdProducto = prod.cIdProducto 
                                AND c.cIdAlmacen = (case when prod.cMetodoCosteo = 2 or prod.cMetodoCosteo = 3 then 
                                alm.cIdAlmacen else 0 end) AND  ";
                    break;
                case 1:
                    cost = $@" ISNULL((SELECT TOP 1 c.cCostoH FROM admCostosHistoricos c WHERE c.cIdProducto = prod.cIdProducto 
                                AND c.cIdAlmacen = 0 AND ";
                    break;
                case 2:
                    cost = $@" ISNULL((SELECT TOP 1 c.cCostoH FROM admCostosHistoricos c WHERE c.cIdProducto = prod.cIdProducto 
                            AND c.cIdAlmacen = alm.cIdAlmacen AND ";
                    break;
                case 3:
                    cost = $@" ISNULL((SELECT TOP 1 c.cUltimoCostoH FROM admCostosHistoricos c WHERE c.cIdProducto = prod.cIdProducto 
                                AND c.cIdAlmacen = 0 AND ";
                    break;
                case 4:
                    cost = $@" ISNULL((SELECT TOP 1 c.cUltimoCostoH FROM admCostosHistoricos c WHERE c.cIdProducto = prod.cIdProducto 
                                AND c.cIdAlmacen = alm.cIdAlmacen AND ";
                    break;
            }

            return cost;
        }
    }
}
