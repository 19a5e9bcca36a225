/*
 * Generates SQL Server batch text for two inventory reports, one per product and one per product
 * and warehouse, from a FilterReport and the rounding digits held in RuntimeEnvironment. Each
 * builder first turns the selected classification values into an extra WHERE fragment, then fills
 * a fixed template through string.Format, writing filter values straight into the text. The
 * template declares T-SQL variables for the date range, code ranges and rounding digits, then
 * unions four row kinds told apart by a tipo column valued 1 to 4. The methods only return text;
 * they open no connection and run nothing.
 */
using System;
using System.Linq;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Querys
{
    /// <summary>
    /// Holds no state: every member is static, and the two public builders share only EscapeSql,
    /// each rebuilding its own classification fragment from the filter.
    /// </summary>
    static class ReportProducts
    {
        /// <summary>
        /// Doubles every single quote so a value placed between the template's '...' delimiters
        /// stays one string literal; for example AB'12 becomes AB''12. A null input gives null
        /// through the ?. operator, and string.Format writes a null argument as an empty string, so
        /// the matching variable is set to ''. Only the code and warehouse range values pass
        /// through here; dates, decimal counts, status and the classification fragment go into the
        /// text as formatted.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns a batch with four union branches sharing the same code range and status rule.
        /// Tipo 1 groups per product and sums admMovimientos units and cCostoEspecifico. Tipo 2
        /// gives one row per admCapasProducto record, summing units through admMovimientosCapas.
        /// Tipo 3 gives one row per admProductosDetalles product that has a characteristic value
        /// above zero and is reached through movements owned by the product's movements. Tipo 4
        /// gives one row per admNumerosSerie record with zero quantities. The union drops identical
        /// rows, and sorting by product code then tipo puts each product's totals row ahead of its
        /// other rows.
        /// </summary>
        public static string GenerateQueryProductInventory(FilterReport filter)
        {
            // Starts empty, so with no classification selected the {7}, {9}, {11} and {13}
            // placeholders expand to nothing and each WHERE clause keeps only its fixed
            // conditions.
            string condition = string.Empty;

            // Position i in the array filters column CIDVALORCLASIFICACION{i + 1}. For example, if
            // entry 0 holds Ids 3 and 7 and entry 2 holds Id 5, condition ends as " and
            // pr.CIDVALORCLASIFICACION1 in (3,7) and pr.CIDVALORCLASIFICACION3 in (5)", so a
            // product must match every position that has a selection. The array itself must not be
            // null, since reading Length would throw; its entries may be null.
            for (int i = 0; i < filter.ClassificationProduct.Length; i++)
            {
                // Null and empty entries are skipped, which keeps an empty IN () list, which T-SQL
                // rejects, out of the batch. The null test comes first, so && never reads Count on
                // a null entry. Ids are joined with commas and no quotes, each in its default
                // ToString form, and within one entry any listed Id matches.
                if (filter.ClassificationProduct[i] != null && filter.ClassificationProduct[i].Count > 0)
                    condition += $" and pr.CIDVALORCLASIFICACION{i + 1} in ({string.Join(",", filter.ClassificationProduct[i].Select(x => x.Id).ToList())})";
            }

            // Day and month come first in both the format string and CONVERT style 103, and no
            // time part is written, so each bound is midnight of its date. Opening sums take
            // movements with cFecha before @lFechaIni; period sums take cFecha from @lFechaIni
            // through @lFechaFin inclusive; rows with cAfectadoInventario 0 are ignored. Flag 1 of
            // cAfectaExistencia adds and flag 2 subtracts: 10 units flagged 1 and 4 flagged 2
            // before the start give eInicial 6, and in-period 5 and 2 give cEntradas 5 and
            // cSalidas 2. Only tipo-1 columns pass through ROUND with @unidades or @costo digits.
            return string.Format(@"Declare @lFechaIni as datetime;
                Declare @lFechaFin as datetime;
                Declare @codeIncial as varchar(30);
                Declare @codeFinal as varchar(30);
				declare @unidades as int;
				declare @costo as int;

                set @lFechaIni = CONVERT(datetime,'{0:dd/MM/yyyy}',103)
                set @lFechaFin = CONVERT(datetime,'{1:dd/MM/yyyy}',103)
                set @codeIncial = '{2}'
                set @codeFinal = '{3}'
				set @unidades = {4}
				set @costo = {5}

                select pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, u.CABREVIATURA,
                ROUND(ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 1 THEN cUnidades ELSE 0 END ) - SUM(CASE WHEN cAfectaExistencia = 2 THEN  cUnidades ELSE 0 END )
	                FROM admMovimientos AS m 
	                LEFT JOIN admProductos p ON m.cIdProducto = p.cIdProducto
	                WHERE m.cIdProducto = pr.cIdProducto AND m.CFECHA < @lFechaIni AND cAfectadoInventario <> 0), 0),@unidades) AS eInicial,
                ROUND(ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 1 THEN cUnidades ELSE 0 END ) 
	                FROM admMovimientos AS m
	                LEFT JOIN admProductos p ON m.cIdProducto = p.cIdProducto
	                WHERE m.cIdProducto = pr.cIdProducto AND m.cFecha >= @lFechaIni AND m.cFecha <= @lFechaFIn AND cAfectadoInventario <> 0), 0.0),@unidades) AS cEntradas,
                ROUND(ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 2 THEN cUnidades ELSE 0 END ) 
	                FROM admMovimientos AS m
	                LEFT JOIN admProductos p ON m.cIdProducto = p.cIdProducto
	                WHERE m.cIdProducto = pr.cIdProducto AND m.cFecha >= @lFechaIni AND m.cFecha <= @lFechaFIn AND cAfectadoInventario <> 0), 0.0),@unidades) AS cSalidas,
                ROUND(ISNULL((SELECT SUM(CASE WHEN Movto.cAfectaExistencia = 1 THEN Movto.cCostoEspecifico ELSE 0 END ) - SUM(CASE WHEN Movto.cAfectaExistencia = 2 THEN  Movto.cCostoEspecifico ELSE 0 END )
	                FROM admMovimientos AS Movto LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto
	                LEFT JOIN admMovimientos MP ON Movto.CIDMOVTOOWNER = MP.CIDMOVIMIENTO
	                LEFT JOIN admDocumentos D ON D.CIDDOCUMENTO = (CASE Movto.CMOVTOOCULTO WHEN 0 THEN Movto.CIDDOCUMENTO ELSE MP.CIDDOCUMENTO END)
	                WHERE movto.cIdProducto = pr.cIdProducto AND movto.cFecha < @lFechaIni AND Movto.cAfectadoInventario <> 0 ), 0.0),@costo) AS cCostoInicial,
                ROUND(ISNULL((SELECT SUM(CASE WHEN Movto.cAfectaExistencia = 1 THEN Movto.cCostoEspecifico ELSE 0 END )
	                FROM admMovimientos AS Movto LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto
	                LEFT JOIN admMovimientos MP ON Movto.CIDMOVTOOWNER = MP.CIDMOVIMIENTO
	                LEFT JOIN admDocumentos D ON D.CIDDOCUMENTO = (CASE Movto.CMOVTOOCULTO WHEN 0 THEN Movto.CIDDOCUMENTO ELSE MP.CIDDOCUMENTO END)
	                WHERE movto.cIdProducto = pr.cIdProducto AND movto.cFecha >= @lFechaIni AND movto.cFecha <= @lFechaFIn AND Movto.cAfectadoInventario <> 0 ), 0.0),@costo) AS cCostoEntradas,
                ROUND(ISNULL((SELECT SUM(CASE WHEN Movto.cAfectaExistencia = 2 THEN Movto.cCostoEspecifico ELSE 0 END )
	                FROM admMovimientos AS Movto LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto
	                LEFT JOIN admMovimientos MP ON Movto.CIDMOVTOOWNER = MP.CIDMOVIMIENTO 
	                LEFT JOIN admDocumentos D ON D.CIDDOCUMENTO = (CASE Movto.CMOVTOOCULTO WHEN 0 THEN Movto.CIDDOCUMENTO ELSE MP.CIDDOCUMENTO END)
	                WHERE movto.cIdProducto = pr.cIdProducto AND movto.cFecha >= @lFechaIni AND movto.cFecha <= @lFechaFIn AND Movto.cAfectadoInventario <> 0), 0.0),@costo) AS cCostoSalidas,
                pr.CCONTROLEXISTENCIA, 1 tipo, ' ' CNUMEROLOTE, ''CFECHACADUCIDAD, '' CFECHACADUCIDAD,   '' CPEDIMENTO, '' CFECHAPEDIMENTO, 
                '' CNUMADUANA, '' CADUANA, '' CCLAVESAT, '' CTIPOCAMBIO, '' Caracteristica1, '' Caracteristica2, '' Caracteristica3, 
                '' ProductoHijo, '' CNUMEROSERIE, '' CESTADO
                from admProductos pr
                inner join admUnidadesMedidaPeso u on pr.CIDUNIDADBASE = u.CIDUNIDAD
                where pr.CTIPOPRODUCTO = 1 and pr.CSTATUSPRODUCTO <> {6}
                    and pr.CCODIGOPRODUCTO >= @codeIncial and pr.CCODIGOPRODUCTO <= @codeFinal 
				{7}
                group by pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CMETODOCOSTEO, pr.CIDUNIDADBASE,
                pr.CSTATUSPRODUCTO,pr.CCONTROLEXISTENCIA, u.CABREVIATURA
                union 
                select pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO,pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, u.CABREVIATURA,
                isnull((select
	                SUM(CASE WHEN cAfectaExistencia = 1 THEN mc.cUnidades ELSE 0 END ) - SUM(CASE WHEN cAfectaExistencia = 2 THEN  mc.cUnidades ELSE 0 END )
	                from admMovimientos m
	                inner join admMovimientosCapas mc on cp.CIDCAPA = mc.CIDCAPA
	                where mc.CIDMOVIMIENTO = m.CIDMOVIMIENTO and m.CIDPRODUCTO = pr.CIDPRODUCTO
	                AND m.CFECHA < @lFechaIni AND cAfectadoInventario <> 0),0) eInicial, 
                isnull((select
	                SUM(CASE WHEN cAfectaExistencia = 1 THEN mc.cUnidades ELSE 0 END )
	                from admMovimientos m
	                inner join admMovimientosCapas mc on cp.CIDCAPA = mc.CIDCAPA
	                where mc.CIDMOVIMIENTO = m.CIDMOVIMIENTO and m.CIDPRODUCTO = pr.CIDPRODUCTO
	                AND m.cFecha >= @lFechaIni AND m.cFecha <= @lFechaFIn AND cAfectadoInventario <> 0),0) cEntradas,
                isnull((select
	                SUM(CASE WHEN cAfectaExistencia = 2 THEN mc.cUnidades ELSE 0 END )
	                from admMovimientos m
	                inner join admMovimientosCapas mc on cp.CIDCAPA = mc.CIDCAPA
	                where mc.CIDMOVIMIENTO = m.CIDMOVIMIENTO and m.CIDPRODUCTO = pr.CIDPRODUCTO
	                AND m.cFecha >= @lFechaIni AND m.cFecha <= @lFechaFIn AND cAfectadoInventario <> 0),0) cSalidas,
                    '' cCostoInicial, '' cCostoEntradas, '' cCostoSalidas,
                pr.CCONTROLEXISTENCIA, 2 tipo, cp.CNUMEROLOTE, cp.CFECHACADUCIDAD, cp.CFECHACADUCIDAD, cp.CPEDIMENTO, cp.CFECHAPEDIMENTO,  
                cp.CNUMADUANA, cp.CADUANA, cp.CCLAVESAT, cp.CTIPOCAMBIO,
                '' Caracteristica1, '' Caracteristica2, '' Caracteristica3, '' ProductoHijo, '' CNUMEROSERIE, '' CESTADO
                from admCapasProducto cp
                inner join admProductos pr on cp.CIDPRODUCTO = pr.CIDPRODUCTO
                inner join admUnidadesMedidaPeso u on pr.CIDUNIDADBASE = u.CIDUNIDAD
                where pr.CTIPOPRODUCTO = 1  and pr.CCODIGOPRODUCTO >= @codeIncial and pr.CCODIGOPRODUCTO <= @codeFinal
				and pr.CSTATUSPRODUCTO <> {8}
				{9}
                group by pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, pr.CCONTROLEXISTENCIA,
                u.CABREVIATURA, cp.CIDCAPA, cp.CNUMEROLOTE, cp.CFECHACADUCIDAD, cp.CPEDIMENTO, cp.CADUANA, cp.CFECHAPEDIMENTO, cp.CNUMADUANA, 
                cp.CCLAVESAT, cp.CTIPOCAMBIO, cp.CFECHACADUCIDAD
                union
                select pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO,pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, u.CABREVIATURA,                 
                ISNULL((SELECT SUM(CASE WHEN m1.cAfectaExistencia = 1 THEN m1.cUnidades ELSE 0 END ) 
	                - SUM(CASE WHEN m1.cAfectaExistencia = 2 THEN  m1.cUnidades ELSE 0 END )
	                FROM admMovimientos AS m1 
	                LEFT JOIN admProductosDetalles p ON m.cIdProducto = p.cIdProducto
	                WHERE m1.cIdProducto = pd.cIdProducto AND m1.CFECHA < @lFechaIni AND m1.cAfectadoInventario <> 0), 0) AS eInicial,
                ISNULL((SELECT SUM(CASE WHEN m1.cAfectaExistencia = 1 THEN m1.cUnidades ELSE 0 END )
	                FROM admMovimientos AS m1 
	                LEFT JOIN admProductosDetalles p ON m.cIdProducto = p.cIdProducto
	                WHERE m1.cIdProducto = pd.cIdProducto AND m1.cFecha >= @lFechaIni AND m1.cFecha <= @lFechaFIn AND m1.cAfectadoInventario <> 0 ), 0) AS cEntradas,
                ISNULL((SELECT SUM(CASE WHEN m1.cAfectaExistencia = 2 THEN  m1.cUnidades ELSE 0 END )
	                FROM admMovimientos AS m1 
	                LEFT JOIN admProductosDetalles p ON m.cIdProducto = p.cIdProducto
	                WHERE m1.cIdProducto = pd.cIdProducto AND m1.cFecha >= @lFechaIni AND m1.cFecha <= @lFechaFIn AND m1.cAfectadoInventario <> 0), 0) AS cSalidas,
                    '' cCostoInicial, '' cCostoEntradas, '' cCostoSalidas,
                pr.CCONTROLEXISTENCIA, 3 tipo, ' ' CNUMEROLOTE, '' CFECHACADUCIDAD, '' CFECHACADUCIDAD,  '' CPEDIMENTO, '' CFECHAPEDIMENTO,  
                '' CNUMADUANA, '' CADUANA, '' CCLAVESAT, '' CTIPOCAMBIO,
                isnull(c1.CNEMOCARACTERISTICA,'') Caracteristica1,
                isnull(c2.CNEMOCARACTERISTICA,'') Caracteristica2,
                isnull(c3.CNEMOCARACTERISTICA,'') Caracteristica3,					
                pd.CIDPRODUCTO ProductoHijo, '' CNUMEROSERIE, '' CESTADO
                from admProductos pr 
                inner join admUnidadesMedidaPeso u on pr.CIDUNIDADBASE = u.CIDUNIDAD
                inner join admMovimientos m on pr.CIDPRODUCTO = m.CIDPRODUCTO
                left join admMovimientos mo on m.CIDMOVIMIENTO = mo.CIDMOVTOOWNER
                left join admProductosDetalles pd on mo.CIDPRODUCTO = pd.CIDPRODUCTO
                left join admCaracteristicasValores c1 on pd.CIDVALORCARACTERISTICA1 = c1.CIDVALORCARACTERISTICA
                left join admCaracteristicasValores c2 on pd.CIDVALORCARACTERISTICA2 = c2.CIDVALORCARACTERISTICA
                left join admCaracteristicasValores c3 on pd.CIDVALORCARACTERISTICA3 = c3.CIDVALORCARACTERISTICA
                where pr.CTIPOPRODUCTO = 1 and pr.CSTATUSPRODUCTO <> {10}
                and (pd.CIDVALORCARACTERISTICA1 > 0 or pd.CIDVALORCARACTERISTICA2 > 0 or pd.CIDVALORCARACTERISTICA3 > 0)
                    and pr.CCODIGOPRODUCTO >= @codeIncial and pr.CCODIGOPRODUCTO <= @codeFinal
				{11}
                group by pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, m.CIDPRODUCTO, pd.CIDPRODUCTO, 
                u.CABREVIATURA, pr.CCONTROLEXISTENCIA, pr.CIDPADRECARACTERISTICA1, pr.CIDPADRECARACTERISTICA2, 
                pr.CIDPADRECARACTERISTICA3, pd.CIDVALORCARACTERISTICA1, pd.CIDVALORCARACTERISTICA2, pd.CIDVALORCARACTERISTICA3, 
                c1.CNEMOCARACTERISTICA, c2.CNEMOCARACTERISTICA, c3.CNEMOCARACTERISTICA
                union
                select pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO,pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, u.CABREVIATURA,
                0 eInicial, 0 cEntradas, 0 cSalidas, '' cCostoInicial, '' cCostoEntradas, '' cCostoSalidas,
                pr.CCONTROLEXISTENCIA, 4 tipo, ns.CNUMEROLOTE, ns.CFECHACADUCIDAD, ns.CFECHACADUCIDAD, ns.CPEDIMENTO, ns.CFECHAPEDIMENTO, 
                ns.CNUMADUANA, ns.CADUANA, ns.CCLAVESAT, ns.CTIPOCAMBIO, '' Caracteristica1, '' Caracteristica2, 
                '' Caracteristica3, '' ProductoHijo, ns.CNUMEROSERIE, ns.CESTADO
                from admNumerosSerie ns
                inner join admProductos pr on ns.CIDPRODUCTO = pr.CIDPRODUCTO
                inner join admUnidadesMedidaPeso u on pr.CIDUNIDADBASE = u.CIDUNIDAD
                where pr.CTIPOPRODUCTO = 1  and pr.CCODIGOPRODUCTO >= @codeIncial and pr.CCODIGOPRODUCTO <= @codeFinal
				and pr.CSTATUSPRODUCTO <> {12}
				{13}
                group by pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, ns.CIDSERIE, ns.CNUMEROSERIE, 
                pr.CCONTROLEXISTENCIA, u.CABREVIATURA, ns.CNUMEROLOTE, ns.CFECHACADUCIDAD, ns.CPEDIMENTO, ns.CFECHAPEDIMENTO, ns.CNUMADUANA, 
                ns.CADUANA, ns.CCLAVESAT, ns.CTIPOCAMBIO, ns.CESTADO, ns.CFECHACADUCIDAD
                order by pr.CCODIGOPRODUCTO, tipo",
                            filter.InitialDate, filter.FinalDate, EscapeSql(filter.InitialCode), EscapeSql(filter.FinalCode), RuntimeEnvironment.UnitsDecimals, RuntimeEnvironment.CostDecimals,
                            (int) filter.ProductStatus, condition, (int) filter.ProductStatus, condition, (int) filter.ProductStatus, condition, (int) filter.ProductStatus, condition
                        );
        }

        public static string GenerateQueryProductInventoryByWharehouse(FilterReport filter)
        {
            // Built the same way as in the per-product method; the fragment fills {9}, {11}, {12}
            // and {14}, so all four branches get the same classification filter, and it stays
            // empty when nothing is selected.
            string condition = string.Empty;

            // Entry i maps to CIDVALORCLASIFICACION{i + 1}; a filter whose only non-empty entry is
            // entry 1, holding Id 4, yields " and pr.CIDVALORCLASIFICACION2 in (4)". The array
            // must be non-null, while its entries may be null.
            for (int i = 0; i < filter.ClassificationProduct.Length; i++)
            {
                // As in the per-product method, only entries with at least one item add a clause,
                // so no empty IN () list reaches the batch; the null check runs before Count is
                // read.
                if (filter.ClassificationProduct[i] != null && filter.ClassificationProduct[i].Count > 0)
                    condition += $" and pr.CIDVALORCLASIFICACION{i + 1} in ({string.Join(",", filter.ClassificationProduct[i].Select(x => x.Id).ToList())})";
            }

            // Tipo 1 pairs every product with every warehouse by CROSS JOIN, then the right join
            // to admMovimientos keeps only warehouses that appear on at least one movement of any
            // product; rows with no matching warehouse carry null product and warehouse columns
            // and fail the WHERE tests. GROUP BY collapses the repeated pairs to one row per
            // product and warehouse, so a product with no movements in such a warehouse still
            // appears, with zero sums from ISNULL. Tipo 3 reaches warehouses through the product's
            // own movements, and tipo 4 reaches them through ns.CIDALMACEN.
            return string.Format(@"
				Declare @lFechaIni as datetime;
                Declare @lFechaFin as datetime;
                Declare @codeIncial as varchar(30);
                Declare @codeFinal as varchar(30);
				Declare @AlmIncial as varchar(30);
                Declare @AlmFinal as varchar(30);
				declare @unidades as int;
				declare @costo as int;

				set @lFechaIni = CONVERT(datetime,'{0:dd/MM/yyyy}',103)
				set @lFechaFin = CONVERT(datetime,'{1:dd/MM/yyyy}',103)
				set @codeIncial = '{2}'
				set @codeFinal = '{3}'
				set @AlmIncial = '{4}'
				set @AlmFinal = '{5}'
				set @unidades = {6}
				set @costo = {7}


				select pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, u.CABREVIATURA,
				alm.CIDALMACEN, alm.CCODIGOALMACEN, alm.CNOMBREALMACEN,
				ROUND(ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 1 THEN cUnidades ELSE 0 END ) - SUM(CASE WHEN cAfectaExistencia = 2 THEN  cUnidades ELSE 0 END )
					FROM admMovimientos AS m 
					LEFT JOIN admProductos p ON m.cIdProducto = p.cIdProducto
					WHERE m.cIdAlmacen = alm.cIdAlmacen AND 
					m.cIdProducto = pr.cIdProducto AND m.CFECHA < @lFechaIni AND cAfectadoInventario <> 0), 0),@unidades) AS eInicial,
				ROUND(ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 1 THEN cUnidades ELSE 0 END ) 
					FROM admMovimientos AS m
					LEFT JOIN admProductos p ON m.cIdProducto = p.cIdProducto
					WHERE m.cIdAlmacen = alm.cIdAlmacen AND 
					m.cIdProducto = pr.cIdProducto AND m.cFecha >= @lFechaIni AND m.cFecha <= @lFechaFIn 
					AND cAfectadoInventario <> 0), 0.0),@unidades) AS cEntradas,
				ROUND(ISNULL((SELECT SUM(CASE WHEN cAfectaExistencia = 2 THEN cUnidades ELSE 0 END ) 
					FROM admMovimientos AS m
					LEFT JOIN admProductos p ON m.cIdProducto = p.cIdProducto
					WHERE m.cIdAlmacen = alm.cIdAlmacen AND 
					m.cIdProducto = pr.cIdProducto AND m.cFecha >= @lFechaIni AND m.cFecha <= @lFechaFIn 
					AND cAfectadoInventario <> 0), 0.0),@unidades) AS cSalidas,
				ROUND(ISNULL((SELECT SUM(CASE WHEN Movto.cAfectaExistencia = 1 THEN Movto.cCostoEspecifico ELSE 0 END ) 
						- SUM(CASE WHEN Movto.cAfectaExistencia = 2 THEN  Movto.cCostoEspecifico ELSE 0 END )
					FROM admMovimientos AS Movto LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto
					LEFT JOIN admMovimientos MP ON Movto.CIDMOVTOOWNER = MP.CIDMOVIMIENTO
					LEFT JOIN admDocumentos D ON D.CIDDOCUMENTO = (CASE Movto.CMOVTOOCULTO WHEN 0 THEN Movto.CIDDOCUMENTO 
						ELSE MP.CIDDOCUMENTO END)
					WHERE movto.cIdAlmacen= alm.cIdAlmacen AND movto.cIdProducto = pr.cIdProducto AND movto.cFecha < @lFechaIni 
						AND Movto.cAfectadoInventario <> 0 ), 0.0),@costo) AS cCostoInicial,
				ROUND(ISNULL((SELECT SUM(CASE WHEN Movto.cAfectaExistencia = 1 THEN Movto.cCostoEspecifico ELSE 0 END )
					FROM admMovimientos AS Movto LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto
					LEFT JOIN admMovimientos MP ON Movto.CIDMOVTOOWNER = MP.CIDMOVIMIENTO
					LEFT JOIN admDocumentos D ON D.CIDDOCUMENTO = (CASE Movto.CMOVTOOCULTO WHEN 0 THEN Movto.CIDDOCUMENTO 
						ELSE MP.CIDDOCUMENTO END)
					WHERE movto.cIdAlmacen= alm.cIdAlmacen AND movto.cIdProducto = pr.cIdProducto AND movto.cFecha >= @lFechaIni 
					AND movto.cFecha <= @lFechaFIn AND Movto.cAfectadoInventario <> 0 ), 0.00),@costo) AS cCostoEntradas,
				ROUND(ISNULL((SELECT SUM(CASE WHEN Movto.cAfectaExistencia = 2 THEN Movto.cCostoEspecifico ELSE 0 END )
					FROM admMovimientos AS Movto LEFT JOIN admProductos p ON Movto.cIdProducto = p.cIdProducto
					LEFT JOIN admMovimientos MP ON Movto.CIDMOVTOOWNER = MP.CIDMOVIMIENTO 
					LEFT JOIN admDocumentos D ON D.CIDDOCUMENTO = (CASE Movto.CMOVTOOCULTO WHEN 0 THEN Movto.CIDDOCUMENTO 
						ELSE MP.CIDDOCUMENTO END)
					WHERE movto.cIdAlmacen= alm.cIdAlmacen AND movto.cIdProducto = pr.cIdProducto AND movto.cFecha >= @lFechaIni 
					AND movto.cFecha <= @lFechaFIn AND Movto.cAfectadoInventario <> 0), 0.0),@costo) AS cCostoSalidas,
				pr.CCONTROLEXISTENCIA,
				1 tipo, ' ' CNUMEROLOTE, '' CFECHACADUCIDAD, '' CPEDIMENTO, '' CFECHAPEDIMENTO,  '' CNUMADUANA, '' CADUANA, '' CCLAVESAT, '' CTIPOCAMBIO,
				'' Caracteristica1, '' Caracteristica2, '' Caracteristica3, '' ProductoHijo, '' CNUMEROSERIE, '' CESTADO
				from admProductos pr 
				CROSS join admAlmacenes alm
				right join admMovimientos m on alm.CIDALMACEN = m.CIDALMACEN
				inner  join admUnidadesMedidaPeso u on pr.CIDUNIDADBASE = u.CIDUNIDAD

				where pr.CTIPOPRODUCTO = 1 and pr.CSTATUSPRODUCTO <> {8}
					and pr.CCODIGOPRODUCTO >= @codeIncial and pr.CCODIGOPRODUCTO <= @codeFinal
					and alm.CCODIGOALMACEN >= @AlmIncial and alm.CCODIGOALMACEN <= @AlmFinal
					{9}
				group by pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE,pr.CCONTROLEXISTENCIA,
				alm.CIDALMACEN, alm.CCODIGOALMACEN, alm.CNOMBREALMACEN, u.CABREVIATURA

				union 

				select pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO,pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, u.CABREVIATURA,
				alm.CIDALMACEN, alm.CCODIGOALMACEN, alm.CNOMBREALMACEN, 
				isnull((select
					SUM(CASE WHEN cAfectaExistencia = 1 THEN mc.cUnidades ELSE 0 END ) - SUM(CASE WHEN cAfectaExistencia = 2 THEN  mc.cUnidades ELSE 0 END )
					from admMovimientos m
					inner join admMovimientosCapas mc on cp.CIDCAPA = mc.CIDCAPA
					where mc.CIDMOVIMIENTO = m.CIDMOVIMIENTO and m.CIDPRODUCTO = pr.CIDPRODUCTO
					AND m.CFECHA < @lFechaIni AND cAfectadoInventario <> 0),0) eInicial, 
				isnull((select
					SUM(CASE WHEN cAfectaExistencia = 1 THEN mc.cUnidades ELSE 0 END )
					from admMovimientos m
					inner join admMovimientosCapas mc on cp.CIDCAPA = mc.CIDCAPA
					where mc.CIDMOVIMIENTO = m.CIDMOVIMIENTO and m.CIDPRODUCTO = pr.CIDPRODUCTO
					AND m.cFecha >= @lFechaIni AND m.cFecha <= @lFechaFIn AND cAfectadoInventario <> 0),0) cEntradas,
				isnull((select
					SUM(CASE WHEN cAfectaExistencia = 2 THEN mc.cUnidades ELSE 0 END )
					from admMovimientos m
					inner join admMovimientosCapas mc on cp.CIDCAPA = mc.CIDCAPA
					where mc.CIDMOVIMIENTO = m.CIDMOVIMIENTO and m.CIDPRODUCTO = pr.CIDPRODUCTO
					AND m.cFecha >= @lFechaIni AND m.cFecha <= @lFechaFIn AND cAfectadoInventario <> 0),0) cSalidas,
				'' cCostoInicial, '' cCostoEntradas, '' cCostoSalidas,
				pr.CCONTROLEXISTENCIA,
				2 tipo,
				cp.CNUMEROLOTE, cp.CFECHACADUCIDAD, cp.CPEDIMENTO, cp.CFECHAPEDIMENTO,  cp.CNUMADUANA, cp.CADUANA, cp.CCLAVESAT, cp.CTIPOCAMBIO,
				'' Caracteristica1, '' Caracteristica2, '' Caracteristica3, '' ProductoHijo, '' CNUMEROSERIE, '' CESTADO
				from admCapasProducto cp
				inner join admProductos pr on cp.CIDPRODUCTO = pr.CIDPRODUCTO
				inner join admAlmacenes alm on cp.CIDALMACEN = alm.CIDALMACEN
				inner join admUnidadesMedidaPeso u on pr.CIDUNIDADBASE = u.CIDUNIDAD
				where pr.CTIPOPRODUCTO = 1  and pr.CCODIGOPRODUCTO >= @codeIncial and pr.CCODIGOPRODUCTO <= @codeFinal 
				and alm.CCODIGOALMACEN >= @AlmIncial and alm.CCODIGOALMACEN <= @AlmFinal
				and pr.CSTATUSPRODUCTO <> {10}
				{11}
				group by pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, pr.CCONTROLEXISTENCIA
				,cp.CIDALMACEN, cp.CNUMEROLOTE, cp.CFECHACADUCIDAD, cp.CIDCAPA, cp.CPEDIMENTO, cp.CADUANA, cp.CFECHAPEDIMENTO, cp.CNUMADUANA, cp.CCLAVESAT, cp.CTIPOCAMBIO
				,alm.CIDALMACEN, alm.CCODIGOALMACEN, alm.CCODIGOALMACEN, alm.CNOMBREALMACEN, u.CABREVIATURA

				union 

				select pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO,pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, u.CABREVIATURA,
				alm.CIDALMACEN, alm.CCODIGOALMACEN, alm.CNOMBREALMACEN, 

				ISNULL((SELECT SUM(CASE WHEN m1.cAfectaExistencia = 1 THEN m1.cUnidades ELSE 0 END ) - SUM(CASE WHEN m1.cAfectaExistencia = 2 THEN  m1.cUnidades ELSE 0 END )
					FROM admMovimientos AS m1 
					LEFT JOIN admProductosDetalles p ON m.cIdProducto = p.cIdProducto
					WHERE m1.cIdAlmacen = alm.cIdAlmacen AND 
					m1.cIdProducto = pd.cIdProducto AND m1.CFECHA < @lFechaIni AND m1.cAfectadoInventario <> 0), 0) AS eInicial,
				ISNULL((SELECT SUM(CASE WHEN m1.cAfectaExistencia = 1 THEN m1.cUnidades ELSE 0 END )
					FROM admMovimientos AS m1 
					LEFT JOIN admProductosDetalles p ON m.cIdProducto = p.cIdProducto
					WHERE m1.cIdAlmacen = alm.cIdAlmacen AND 
					m1.cIdProducto = pd.cIdProducto AND m1.cFecha >= @lFechaIni AND m1.cFecha <= @lFechaFIn AND m1.cAfectadoInventario <> 0 ), 0) AS cEntradas,
				ISNULL((SELECT SUM(CASE WHEN m1.cAfectaExistencia = 2 THEN  m1.cUnidades ELSE 0 END )
					FROM admMovimientos AS m1 
					LEFT JOIN admProductosDetalles p ON m.cIdProducto = p.cIdProducto
					WHERE m1.cIdAlmacen = alm.cIdAlmacen AND 
					m1.cIdProducto = pd.cIdProducto AND m1.cFecha >= @lFechaIni AND m1.cFecha <= @lFechaFIn AND m1.cAfectadoInventario <> 0), 0) AS cSalidas,
				'' cCostoInicial, '' cCostoEntradas, '' cCostoSalidas,
				pr.CCONTROLEXISTENCIA,
				3 tipo, ' ' CNUMEROLOTE, '' CFECHACADUCIDAD, '' CPEDIMENTO, '' CFECHAPEDIMENTO,  '' CNUMADUANA, '' CADUANA, '' CCLAVESAT, '' CTIPOCAMBIO,
				isnull(c1.CNEMOCARACTERISTICA,'') Caracteristica1,
				isnull(c2.CNEMOCARACTERISTICA,'') Caracteristica2,
				isnull(c3.CNEMOCARACTERISTICA,'') Caracteristica3,
				pd.CIDPRODUCTO ProductoHijo, '' CNUMEROSERIE, '' CESTADO
				from admProductos pr 
				inner join admMovimientos m on pr.CIDPRODUCTO = m.CIDPRODUCTO
				inner join admAlmacenes alm on m.CIDALMACEN = alm.CIDALMACEN
				inner join admUnidadesMedidaPeso u on pr.CIDUNIDADBASE = u.CIDUNIDAD
				left join admMovimientos mo on m.CIDMOVIMIENTO = mo.CIDMOVTOOWNER
				left join admProductosDetalles pd on mo.CIDPRODUCTO = pd.CIDPRODUCTO
				left join admCaracteristicasValores c1 on pd.CIDVALORCARACTERISTICA1 = c1.CIDVALORCARACTERISTICA
				left join admCaracteristicasValores c2 on pd.CIDVALORCARACTERISTICA2 = c2.CIDVALORCARACTERISTICA
				left join admCaracteristicasValores c3 on pd.CIDVALORCARACTERISTICA3 = c3.CIDVALORCARACTERISTICA

				where 
				pr.CTIPOPRODUCTO = 1 and pr.CSTATUSPRODUCTO <> {8} and
				(pd.CIDVALORCARACTERISTICA1 > 0 or pd.CIDVALORCARACTERISTICA2 > 0 or pd.CIDVALORCARACTERISTICA3 > 0)
					and pr.CCODIGOPRODUCTO >= @codeIncial and pr.CCODIGOPRODUCTO <= @codeFinal and alm.CCODIGOALMACEN >= @AlmIncial 
					and alm.CCODIGOALMACEN <= @AlmFinal
				{12}
				group by pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, m.CIDPRODUCTO, pd.CIDPRODUCTO,
				pr.CCONTROLEXISTENCIA, pr.CIDPADRECARACTERISTICA1, pr.CIDPADRECARACTERISTICA2, pr.CIDPADRECARACTERISTICA3,
				pd.CIDVALORCARACTERISTICA1, pd.CIDVALORCARACTERISTICA2, pd.CIDVALORCARACTERISTICA3
				, alm.CIDALMACEN, alm.CCODIGOALMACEN, alm.CNOMBREALMACEN, u.CABREVIATURA, c1.CNEMOCARACTERISTICA, c2.CNEMOCARACTERISTICA, c3.CNEMOCARACTERISTICA

				union

				select pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO,pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE, u.CABREVIATURA,
				alm.CIDALMACEN, alm.CCODIGOALMACEN, alm.CNOMBREALMACEN,
				0 eInicial, 0 cEntradas, 0 cSalidas,
				'' cCostoInicial, '' cCostoEntradas, '' cCostoSalidas,
				pr.CCONTROLEXISTENCIA,
				4 tipo, 
				ns.CNUMEROLOTE, ns.CFECHACADUCIDAD, ns.CPEDIMENTO, ns.CFECHAPEDIMENTO, ns.CNUMADUANA, ns.CADUANA, ns.CCLAVESAT, ns.CTIPOCAMBIO,
				'' Caracteristica1, '' Caracteristica2, '' Caracteristica3, '' ProductoHijo,
				ns.CNUMEROSERIE, ns.CESTADO
				from admNumerosSerie ns
				inner join admProductos pr on ns.CIDPRODUCTO = pr.CIDPRODUCTO
				inner join admAlmacenes alm on ns.CIDALMACEN = alm.CIDALMACEN
				inner join admUnidadesMedidaPeso u on pr.CIDUNIDADBASE = u.CIDUNIDAD
				where pr.CTIPOPRODUCTO = 1  and pr.CCODIGOPRODUCTO >= @codeIncial and pr.CCODIGOPRODUCTO <= @codeFinal 
				and alm.CCODIGOALMACEN >= @AlmIncial and alm.CCODIGOALMACEN <= @AlmFinal
				and pr.CSTATUSPRODUCTO <> {13}
				{14}
				group by pr.CIDPRODUCTO, pr.CCODIGOPRODUCTO, pr.CNOMBREPRODUCTO, pr.CIDUNIDADBASE
				, ns.CIDSERIE, ns.CNUMEROSERIE, pr.CCONTROLEXISTENCIA, 
				ns.CNUMEROLOTE, ns.CFECHACADUCIDAD, ns.CPEDIMENTO, ns.CFECHAPEDIMENTO, ns.CNUMADUANA, ns.CADUANA, ns.CCLAVESAT, ns.CTIPOCAMBIO, ns.CESTADO
				, alm.CIDALMACEN, alm.CCODIGOALMACEN, alm.CNOMBREALMACEN, u.CABREVIATURA

				order by pr.CCODIGOPRODUCTO, alm.CCODIGOALMACEN, tipo",
			filter.InitialDate, filter.FinalDate, EscapeSql(filter.InitialCode), EscapeSql(filter.FinalCode), EscapeSql(filter.InitialWareHouse), EscapeSql(filter.FinalWareHouse), RuntimeEnvironment.UnitsDecimals, 
			RuntimeEnvironment.CostDecimals, (int)filter.ProductStatus, condition
				, (int)filter.ProductStatus, condition, condition, (int)filter.ProductStatus, condition
			);
        }
    }
}
