/*
 * Builds the text of a T-SQL batch for a stock-movement report. For each product in a code range
 * it returns one opening-balance row, then every movement between two dates, with lot, serial and
 * characteristic details. Both public builders first call GenerateFilter, which picks the month
 * columns the opening balance is read from and the first day of the start month. They then add
 * classification filters and an ORDER BY chosen from filter.Kardex. GenerateQueryKardexGlobal
 * totals across warehouses, while GenerateQueryKardex splits balances and movements by a warehouse
 * code range; filter values are written straight into the text, with codes passed through
 * EscapeSql first.
 */
using System;
using System.Linq;

using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Querys
{

    /// <summary>
    /// Holds no state; every call reads the filter and returns a new SQL string, so the builders
    /// can be called in any order and any number of times.
    /// </summary>
    internal static class ReportKardex
    {

        /// <summary>
        /// Fills three out-values from the start date. sumaMes and CostoMes become SUM expressions
        /// over admExistenciaCosto columns that give the stored unit and cost balance the opening
        /// row starts from. InitialMoth becomes the first day of the start month, from which the
        /// SQL adds the movements made before the start date. filter is only read here.
        /// </summary>
        private static void GenerateFilter(ref FilterReport filter,ref string sumaMes,ref string CostoMes, ref string InitialMoth)
        {

            // January has no earlier period in the year, since month minus one would give period
            // 0, so the balance comes from the initial entry and exit columns instead of a period
            // column.
            if ((filter.InitialDate.Month) == 1)
            {

                sumaMes = "sum(cEntradasIniciales - cSalidasIniciales)";
                CostoMes = " sum(cCostoInicialEntradas - cCostoInicialSalidas) ";

            }
            else
            {

                // For a start date in April, MesPasado becomes 3, and the expressions read
                // cEntradasPeriodo3 - cSalidasPeriodo3 and cCostoEntradasPeriodo3 -
                // cCostoSalidasPeriodo3. Both format slots get the same number, so entries and
                // exits always come from one period.
                int MesPasado = filter.InitialDate.Month;
                MesPasado--;
                sumaMes = String.Format("sum(cEntradasPeriodo{0} - cSalidasPeriodo{1}) ", MesPasado, MesPasado);
                CostoMes = String.Format("sum(cCostoEntradasPeriodo{0} - cCostoSalidasPeriodo{1})", MesPasado, MesPasado);

            }

            // Day 1 of the start month in dd/MM/yyyy, which matches style 103 in the SQL convert
            // calls; a start date of 15 April gives 01/04 followed by the same year.
            InitialMoth = new DateTime(filter.InitialDate.Year, filter.InitialDate.Month, 1).ToString("dd/MM/yyyy");

        }

        /// <summary>
        /// Doubles every single quote so the value stays inside the '...' literal it is placed in,
        /// e.g. AB'C becomes AB''C. The ?. operator returns null for a null code instead of
        /// throwing, and interpolation writes null as nothing, leaving the empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Global
        /// </summary>
        public static string GenerateQueryKardexGlobal(FilterReport filter)
        {
            // Start empty because ref arguments must be assigned before the call; ordenar is not
            // passed and gets its value in every switch branch instead.
            string sumaMes = "";
            string CostoMes = "";
            string ordenar;
            string inicioMes = "";
            // Must run before the SQL text is built, since its three outputs are spliced into the
            // opening-balance subqueries.
            GenerateFilter(ref filter, ref sumaMes, ref CostoMes, ref inicioMes);

            string whereClasificationProduct = string.Empty;
            // Position i of ClassificationProduct filters column CIDVALORCLASIFICACION{i+1}, and
            // null or empty lists add nothing. With ids 5 and 7 at position 0, the fragment is "
            // and p.CIDVALORCLASIFICACION1 in (5,7)". The same fragment is appended to both halves
            // of the UNION, so the opening rows and the movements cover the same products.
            for (int i = 0; i < filter.ClassificationProduct.Length; i++)
                if (filter.ClassificationProduct[i] != null && filter.ClassificationProduct[i].Count > 0)
                    whereClasificationProduct += $" and p.CIDVALORCLASIFICACION{i + 1} in ({string.Join(",", filter.ClassificationProduct[i].Select(x => x.Id).ToList())})";

            // The ORDER BY applies to the whole UNION ALL result and groups rows by product code.
            // The opening row has Tipo 0, movement id 0 and the start date as cFecha, while
            // movements get Tipo 1 to 14 from the CASE on CIDDOCUMENTODE. So in the orders that
            // use Tipo, the opening row sorts ahead of movements dated on the start date. Any
            // value not listed falls back to the same columns as DateModelCaptureOrder.
            switch (filter.Kardex)
            {

                case KardexOrder.DateModelCaptureOrder:
                    ordenar = " p.CCODIGOPRODUCTO, CFECHA, Tipo,  CIDMOVIMIENTO ";
                    break;
                case KardexOrder.DateCaptureOrder:
                    ordenar = " p.CCODIGOPRODUCTO, CFECHA, CIDMOVIMIENTO ";
                    break;
                case KardexOrder.CaptureOrder:
                    // Ignores date and Tipo, so rows within a product follow CIDMOVIMIENTO alone,
                    // and the opening row's place depends only on its id of 0.
                    ordenar = " p.CCODIGOPRODUCTO, CIDMOVIMIENTO ";
                    break;
                default:
                    ordenar = " p.CCODIGOPRODUCTO, CFECHA, Tipo,  CIDMOVIMIENTO ";
                    break;
            }
        
            // The batch parses both dates with style 103 and takes the exercise id whose
            // CEJERCICIO equals the start year. The first SELECT gives one row per product with
            // blank warehouse fields. Its units are the stored balance (cTipoExistencia = 1) plus
            // movements from the month start up to, but not including, the start date, adding when
            // cAfectaExistencia is 1 and subtracting when 2, rounded to UnitsDecimals; cost works
            // the same way with CostDecimals. The second SELECT lists uncancelled movements in the
            // inclusive range, skipping cAfectaExistencia 3. UNION ALL needs both column lists to
            // keep the same length and order.
            return $@"DECLARE @lFechaIni   AS DATETIME; 
                    DECLARE @lFechaFin   AS DATETIME; 
                    declare @idEjercicio as int;

                    DECLARE @linicioMes AS DATETIME; 
                    DECLARE @ProductoIncial AS VARCHAR(30); 
                    DECLARE @ProductoFinal AS VARCHAR(30); 
                    declare @unidades as int;
				    declare @costo as int;

                    SET @lFechaIni   = convert(datetime,'{filter.InitialDate:dd/MM/yyyy}',103)
                    SET @lFechaFin   = convert(datetime,'{filter.FinalDate:dd/MM/yyyy}',103)
                    set @idEjercicio = (select CIDEJERCICIO from admEjercicios where CEJERCICIO = '{filter.InitialDate.Year}')

                    SET @linicioMes = convert(datetime,'{inicioMes}',103)
                    SET @ProductoIncial = '{EscapeSql(filter.InitialCode)}'
                    SET @ProductoFinal = '{EscapeSql(filter.FinalCode)}'
                    set @unidades = {RuntimeEnvironment.UnitsDecimals};
				    set @costo = {RuntimeEnvironment.CostDecimals};

                    SELECT 0  Tipo, 0 CIDDOCUMENTODE,
                    0 cIdAlmacen , '' cCodigoAlmacen , '' cNombreAlmacen,
                    p.cIdProducto, p.cCodigoProducto, p.cNombreProducto,
                    p.cMetodoCosteo, u.CABREVIATURA unidadM, p.CIDUNIDADBASE,
                    0  cIdMovimiento, 0 cIdDocumento,
                     ROUND(ISNULL((select 
				    {sumaMes} --Varia según el mes
				    from admExistenciaCosto
                    where admExistenciaCosto.cIdProducto = p.cIdProducto and admExistenciaCosto.cIdEjercicio = @idEjercicio 
                        and admExistenciaCosto.cTipoExistencia = 1),0.0)
                    + ISNULL((select sum(case when cAfectaExistencia = 1 then cUnidades else - cUnidades end) 
                        from admMovimientos where cIdProducto = p.cIdProducto 
                        and cFecha >=  convert(datetime,@linicioMes,103) and cFecha < @lFechaIni and cAfectadoInventario = 1 
                        and (cAfectaExistencia = 1 or cAfectaExistencia = 2) 
	                    ),0.0),@unidades) as cUnidades, 0 CUNIDADESOCULTAS, 0 UnidadesCapa,
                     ROUND(ISNULL((select 
				    {CostoMes} --Varia según el mes
				    from admExistenciaCosto
	                    where admExistenciaCosto.cIdProducto = p.cIdProducto and admExistenciaCosto.cIdEjercicio = @idEjercicio 
                        and admExistenciaCosto.cTipoExistencia = 1),0.0)
	                + ISNULL((select sum(case when cAfectaExistencia = 1 then cCostoEspecifico else -cCostoEspecifico end) 
                        from admMovimientos 
	                    where cIdProducto = p.cIdProducto and cFecha >= convert(datetime,@linicioMes,103) and cFecha < @lFechaIni and cAfectadoInventario = 1 and (cAfectaExistencia = 1 or cAfectaExistencia = 2)
	                    ),0.0),@costo) cCostoEspecifico,
                    @lFechaIni AS cFecha, 0 AS cAfectaExistencia, 0 AS cIdMovtoOwner, 0 AS cMovtoOculto,
                    0 AS cTipoProducto, '' cSerieDocumento, '' cFolio, '' cNombreConcepto, p.CCONTROLEXISTENCIA,
				    '' CNUMEROLOTE, '' CFECHACADUCIDAD, '' CPEDIMENTO, 0 CNUMADUANA, '' CADUANA, '' CFECHAPEDIMENTO,
				     '' CCLAVESAT, 0 CTIPOCAMBIO, '' CNUMEROSERIE, 0 CESTADO
				     , 0 CIDVALORCARACTERISTICA1, 0 CIDVALORCARACTERISTICA2,
				     0 CIDVALORCARACTERISTICA3, '' Caracteristica1, '' Caracteristica2, '' Caracteristica3, 0 CTIPOTRASPASO
                    FROM admProductos p
				    left join admUnidadesMedidaPeso u on p.CIDUNIDADBASE = u.CIDUNIDAD
                    where p.cTipoProducto = 1  and p.CCODIGOPRODUCTO >= @ProductoIncial and p.CCODIGOPRODUCTO <= @ProductoFinal
                        {whereClasificationProduct}
                    group by p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CMETODOCOSTEO, p.CCONTROLEXISTENCIA, p.CIDUNIDADBASE, u.CABREVIATURA
                    union all
                    select
                    case 
                    when m.CIDDOCUMENTODE = 19 then 1
                    when m.CIDDOCUMENTODE = 18 then 2
                    when m.cIdDocumentoDe = 32 then 3
                    when m.CIDDOCUMENTODE =  5 and m.CIDMOVTOORIGEN > 0 and m.cFecha = 
                    (select cFecha from admMovimientos admDestino where admDestino.CIDMOVIMIENTO = m.CIDMOVTOORIGEN) then 9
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

                    m.CIDDOCUMENTODE,
                    a.CIDALMACEN, a.CCODIGOALMACEN, a.CNOMBREALMACEN,
                    p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, 
                    p.CMETODOCOSTEO, '' unidadM, p.CIDUNIDADBASE,
                    m.CIDMOVIMIENTO, m.CIDDOCUMENTO,
                    m.cUnidades, ISNULL(mo.CUNIDADES,0) CUNIDADESOCULTAS, ISNULL(mc.CUNIDADES,0) UnidadesCapa,
                    m.CCOSTOESPECIFICO, m.CFECHA, m.CAFECTAEXISTENCIA,  m.CIDMOVTOOWNER, m.CMOVTOOCULTO,
                    p.CTIPOPRODUCTO, d.CSERIEDOCUMENTO, d.CFOLIO, c.CNOMBRECONCEPTO, p.CCONTROLEXISTENCIA,
				    COALESCE(cp.CNUMEROLOTE,COALESCE(ns.CNUMEROLOTE,'')) CNUMEROLOTE, 
				     ISNULL(cp.CFECHACADUCIDAD,ISNULL(ns.CFECHACADUCIDAD,'')) CFECHACADUCIDAD, 
				     COALESCE(cp.CPEDIMENTO,COALESCE(ns.CPEDIMENTO,'')) CPEDIMENTO, 
				     ISNULL(cp.CNUMADUANA,ISNULL(ns.CNUMADUANA,0)) CNUMADUANA, 
				     COALESCE(cp.CADUANA,ISNULL(ns.CADUANA,'')) CADUANA, 
				     ISNULL(cp.CFECHAPEDIMENTO,ISNULL(ns.CFECHAPEDIMENTO,'')) CFECHAPEDIMENTO,
				     ISNULL(cp.CCLAVESAT, ISNULL(ns.CCLAVESAT,'')) CCLAVESAT, 
				     ISNULL(cp.CTIPOCAMBIO, ISNULL(ns.CTIPOCAMBIO,0)) CTIPOCAMBIO,
				     ISNULL(ns.CNUMEROSERIE,'') CNUMEROSERIE, ISNULL(ns.CESTADO,0) CESTADO
				     ,ISNULL(pd.CIDVALORCARACTERISTICA1,0) CIDVALORCARACTERISTICA1, 
				     ISNULL(pd.CIDVALORCARACTERISTICA2,0) CIDVALORCARACTERISTICA2, 
				     ISNULL(pd.CIDVALORCARACTERISTICA3,0) CIDVALORCARACTERISTICA3,
				     ISNULL(c1.CNEMOCARACTERISTICA,'') Caracteristica1,
				     ISNULL(c2.CNEMOCARACTERISTICA,'') Caracteristica2,
				     ISNULL(c3.CNEMOCARACTERISTICA,'') Caracteristica3, ISNULL(mo.CTIPOTRASPASO, 0) CTIPOTRASPASO
                    from admMovimientos m
                    JOIN admAlmacenes a ON a.cIdAlmacen = m.cIdAlmacen
                    join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO

				    left join admMovimientos mo on (case m.CMOVTOOCULTO when 0 then m.cidmovimiento else 
                        iif(p.CCONTROLEXISTENCIA = 2 or p.CCONTROLEXISTENCIA = 3, m.CIDMOVTOOWNER,m.cidmovimiento) end)  
                        = mo.CIDMOVTOOWNER and mo.cidalmacen = a.cidalmacen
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


                    where p.CTIPOPRODUCTO = 1 and d.CCANCELADO = 0
                    and m.CAFECTAEXISTENCIA <> 3
                    and m.CFECHA >= @lFechaIni and m.CFECHA <= @lFechaFin
                     and p.CCODIGOPRODUCTO >= @ProductoIncial and p.CCODIGOPRODUCTO <= @ProductoFinal  
                    {whereClasificationProduct}
                    order by {ordenar}";

        }

        /// <summary>
        /// Same shape as the global query, but the opening rows come from a CROSS JOIN of products
        /// and warehouses. Each product therefore gets one opening row per warehouse whose code
        /// lies in InitialWareHouse..FinalWareHouse, even with no stock: 3 products and 2
        /// warehouses give 6 rows. Balances and earlier movements are limited to that warehouse.
        /// The column list differs from the global one, since CCONTROLEXISTENCIA appears twice and
        /// cTipoProducto is absent.
        /// </summary>
        public static string GenerateQueryKardex(FilterReport filter)
        {

            // Initialised for the ref call to GenerateFilter, as in the global builder.
            string sumaMes = "";
            string CostoMes = "";
            string ordenar;
            string inicioMes="";

            GenerateFilter(ref filter, ref sumaMes, ref CostoMes, ref inicioMes);



            // Builds the same classification fragment as the global builder, applied to both the
            // opening rows and the movements.
            string whereClasificationProduct = string.Empty;
            for (int i = 0; i < filter.ClassificationProduct.Length; i++)
                if (filter.ClassificationProduct[i] != null && filter.ClassificationProduct[i].Count > 0)
                    whereClasificationProduct += $" and p.CIDVALORCLASIFICACION{i + 1} in ({string.Join(",", filter.ClassificationProduct[i].Select(x => x.Id).ToList())})";

            // Each order puts CCODIGOALMACEN right after the product code, so a product's rows are
            // grouped per warehouse and each group has its own opening row. The default matches
            // DateModelCaptureOrder.
            switch (filter.Kardex)
            {

                case KardexOrder.DateModelCaptureOrder:
                    ordenar = " p.CCODIGOPRODUCTO, CCODIGOALMACEN, CFECHA, Tipo,  CIDMOVIMIENTO ";
                    break;
                case KardexOrder.DateCaptureOrder:
                    ordenar = " p.CCODIGOPRODUCTO, CCODIGOALMACEN, CFECHA, CIDMOVIMIENTO ";
                    break;
                case KardexOrder.CaptureOrder:
                    ordenar = " p.CCODIGOPRODUCTO, CCODIGOALMACEN, CIDMOVIMIENTO ";
                    break;
                default:
                    ordenar = " p.CCODIGOPRODUCTO, CCODIGOALMACEN, CFECHA, Tipo,  CIDMOVIMIENTO ";
                    break;
            }


            // Warehouse codes, like product codes, are compared as text with >= and <=, so both
            // ranges follow string order. Warehouse id 0 is excluded only from the opening rows;
            // movements are limited by the code range alone. A pair with no stored balance and no
            // earlier movements gets 0 through ISNULL. In the movement half, mo joins
            // sub-movements in the same warehouse owned by the row's movement, or by its owner
            // when the row is hidden and CCONTROLEXISTENCIA is 2 or 3. A movement with several
            // matching sub-movements, layers or serials appears once per match.
            return $@"DECLARE @lFechaIni   AS DATETIME; 
                    DECLARE @lFechaFin   AS DATETIME; 
                    declare @idEjercicio as int;
                    declare @unidades as int;
				    declare @costo as int;

                    DECLARE @linicioMes   AS DATETIME; 
                    DECLARE @ProductoIncial   AS VARCHAR(30); 
                    DECLARE @ProductoFinal   AS VARCHAR(30); 
                    DECLARE @AlmacenInicial   AS VARCHAR(30); 
                    DECLARE @AlmacenFinal   AS VARCHAR(30); 
                    set @unidades = {RuntimeEnvironment.UnitsDecimals};
				    set @costo = {RuntimeEnvironment.CostDecimals};

                    SET @lFechaIni   = convert(datetime,'{filter.InitialDate:dd/MM/yyyy}',103)
                    SET @lFechaFin   = convert(datetime,'{filter.FinalDate:dd/MM/yyyy}',103)
                    set @idEjercicio = (select CIDEJERCICIO from admEjercicios where CEJERCICIO = '{filter.InitialDate.Year}')

                    SET @linicioMes = convert(datetime,'{inicioMes}',103)
                    SET @ProductoIncial = '{EscapeSql(filter.InitialCode)}'
                    SET @ProductoFinal = '{EscapeSql(filter.FinalCode)}'
                    SET @AlmacenInicial = '{EscapeSql(filter.InitialWareHouse)}'
                    SET @AlmacenFinal = '{EscapeSql(filter.FinalWareHouse)}'

                    SELECT 0  Tipo, 0 CIDDOCUMENTODE,
                    a.cIdAlmacen, a.cCodigoAlmacen, a.cNombreAlmacen,
                    p.cIdProducto, p.cCodigoProducto, p.cNombreProducto,
                    p.cMetodoCosteo, u.CABREVIATURA unidadM, p.CIDUNIDADBASE, p.CCONTROLEXISTENCIA,
                    0  cIdMovimiento, 0 cIdDocumento,
                   ROUND(ISNULL((select 
				    {sumaMes}
				    from admExistenciaCosto ec
                    where ec.cIdProducto = p.cIdProducto and ec.cIdEjercicio = @idEjercicio 
                        and ec.cTipoExistencia = 1 and ec.cIdAlmacen = a.cIdAlmacen),0.0)
                    + ISNULL((select sum(case when cAfectaExistencia = 1 then cUnidades else - cUnidades end) 
                        from admMovimientos where cIdProducto = p.cIdProducto 
                        and cFecha >=  convert(datetime,@linicioMes,103) and cFecha < @lFechaIni and cAfectadoInventario = 1 
                        and (cAfectaExistencia = 1 or cAfectaExistencia = 2) and cIdAlmacen = a.CIDALMACEN
	                    ),0.0),@unidades) as cUnidades,
					    0 CUNIDADESOCULTAS, 0 UnidadesCapa,
                    ROUND(ISNULL((select 
				    {CostoMes}
				    from admExistenciaCosto ec
	                    where ec.cIdProducto = p.cIdProducto and ec.cIdEjercicio = @idEjercicio 
                        and ec.cTipoExistencia = 1 and ec.cIdAlmacen = a.cIdAlmacen),0.0)
	                + ISNULL((select sum(case when cAfectaExistencia = 1 then cCostoEspecifico else -cCostoEspecifico end) 
                        from admMovimientos 
	                    where cIdProducto = p.cIdProducto and cFecha >= convert(datetime,@linicioMes,103) and cFecha < @lFechaIni 
                        and cAfectadoInventario = 1 and (cAfectaExistencia = 1 or cAfectaExistencia = 2)
                        and cIdAlmacen = a.cIdAlmacen
	                    ),0.0),@costo) cCostoEspecifico,
                    @lFechaIni AS cFecha, 0 AS cAfectaExistencia, 0 AS cIdMovtoOwner, 0 AS cMovtoOculto,
                     '' cSerieDocumento, '' cFolio, '' cNombreConcepto, p.CCONTROLEXISTENCIA, 
				     '' CNUMEROLOTE, '' CFECHACADUCIDAD, '' CPEDIMENTO, 0 CNUMADUANA, '' CADUANA, '' CFECHAPEDIMENTO,
				     '' CCLAVESAT, 0 CTIPOCAMBIO, '' CNUMEROSERIE, 0 CESTADO
				     , 0 CIDVALORCARACTERISTICA1, 0 CIDVALORCARACTERISTICA2,
				     0 CIDVALORCARACTERISTICA3, '' Caracteristica1, '' Caracteristica2, '' Caracteristica3, 0 CTIPOTRASPASO
                    FROM admProductos p
                    CROSS JOIN admAlmacenes a
				    left join admUnidadesMedidaPeso u on p.CIDUNIDADBASE = u.CIDUNIDAD
                    where p.cTipoProducto = 1  and p.CCODIGOPRODUCTO >= @ProductoIncial and p.CCODIGOPRODUCTO <= @ProductoFinal 
				    AND a.cIdAlmacen <> 0  and a.CCODIGOALMACEN >= @AlmacenInicial and a.CCODIGOALMACEN <= @AlmacenFinal
                    {whereClasificationProduct}
                    group by p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CMETODOCOSTEO, a.cIdAlmacen, 
                    a.CCODIGOALMACEN, a.CNOMBREALMACEN, p.CCONTROLEXISTENCIA, p.CIDUNIDADBASE, u.CABREVIATURA
                    union all
                    select
                    case 
                    when m.CIDDOCUMENTODE = 19 then 1
                    when m.CIDDOCUMENTODE = 18 then 2
                    when m.cIdDocumentoDe = 32 then 3
                    when m.CIDDOCUMENTODE =  5 and m.CIDMOVTOORIGEN > 0 and m.cFecha = 
                    (select cFecha from admMovimientos admDestino where admDestino.CIDMOVIMIENTO = m.CIDMOVTOORIGEN) then 9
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

                    m.CIDDOCUMENTODE,
                    a.CIDALMACEN, a.CCODIGOALMACEN, a.CNOMBREALMACEN,
                    p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO,
                    p.CMETODOCOSTEO, '' unidadM, p.CIDUNIDADBASE, p.CCONTROLEXISTENCIA,
                    m.CIDMOVIMIENTO, m.CIDDOCUMENTO,
                    m.cUnidades, ISNULL(mo.CUNIDADES,0) CUNIDADESOCULTAS, ISNULL(mc.CUNIDADES,0) UnidadesCapa,
                    m.CCOSTOESPECIFICO, m.CFECHA, m.CAFECTAEXISTENCIA, m.CIDMOVTOOWNER, m.CMOVTOOCULTO, 
                     d.CSERIEDOCUMENTO, d.CFOLIO, c.CNOMBRECONCEPTO, p.CCONTROLEXISTENCIA,
				     COALESCE(cp.CNUMEROLOTE,COALESCE(ns.CNUMEROLOTE,'')) CNUMEROLOTE, 
				     ISNULL(cp.CFECHACADUCIDAD,ISNULL(ns.CFECHACADUCIDAD,'')) CFECHACADUCIDAD, 
				     COALESCE(cp.CPEDIMENTO,COALESCE(ns.CPEDIMENTO,'')) CPEDIMENTO, 
				     ISNULL(cp.CNUMADUANA,ISNULL(ns.CNUMADUANA,0)) CNUMADUANA, 
				     COALESCE(cp.CADUANA,ISNULL(ns.CADUANA,'')) CADUANA, 
				     ISNULL(cp.CFECHAPEDIMENTO,ISNULL(ns.CFECHAPEDIMENTO,'')) CFECHAPEDIMENTO,
				     ISNULL(cp.CCLAVESAT, ISNULL(ns.CCLAVESAT,'')) CCLAVESAT, 
				     ISNULL(cp.CTIPOCAMBIO, ISNULL(ns.CTIPOCAMBIO,0)) CTIPOCAMBIO,
				     ISNULL(ns.CNUMEROSERIE,'') CNUMEROSERIE, ISNULL(ns.CESTADO,0) CESTADO
				     ,ISNULL(pd.CIDVALORCARACTERISTICA1,0) CIDVALORCARACTERISTICA1, 
				     ISNULL(pd.CIDVALORCARACTERISTICA2,0) CIDVALORCARACTERISTICA2, 
				     ISNULL(pd.CIDVALORCARACTERISTICA3,0) CIDVALORCARACTERISTICA3,
				     ISNULL(c1.CNEMOCARACTERISTICA,'') Caracteristica1,
				     ISNULL(c2.CNEMOCARACTERISTICA,'') Caracteristica2,
				     ISNULL(c3.CNEMOCARACTERISTICA,'') Caracteristica3, ISNULL(mo.CTIPOTRASPASO, 0) CTIPOTRASPASO

                    from admMovimientos m
                    JOIN admAlmacenes a ON a.cIdAlmacen = m.cIdAlmacen
                    join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
				    left join admMovimientos mo on (case m.CMOVTOOCULTO when 0 then m.cidmovimiento else 
                        iif(p.CCONTROLEXISTENCIA = 2 or p.CCONTROLEXISTENCIA = 3, m.CIDMOVTOOWNER,m.cidmovimiento) end)  
                        = mo.CIDMOVTOOWNER and mo.cidalmacen = a.cidalmacen
				    left join admMovimientos m1 on m.CIDMOVTOOWNER = m1.CIDMOVIMIENTO 
                    left join admProductosDetalles pd on mo.CIDPRODUCTO = pd.CIDPRODUCTO and pd.CIDPRODUCTOPADRE = m.CIDPRODUCTO
                    left join admDocumentos d on d.CIDDOCUMENTO = (case m.CMOVTOOCULTO when 0 then m.CIDDOCUMENTO else m1.CIDDOCUMENTO end)
                    left join admConceptos c on d.CIDCONCEPTODOCUMENTO = c.CIDCONCEPTODOCUMENTO
				    left join admMovimientosCapas mc on m.CIDMOVIMIENTO = mc.CIDMOVIMIENTO
				    left join admCapasProducto cp on mc.CIDCAPA = cp.CIDCAPA
				    left join admMovimientosSerie ms on m.CIDMOVIMIENTO = ms.CIDMOVIMIENTO
				    left join admNumerosSerie ns on ms.CIDSERIE = ns.CIDSERIE
				    left join admCaracteristicasValores c1 on pd.CIDVALORCARACTERISTICA1 = c1.CIDVALORCARACTERISTICA
				    left join admCaracteristicasValores c2 on pd.CIDVALORCARACTERISTICA2 = c2.CIDVALORCARACTERISTICA
				    left join admCaracteristicasValores c3 on pd.CIDVALORCARACTERISTICA3 = c3.CIDVALORCARACTERISTICA

                    where p.CTIPOPRODUCTO = 1 and d.CCANCELADO = 0 
                    and m.CAFECTAEXISTENCIA <> 3
                    and m.CFECHA >= @lFechaIni and m.CFECHA <= @lFechaFin
                     and p.CCODIGOPRODUCTO >= @ProductoIncial and p.CCODIGOPRODUCTO <= @ProductoFinal    
				     and a.CCODIGOALMACEN >= @AlmacenInicial and a.CCODIGOALMACEN <= @AlmacenFinal
				    {whereClasificationProduct}
                    order by {ordenar} ";

        }

    }

}
