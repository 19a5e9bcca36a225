/*
 * Reads document, movement and pending-balance data from a SQL Server database whose tables are
 * named adm*. Each public method builds one SQL text from its arguments. Id lists are normalized
 * by ToIdList, text codes are quoted after EscapeSql, classification and warehouse fragments come
 * from AuxiliaryQuery, and dates are written as dd/MM/yyyy for CONVERT style 103. The text is
 * stored in the inherited sql field and run through Get or GetList on a connection from
 * GetConnection, and each row is mapped to a domain object by a converter extension method. When
 * running or mapping fails, the SQL and the exception message are logged through
 * json.GuardarError, and the method returns whatever it had built, usually an empty collection.
 * GetDocumentById and GetDocumentReport also ask a MovementRepository for the movements of each
 * document they read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Querys;
using Tablero_Comercial.Domain.Converters;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
namespace Tablero_Comercial.Data.Repositories
{
    /// <summary>
    /// The inherited sql field is overwritten by each call before its query runs, and it is the
    /// text written to the log when that call fails. The movementRepository field is shared by all
    /// calls on the same instance.
    /// </summary>
    internal class DocumentRepository : RepositoryBase, IDocumentRepository
    {
        /// <summary>
        /// Created once per repository instance and reused for every per-document movement lookup
        /// in GetDocumentById and GetDocumentReport. Both methods pass the caller's product
        /// classification arrays and level through unchanged.
        /// </summary>
        IMovementRepository movementRepository = new MovementRepository();

        /// <summary>
        /// Doubles each single quote so the value can sit between single quotes in the SQL text
        /// without ending the literal early: AB'C becomes AB''C, which SQL reads back as AB'C. A
        /// null value yields null, and C# concatenation or string.Format renders that as nothing,
        /// so the literal becomes ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated id list into one holding only whole numbers. The value is
        /// converted to text with the invariant culture (a null value gives an empty string) and
        /// split on commas. Each piece is trimmed and parsed as a 64-bit integer, and the pieces
        /// that parse are written back in invariant form. For example " 3, x,12 ,,-4" becomes
        /// "3,12,-4", because "x" and the empty pieces fail to parse. When nothing parses, the
        /// result is an empty string and the caller's IN (...) receives it as is.
        /// </summary>
        private static string ToIdList(object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            var ids = new List<string>();
            foreach (var part in text.Split(','))
            {
                // NumberStyles.Integer accepts an optional leading sign and surrounding white
                // space, but no thousands separators or decimal point. So "1,000" is read as the
                // two ids 1 and 0 after the split, and "2.5" is dropped.
                if (long.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long id))
                    ids.Add(id.ToString(CultureInfo.InvariantCulture));
            }
            // Duplicates and input order are kept: "5,5,2" stays "5,5,2", and "007" comes out as
            // "7".
            return string.Join(",", ids);
        }

        /// <summary>
        /// Builds one Document for the given id in two steps: first a header row read synchronously
        /// through Get, then its movements from movementRepository, filtered by the classification
        /// arrays and level the caller passes. If either step throws, the exception is logged and
        /// the method still returns the Document. Its DocumentData and Movements are left at
        /// whatever had been assigned, or as new Document() created them when the header query
        /// fails.
        /// </summary>
        public async Task<Document> GetDocumentById(int id, List<ClassificationValue>[] ClassificationProduct, int nivel)
        {
            var document = new Document();

            // The inner join on admMovimientos means a header row appears only when the document
            // has at least one movement. Grouping on every selected header column lets
            // sum(m.cunidades) total that document's movement units into UnidadesMov. DocDestino
            // and MovFacG come from left joins restricted to CIDDOCUMENTODE = 4, so each reads 4
            // when such a linked document or movement exists and 0 through ISNULL otherwise. The
            // id is an int, so it is formatted straight into the text.
            sql = string.Format(@"select d.CIDDOCUMENTO, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, 
                    d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CDEVUELTO, d.CIDDOCUMENTODE, d.CUNIDADESPENDIENTES,
                    sum(m.cunidades) UnidadesMov,
                    ISNULL(dd.CIDDOCUMENTODE,0) DocDestino, ISNULL(mg.CIDDOCUMENTODE,0) MovFacG,
                    d.CIDMONEDA, d.CTIPOCAMBIO
                    from admDocumentos d
                    inner join admMovimientos m on d.CIDDOCUMENTO = m.CIDDOCUMENTO
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    left join admDocumentos dd on d.CIDDOCUMENTO = dd.CIDDOCUMENTOORIGEN and dd.CIDDOCUMENTODE = 4
                    left join admMovimientos mg on d.CIDDOCUMENTO = mg.CIDMOVTOORIGEN and mg.CIDDOCUMENTODE = 4
                    where d.CIDDOCUMENTO = {0}
                    group by d.CIDDOCUMENTO, c.CCODIGOCLIENTE, c.CRAZONSOCIAL,
                    d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CDEVUELTO, d.CIDDOCUMENTODE, d.CUNIDADESPENDIENTES, 
                    dd.CIDDOCUMENTODE, mg.CIDDOCUMENTODE, d.CIDMONEDA, d.CTIPOCAMBIO", id);

            var conn = GetConnection();
            try
            {
                var model = Get<AdmDocumento>(sql, conn);
                document.DocumentData = model.ToDocumentDetail();
                // Runs only after the header has been mapped, so a failing header query also skips
                // the movement query.
                document.Movements = await movementRepository.GetMovementsByIdDocument(id, ClassificationProduct, nivel);
            }
            catch (Exception e)
            {
                // Logs the exact SQL that failed, then the method name with the exception message.
                // No exception leaves the method.
                json.GuardarError(sql);
                json.GuardarError("GetDocumentById\n" + e.Message);
            }

            // Task.FromResult yields an already completed task, so this await returns the document
            // at once without suspending.
            return await Task.FromResult(document);
        }

        /// <summary>
        /// Returns one Document per matching header, each with its movements loaded through
        /// movementRepository by a separate awaited call, in the order the query sorts the headers
        /// (series, then folio). Headers come from documents that are not cancelled, whose model is
        /// in filter.ModelDocument, whose concept row has CSISTORIG = 205 and whose date lies
        /// inclusively between InitialDate and FinalDate. If an exception occurs part-way through
        /// the loop, it is logged and the documents already added are returned.
        /// </summary>
        public async Task<List<Document>> GetDocumentReport(FilterReport filter, int nivel)
        {
            var document = new List<Document>();

            // Optional concept filter. An empty IdConceptDocument adds nothing; otherwise the list
            // is normalized by ToIdList, so "7, 9" becomes "and d.CIDCONCEPTODOCUMENTO in (7,9)".
            string concept = string.IsNullOrEmpty(filter.IdConceptDocument) ? "" : "and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ")";

            // Optional exact match on the customer code. The code is quoted after EscapeSql
            // doubles its quotes, and an empty code drops the condition.
            string customer = string.IsNullOrEmpty(filter.InitialCode) ? "" : "and c.CCODIGOCLIENTE = '" + EscapeSql(filter.InitialCode) + "'";

            // Placeholders: {0} is the model id list, {1} and {2} are the optional concept and
            // customer fragments, and {3} and {4} are the date bounds. The dd/MM/yyyy format keeps
            // only the day, month and year of each DateTime, and CONVERT style 103 reads that
            // day/month/year text back, so the time of day in the filter dates has no effect.
            // MovFacG is not wrapped in ISNULL here, so it is null when no linked movement exists.
            sql = string.Format(@"select d.CIDDOCUMENTO, c.CCODIGOCLIENTE, d.CRAZONSOCIAL, 
                    d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CDEVUELTO, d.CIDDOCUMENTODE, d.CUNIDADESPENDIENTES,
                    a.CCODIGOAGENTE, a.CNOMBREAGENTE,
                    con.CIDCONCEPTODOCUMENTO, con.CNOMBRECONCEPTO,
                    ISNULL(dd.CIDDOCUMENTODE,0) DocDestino, mg.CIDDOCUMENTODE MovFacG
                    from admDocumentos d
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    inner join admConceptos con on d.CIDCONCEPTODOCUMENTO = con.CIDCONCEPTODOCUMENTO and con.CSISTORIG = 205
                    inner join admAgentes a on d.CIDAGENTE = a.CIDAGENTE
                    left join admDocumentos dd on d.CIDDOCUMENTO = dd.CIDDOCUMENTOORIGEN and dd.CIDDOCUMENTODE = 4
                    left join admMovimientos mg on d.CIDDOCUMENTO = mg.CIDMOVTOORIGEN and mg.CIDDOCUMENTODE = 4
                    where d.CCANCELADO = 0 
                    and d.CIDDOCUMENTODE in ({0})
                    {1} {2}
                    and d.CFECHA >= CONVERT(date, '{3:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{4:dd/MM/yyyy}',103)
                    order by d.CSERIEDOCUMENTO, d.CFOLIO", ToIdList(filter.ModelDocument), concept, customer, filter.InitialDate, filter.FinalDate);

            var conn = GetConnection();
            try
            {
                // This GetList overload takes no cancellation token, and it finishes reading all
                // headers before the loop starts.
                var list = GetList<AdmDocumento>(sql, conn);
                foreach (var item in list)
                {
                    // Movements are fetched by the header's CIDDOCUMENTO, one query per document,
                    // each awaited before the next document is handled.
                    document.Add(new Document()
                    {
                        DocumentData = item.ToDocumentUtility(),
                        Movements = await movementRepository.GetMovementsByIdDocument(item.CIDDOCUMENTO, filter.ClassificationProduct, nivel)
                    });
                }
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentReport\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

#pragma warning disable S6602 // "Find" method should be used instead of the "FirstOrDefault" extension method
        /// <summary>
        /// Returns one flat row per movement of the selected documents, joined with product,
        /// customer, agent and concept data plus links to derived documents. filter.TypeReportValue
        /// picks an extra WHERE fragment and the ORDER BY. The product, agent and customer
        /// classification fragments and the warehouse list allowed for nivel always take part. The
        /// token is passed to GetList; a cancellation or any other exception during the query is
        /// caught, logged, and answered with the empty list.
        /// </summary>
        public async Task<List<DocumentMovent>> GetDocument(FilterReport filter, int nivel, CancellationToken cancellationToken)
        {
            var document = new List<DocumentMovent>();
            var order = string.Empty;
            string product = string.Empty;
            string agent = string.Empty;
            string customer = string.Empty;
            string typeproduct = string.Empty;
            string typeDocument = string.Empty;
            string concept = string.IsNullOrEmpty(filter.IdConceptDocument) ? "" : "and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ")";
            // By default each movement's document is matched to the document's own agent.
            // ProfitCustumer swaps this join condition so the agent becomes the customer's sales
            // agent (c.CIDAGENTEVENTA). That changes both the agent columns returned and which
            // agent any classification fragment on alias a is tested against.
            string agentByClient = " d.CIDAGENTE = a.CIDAGENTE ";

            // The helper fragments target the aliases p, a and c used in the query. They are
            // inserted at {7}, {8} and {9}, right after the warehouse condition, so each one has
            // to be empty or start with its own connecting keyword.
            product = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");
            agent = AuxiliaryQuery.GenerateClassification(filter.ClassificationAgent, "a");
            customer = AuxiliaryQuery.GenerateClassificationCustomer(filter.ClassificationCustumer, "c");

            // typeproduct holds the filter for the chosen report, and order holds its sort. A
            // value not listed falls to default and leaves both empty, so only the shared
            // conditions apply and the rows come back in no defined order.
            switch (filter.TypeReportValue)
            {
                // Sorted by date first, with no extra filter.
                case TypeReport.DocumentUtilityDate:
                    order = " order by d.CFECHA, d.CSERIEDOCUMENTO, d.CFOLIO, d.CIDDOCUMENTO, m.CIDMOVIMIENTO";
                    break;
                // Here InitialCode is an exact customer code, not the start of a range; an empty
                // code drops the condition.
                case TypeReport.DocumentUtility:
                    typeproduct = string.IsNullOrEmpty(filter.InitialCode) ? "" : "and c.CCODIGOCLIENTE = '" + EscapeSql(filter.InitialCode) + "'";
                    order = " order by d.CSERIEDOCUMENTO, d.CFOLIO, d.CIDDOCUMENTO, m.CIDMOVIMIENTO";
                    break;
                // Agent code range, inclusive on both ends and compared as text in SQL. With
                // bounds 'A1' and 'A3', the code 'A20' is included because 'A1' < 'A20' < 'A3' in
                // character order.
                case TypeReport.ProfitAgent:
                    typeproduct = " and a.CCODIGOAGENTE >= '" + EscapeSql(filter.InitialCode)
                        + "' and a.CCODIGOAGENTE <= '" + EscapeSql(filter.FinalCode) + "' ";
                    order = " order by a.CCODIGOAGENTE";
                    break;
                // Customer profit uses the customer's assigned sales agent instead of the agent on
                // each document, and filters an inclusive customer code range.
                case TypeReport.ProfitCustumer:
                    agentByClient = " c.CIDAGENTEVENTA = a.CIDAGENTE ";
                    order = " order by c.CCODIGOCLIENTE";
                    typeproduct = " and c.CCODIGOCLIENTE >= '" + EscapeSql(filter.InitialCode)
                        + "' and c.CCODIGOCLIENTE <= '" + EscapeSql(filter.FinalCode) + "'";
                    break;
                // Same customer range as ProfitCustumer, but it keeps the document's own agent and
                // orders by date within each customer.
                case TypeReport.ProfitCustumerAnnual:
                    order = " order by c.CCODIGOCLIENTE, d.CFECHA";
                    typeproduct = " and c.CCODIGOCLIENTE >= '" + EscapeSql(filter.InitialCode)
                        + "' and c.CCODIGOCLIENTE <= '" + EscapeSql(filter.FinalCode) + "'";
                    break;
                // Filters an inclusive product code range and, through typeDocument, the product
                // types listed in IdTypesProductsIncludes.
                case TypeReport.ProductProfit:
                    typeproduct = " and p.CCODIGOPRODUCTO >= '" + EscapeSql(filter.InitialCode)
                        + "' and p.CCODIGOPRODUCTO <= '" + EscapeSql(filter.FinalCode) + "'";
                    // string.Join writes the type values separated by commas, so a list holding 1
                    // and 3 yields "and p.CTIPOPRODUCTO in (1,3)". These values are joined as
                    // given, without passing through ToIdList.
                    typeDocument = " and p.CTIPOPRODUCTO in (" + string.Join(",", filter.IdTypesProductsIncludes) + ")";
                    order = " order by p.CCODIGOPRODUCTO";
                    break;
                // The following cases filter by ids taken from the filter. IdAgentCustumer holds
                // an agent id (a.CIDAGENTE) in the agent cases and a customer id
                // (c.CIDCLIENTEPROVEEDOR) in the customer cases.
                case TypeReport.DocumentAgent:
                    typeproduct = string.Format("and a.CIDAGENTE = {0}", filter.IdAgentCustumer);
                    order = " order by d.CSERIEDOCUMENTO, d.CFOLIO, d.CIDDOCUMENTO, m.CIDMOVIMIENTO";
                    break;
                // Same agent filter as DocumentAgent, ordered by product and then by customer.
                case TypeReport.ProductAgent:
                    typeproduct = string.Format("and a.CIDAGENTE = {0}", filter.IdAgentCustumer);
                    order = " order by p.CCODIGOPRODUCTO, c.CIDCLIENTEPROVEEDOR";
                    break;
                case TypeReport.DocumentProduct:
                    typeproduct = string.Format("and p.CIDPRODUCTO = {0}", filter.IdProduct);
                    order = " order by d.CSERIEDOCUMENTO, d.CFOLIO, d.CIDDOCUMENTO, m.CIDMOVIMIENTO";
                    break;
                // Both the product and the agent must match.
                case TypeReport.DocumentProductAgent:
                    typeproduct = string.Format("and p.CIDPRODUCTO = {0} and a.CIDAGENTE = {1} ", filter.IdProduct, filter.IdAgentCustumer);
                    order = " order by d.CSERIEDOCUMENTO, d.CFOLIO, d.CIDDOCUMENTO, m.CIDMOVIMIENTO";
                    break;
                // IdAgentCustumer is read as the customer id here, alongside the product id.
                case TypeReport.DocumentProductCustumer:
                    typeproduct = string.Format("and p.CIDPRODUCTO = {0} and c.CIDCLIENTEPROVEEDOR = {1} ", filter.IdProduct, filter.IdAgentCustumer);
                    order = " order by d.CSERIEDOCUMENTO, d.CFOLIO, d.CIDDOCUMENTO, m.CIDMOVIMIENTO";
                    break;
                case TypeReport.DocumentCustomer:
                    typeproduct = string.Format("and c.CIDCLIENTEPROVEEDOR = {0}", filter.IdAgentCustumer);
                    order = "order by d.CSERIEDOCUMENTO, d.CFOLIO, d.CIDDOCUMENTO, m.CIDMOVIMIENTO";
                    break;
                // Customer filter by id, with rows ordered by product code and then agent code.
                case TypeReport.ProductCustomer:
                    typeproduct = string.Format("and c.CIDCLIENTEPROVEEDOR = {0}", filter.IdAgentCustumer);
                    order = "order by p.CCODIGOPRODUCTO, a.CCODIGOAGENTE";
                    break;
                default:
                    break;
            }

            // Placeholders: {0} is the agent join, {1} the model ids, {2} the concept filter, {3}
            // the report filter, {4}/{5} the dates, {6} the warehouses for nivel, {7}-{9} the
            // classifications, {10} the product type list and {11} the ORDER BY. Cost is the
            // movement's own CCOSTOESPECIFICO unless CTIPOPRODUCTO is 2; in that case it is the
            // sum over movements whose CIDMOVTOOWNER points at this one. The GROUP BY covers every
            // column the select list reads, so identical rows repeated by the left joins collapse
            // into one.
            sql = string.Format(@"select d.CIDDOCUMENTO, c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, d.CSERIEDOCUMENTO, 
                    d.CFOLIO, d.CFECHA, 
                    d.CDEVUELTO, d.CIDDOCUMENTODE, a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE, 
                    con.CIDCONCEPTODOCUMENTO, con.CCODIGOCONCEPTO,
                    con.CNOMBRECONCEPTO, ISNULL(dd.CIDDOCUMENTODE,0) DocDestino, ISNULL(md.CUNIDADES,0) UnidadesDestino, 
                    ISNULL(mg.CIDDOCUMENTODE,0) MovFacG, ISNULL(df.CSISTORIG,0) CSISTORIG,
                    m.CIDMOVIMIENTO, p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CTIPOPRODUCTO, 
                    m.CUNIDADESCAPTURADAS, m.CNETO, m.CPRECIOCAPTURADO CPRECIO,
                    (m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3) CDESCUENTO,
                    iif(p.CTIPOPRODUCTO <> 2, m.CCOSTOESPECIFICO,
                        (select sum(CCOSTOESPECIFICO) from admMovimientos where CIDMOVTOOWNER = m.CIDMOVIMIENTO)) CCOSTOESPECIFICO, 
                    m.CAFECTAEXISTENCIA, m.CMOVTOOCULTO, m.CUNIDADESPENDIENTES, ISNULL(md.CIDDOCUMENTODE,0) DocDestinoMov,
                    p.CIDVALORCLASIFICACION1, p.CIDVALORCLASIFICACION2, p.CIDVALORCLASIFICACION3, p.CIDVALORCLASIFICACION4, 
                    p.CIDVALORCLASIFICACION5, p.CIDVALORCLASIFICACION6, d.CIDMONEDA, d.CTIPOCAMBIO
                    from admMovimientos m 
                    inner join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                    inner join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    inner join admConceptos con on d.CIDCONCEPTODOCUMENTO = con.CIDCONCEPTODOCUMENTO and con.CSISTORIG = 205
                    inner join admAgentes a on {0}
                    left join admMovimientos md on m.CIDMOVIMIENTO = md.CIDMOVTOORIGEN
                    left join admDocumentos dd on d.CIDDOCUMENTO = dd.CIDDOCUMENTOORIGEN and dd.CIDDOCUMENTODE = 4 and dd.CSISTORIG = 205
                    left join admMovimientos mg on d.CIDDOCUMENTO = mg.CIDMOVTOORIGEN and mg.CIDDOCUMENTODE = 4
                    left join admDocumentos df on mg.CIDDOCUMENTO = df.CIDDOCUMENTO and df.CSISTORIG = 101
                    where d.CCANCELADO = 0 
                    and d.CIDDOCUMENTODE in ({1})
                    {2} {3}
                    and d.CFECHA >= CONVERT(date, '{4:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{5:dd/MM/yyyy}',103)
                    AND m.CIDALMACEN IN ({6})
                    --and d.CIDDOCUMENTO in (8865,8980) 
                    {7} {8} {9}  {10}
                    group by d.CIDDOCUMENTO, c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, d.CSERIEDOCUMENTO, 
                    d.CFOLIO, d.CFECHA, 
                    d.CDEVUELTO, d.CIDDOCUMENTODE, d.CUNIDADESPENDIENTES, a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE, 
                    con.CIDCONCEPTODOCUMENTO, con.CCODIGOCONCEPTO, con.CNOMBRECONCEPTO, 
                    dd.CIDDOCUMENTODE, mg.CIDDOCUMENTODE, m.CIDMOVIMIENTO, 
                    df.CSISTORIG,
                    p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CTIPOPRODUCTO, 
                    m.CUNIDADESCAPTURADAS, m.CNETO, m.CPRECIOCAPTURADO, m.CDESCUENTO1, m.CDESCUENTO2, 
                    m.CDESCUENTO3, p.CTIPOPRODUCTO, m.CCOSTOESPECIFICO, 
                    m.CIDDOCUMENTODE, m.CAFECTAEXISTENCIA, m.CMOVTOOCULTO, m.CUNIDADESPENDIENTES, md.CIDDOCUMENTODE,
                    p.CIDVALORCLASIFICACION1, p.CIDVALORCLASIFICACION2, p.CIDVALORCLASIFICACION3, p.CIDVALORCLASIFICACION4, 
                    p.CIDVALORCLASIFICACION5, p.CIDVALORCLASIFICACION6, md.CUNIDADES, d.CIDMONEDA, d.CTIPOCAMBIO
                    {11}", agentByClient, ToIdList(filter.ModelDocument), concept, typeproduct, filter.InitialDate,
                        filter.FinalDate, AuxiliaryQuery.GeneratePermissionsWarehouse(nivel), product, agent, customer, typeDocument, order);

            var conn = GetConnection();
            try
            {
                // Because df is joined only when its CSISTORIG is 101, the CSISTORIG column is
                // either 101 or 0. Likewise DocDestino and MovFacG are either 4 or 0, since their
                // joins require CIDDOCUMENTODE = 4. Distinct destination movements (md) still
                // produce separate rows.
                var list = await GetList<DocumentoMovimientoDB>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomain());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocument\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        /// <summary>
        /// Runs the same movement-level query as GetDocument but without concept or report filters.
        /// The only choice is filter.EntityFromReport, which decides which alias the classification
        /// fragment targets and the sort; for Customer it also makes the agent the customer's sales
        /// agent. Any EntityFromReport value other than Agent, Product or Customer leaves both the
        /// classification and the sort empty.
        /// </summary>
        public async Task<List<DocumentMovent>> GetDocumentsABC(FilterAnalysisABC filter, int nivel,
          CancellationToken cancellationToken)
        {
            List<DocumentMovent> document = new List<DocumentMovent>();
            string order = string.Empty;
            string product = string.Empty;

            string agentByClient = " d.CIDAGENTE = a.CIDAGENTE ";

            switch (filter.EntityFromReport)
            {
                // Classification filter applied to the agent alias a, with rows sorted by agent
                // code.
                case ByWay.Agent:
                    order = " order by a.CCODIGOAGENTE";
                    product = AuxiliaryQuery.GenerateClassification(filter.Classification, "a");
                    break;
                case ByWay.Product:
                    order = " order by p.CCODIGOPRODUCTO";
                    product = AuxiliaryQuery.GenerateClassification(filter.Classification, "p");
                    break;
                // Customer classification uses its own generator, and the agent join switches to
                // the customer's sales agent, as in GetDocument's ProfitCustumer case.
                case ByWay.Customer:
                    product = AuxiliaryQuery.GenerateClassificationCustomer(filter.Classification, "c");
                    agentByClient = " c.CIDAGENTEVENTA = a.CIDAGENTE ";
                    order = " order by c.CCODIGOCLIENTE";
                    break;
            }

            // Placeholders: {0} is the agent join, {1} the model ids, {2}/{3} the date bounds, {4}
            // the warehouse ids for nivel, {5} the single classification fragment and {6} the
            // ORDER BY. Column list, joins and grouping match GetDocument, and both results are
            // read as DocumentoMovimientoDB, so the two column lists have to stay in step.
            sql = string.Format(@"select d.CIDDOCUMENTO, c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, d.CSERIEDOCUMENTO, 
                    d.CFOLIO, d.CFECHA, 
                    d.CDEVUELTO, d.CIDDOCUMENTODE, a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE, 
                    con.CIDCONCEPTODOCUMENTO, con.CCODIGOCONCEPTO,
                    con.CNOMBRECONCEPTO, ISNULL(dd.CIDDOCUMENTODE,0) DocDestino, ISNULL(md.CUNIDADES,0) UnidadesDestino, 
                    ISNULL(mg.CIDDOCUMENTODE,0) MovFacG, ISNULL(df.CSISTORIG,0) CSISTORIG,
                    m.CIDMOVIMIENTO, p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CTIPOPRODUCTO, 
                    m.CUNIDADESCAPTURADAS, m.CNETO, m.CPRECIOCAPTURADO CPRECIO,
                    (m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3) CDESCUENTO,
                    iif(p.CTIPOPRODUCTO <> 2, m.CCOSTOESPECIFICO,
                        (select sum(CCOSTOESPECIFICO) from admMovimientos where CIDMOVTOOWNER = m.CIDMOVIMIENTO)) CCOSTOESPECIFICO, 
                    m.CAFECTAEXISTENCIA, m.CMOVTOOCULTO, m.CUNIDADESPENDIENTES, ISNULL(md.CIDDOCUMENTODE,0) DocDestinoMov,
                    p.CIDVALORCLASIFICACION1, p.CIDVALORCLASIFICACION2, p.CIDVALORCLASIFICACION3, p.CIDVALORCLASIFICACION4, 
                    p.CIDVALORCLASIFICACION5, p.CIDVALORCLASIFICACION6, d.CIDMONEDA, d.CTIPOCAMBIO
                    from admMovimientos m 
                    inner join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                    inner join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    inner join admConceptos con on d.CIDCONCEPTODOCUMENTO = con.CIDCONCEPTODOCUMENTO and con.CSISTORIG = 205
                    inner join admAgentes a on {0}
                    left join admMovimientos md on m.CIDMOVIMIENTO = md.CIDMOVTOORIGEN
                    left join admDocumentos dd on d.CIDDOCUMENTO = dd.CIDDOCUMENTOORIGEN and dd.CIDDOCUMENTODE = 4 and dd.CSISTORIG = 205
                    left join admMovimientos mg on d.CIDDOCUMENTO = mg.CIDMOVTOORIGEN and mg.CIDDOCUMENTODE = 4
                    left join admDocumentos df on mg.CIDDOCUMENTO = df.CIDDOCUMENTO and df.CSISTORIG = 101
                    where d.CCANCELADO = 0 
                    and d.CIDDOCUMENTODE in ({1})
                    and d.CFECHA >= CONVERT(date, '{2:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{3:dd/MM/yyyy}',103)
                    AND m.CIDALMACEN IN ({4})
                    --and d.CIDDOCUMENTO in (8865,8980) 
                    {5}
                    group by d.CIDDOCUMENTO, c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, d.CSERIEDOCUMENTO, 
                    d.CFOLIO, d.CFECHA, 
                    d.CDEVUELTO, d.CIDDOCUMENTODE, d.CUNIDADESPENDIENTES, a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE, 
                    con.CIDCONCEPTODOCUMENTO, con.CCODIGOCONCEPTO, con.CNOMBRECONCEPTO, 
                    dd.CIDDOCUMENTODE, mg.CIDDOCUMENTODE, m.CIDMOVIMIENTO, 
                    df.CSISTORIG,
                    p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CTIPOPRODUCTO, 
                    m.CUNIDADESCAPTURADAS, m.CNETO, m.CPRECIOCAPTURADO, m.CDESCUENTO1, m.CDESCUENTO2, 
                    m.CDESCUENTO3, p.CTIPOPRODUCTO, m.CCOSTOESPECIFICO, 
                    m.CIDDOCUMENTODE, m.CAFECTAEXISTENCIA, m.CMOVTOOCULTO, m.CUNIDADESPENDIENTES, md.CIDDOCUMENTODE,
                    p.CIDVALORCLASIFICACION1, p.CIDVALORCLASIFICACION2, p.CIDVALORCLASIFICACION3, p.CIDVALORCLASIFICACION4, 
                    p.CIDVALORCLASIFICACION5, p.CIDVALORCLASIFICACION6, md.CUNIDADES, d.CIDMONEDA, d.CTIPOCAMBIO
                    {6}", agentByClient, ToIdList(filter.ModelDocument), filter.InitialDate, filter.FinalDate,
                   AuxiliaryQuery.GeneratePermissionsWarehouse(nivel), product, order);
            List<DocumentoMovimientoDB> list;

            var conn = GetConnection();
            try
            {
                list = await GetList<DocumentoMovimientoDB>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomain());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocument\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        /// <summary>
        /// Returns movement-level detail. DocumentSell selects document models 3 and 4; any other
        /// report value selects 19. Each row carries the movement, its document, counterpart,
        /// agent, product, unit abbreviation, lot or serial data, and the characteristic values of
        /// sub-movements owned by the movement, so one movement can produce several rows. The
        /// filters are the date range, the product code range, the warehouses for nivel, the
        /// classification fragments, the optional concepts, and the code ranges chosen by
        /// filter.GroupDocument.
        /// </summary>
        public async Task<List<MovementDetail>> GetDocumentBuysSells(FilterReport filter, CancellationToken cancellationToken, int nivel)
        {
            var document = new List<MovementDetail>();
            var order = string.Empty;
            string field = string.Empty;
            string product = string.Empty;
            string agent = string.Empty;
            string customer = string.Empty;
            string supplier = string.Empty;
            string query = string.Empty;

            product = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");
            agent = AuxiliaryQuery.GenerateClassification(filter.ClassificationAgent, "a");
            // The customer and supplier classification fragments both target the admClientes row,
            // because the document's CIDCLIENTEPROVEEDOR points there for either kind of
            // counterpart.
            customer = AuxiliaryQuery.GenerateClassificationCustomer(filter.ClassificationCustumer, "C");
            supplier = AuxiliaryQuery.GenerateClassificationSupplier(filter.ClassificationSupplier, "C");

            // An empty IdConceptDocument leaves query empty, so all concepts of the selected
            // models are read.
            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ")";
            }

            // field holds the code-range filter and order holds the ORDER BY list for the chosen
            // grouping.
            switch (filter.GroupDocument)
            {
                // ByProvider and ByCustumer share one branch because both read the counterpart's
                // code from c.CCODIGOCLIENTE; the range is inclusive at both ends.
                case TypeGroupDocument.ByProvider:
                case TypeGroupDocument.ByCustumer:
                    field = @"and c.CCODIGOCLIENTE >= '" + EscapeSql(filter.InitialCodeCustumerProvider) + @"' 
                                        and c.CCODIGOCLIENTE <= '" + EscapeSql(filter.FinalCodeCustumerProvider) + "' ";

                    // CIDMOVTOOWNER is the select alias for ISNULL(mo.CIDMOVIMIENTO,0). Sorting it
                    // descending lists a movement's owned sub-movement rows from the highest id
                    // down and puts a row with no sub-movement (0) last. For example, owned ids 52
                    // and 51 under movement 50 come out as 52, then 51.
                    order = "c.CCODIGOCLIENTE, d.CFECHA, m.CIDMOVIMIENTO, CIDMOVTOOWNER desc";
                    break;
                // Product grouping adds no code range beyond the product code range that every run
                // of this query applies.
                case TypeGroupDocument.ByProduct:
                    order = "p.CCODIGOPRODUCTO, d.CFECHA, m.CIDMOVIMIENTO, CIDMOVTOOWNER desc";
                    break;
                case TypeGroupDocument.ByAgent:
                    field = @"and a.CCODIGOAGENTE >= '" + EscapeSql(filter.InitialCodeAgent) + @"' 
                                    and a.CCODIGOAGENTE <= '" + EscapeSql(filter.FinalCodeAgent) + "' ";
                    order = " a.CCODIGOAGENTE, d.CFECHA, m.CIDMOVIMIENTO, CIDMOVTOOWNER desc";
                    break;
                // In the ungrouped layout the agent and customer ranges are optional and
                // independent. The += lets both apply together, each starting with its own "and".
                case TypeGroupDocument.NonAgrupedbyAlterFormTable:

                    if (filter.IsFilterRangeByAgent)
                    {
                        field += @"and a.CCODIGOAGENTE >= '" + EscapeSql(filter.InitialCodeAgent) + @"' 
                                    and a.CCODIGOAGENTE <= '" + EscapeSql(filter.FinalCodeAgent) + "' ";
                    }
                    if (filter.IsFilterRangeByCustomer)
                    {
                        field += @"and c.CCODIGOCLIENTE >= '" + EscapeSql(filter.InitialCodeCustumerProvider) + @"' 
                                        and c.CCODIGOCLIENTE <= '" + EscapeSql(filter.FinalCodeCustumerProvider) + "' ";
                    }

                    // Sorted by agent, then customer, product, date and movement.
                    order = "a.CCODIGOAGENTE, c.CCODIGOCLIENTE, p.CCODIGOPRODUCTO, d.CFECHA, m.CIDMOVIMIENTO, CIDMOVTOOWNER desc";
                    break;
                default:
                    break;
            }

            // Placeholders: {0} is the model ids, {1}/{2} the dates, {3}/{4} the product code
            // range, {5} the warehouses, {6} field, {7}-{10} the classifications, {11} the concept
            // filter and {12} the ORDER BY list. Lot, expiry, customs and CCLAVESAT fields take
            // the lot layer value (cp) first, then the serial number value (ns), then an empty or
            // zero default. CSISTORIG reads the linked document's value when some movement takes
            // this document as its origin (mf/df), and 205 otherwise.
            sql = string.Format(@"select c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, 
                    a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE,
                    p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CCONTROLEXISTENCIA, p.CTIPOPRODUCTO, u.CABREVIATURA,
                    d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA,
                    d.CIDDOCUMENTODE,
                    m.CIDMOVIMIENTO, ISNULL(mo.CIDMOVIMIENTO,0) CIDMOVTOOWNER, m.CUNIDADES,
                    ISNULL(mo.CUNIDADES,0) CUNIDADESOCULTAS, 
                    m.CUNIDADESPENDIENTES, ISNULL(md.CIDDOCUMENTODE,0) DocDestino, ISNULL(md.CUNIDADES,0) UnidadesDestino,
					ISNULL(df.CSISTORIG,205) CSISTORIG,
                    m.CPRECIOCAPTURADO CPRECIO, m.CNETO, 
                    (m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3) Descuento, 
                    (m.CIMPUESTO1 + m.CIMPUESTO2) Impuesto, m.CTOTAL,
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
                    ISNULL(c3.CNEMOCARACTERISTICA,'') Caracteristica3, d.CIDMONEDA, d.CTIPOCAMBIO,
                    d.CREFERENCIA RefeDoc, d.COBSERVACIONES ObseDoc, d.CTEXTOEXTRA1 TextDoc1, d.CTEXTOEXTRA2 TextDoc2, 
                    d.CTEXTOEXTRA3 TextDoc3,
					m.CREFERENCIA RefeMov, m.COBSERVAMOV ObseMov, m.CTEXTOEXTRA1 TextMov1, m.CTEXTOEXTRA2 TextMov2, 
                    m.CTEXTOEXTRA3 TextMov3, al.CNOMBREALMACEN,
                    p.CIDVALORCLASIFICACION1 IdClassPro1, p.CIDVALORCLASIFICACION2 IdClassPro2, 
                    p.CIDVALORCLASIFICACION3 IdClassPro3, p.CIDVALORCLASIFICACION4 IdClassPro4, 
                    p.CIDVALORCLASIFICACION5 IdClassPro5, p.CIDVALORCLASIFICACION6 IdClassPro6,
                    c.CIDVALORCLASIFCLIENTE1 IdClassCost1, c.CIDVALORCLASIFCLIENTE2 IdClassCost2, 
                    c.CIDVALORCLASIFCLIENTE3 IdClassCost3, c.CIDVALORCLASIFCLIENTE4 IdClassCost4, 
                    c.CIDVALORCLASIFCLIENTE5 IdClassCost5, c.CIDVALORCLASIFCLIENTE6 IdClassCost6,
                    a.CIDVALORCLASIFICACION1 IdClassAgent1, a.CIDVALORCLASIFICACION2 IdClassAgent2, 
                    a.CIDVALORCLASIFICACION3 IdClassAgent3, a.CIDVALORCLASIFICACION4 IdClassAgent4, 
                    a.CIDVALORCLASIFICACION5 IdClassAgent5, a.CIDVALORCLASIFICACION6 IdClassAgent6
                    from admMovimientos m
                    inner join admAlmacenes al on m.CIDALMACEN = al.CIDALMACEN
                    inner join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO and d.CSISTORIG = 205
					inner join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
					left join admMovimientos md on m.CIDMOVIMIENTO = md.CIDMOVTOORIGEN
					left join admMovimientos mf on d.CIDDOCUMENTO = mf.CIDMOVTOORIGEN
					left join admDocumentos df on mf.CIDDOCUMENTO = df.CIDDOCUMENTO
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    inner join admagentes a on d.CIDAGENTE = a.CIDAGENTE
                    left join admUnidadesMedidaPeso u on p.CIDUNIDADBASE = u.CIDUNIDAD
                    left join admMovimientosCapas mc on m.CIDMOVIMIENTO = mc.CIDMOVIMIENTO
                    left join admCapasProducto cp on mc.CIDCAPA = cp.CIDCAPA
                    left join admMovimientosSerie ms on m.CIDMOVIMIENTO = ms.CIDMOVIMIENTO
                    left join admNumerosSerie ns on ms.CIDSERIE = ns.CIDSERIE
					left join admMovimientos mo on m.CIDMOVIMIENTO = mo.CIDMOVTOOWNER
                    left join admProductosDetalles pd on mo.CIDPRODUCTO = pd.CIDPRODUCTO
                    left join admCaracteristicasValores c1 on pd.CIDVALORCARACTERISTICA1 = c1.CIDVALORCARACTERISTICA
                    left join admCaracteristicasValores c2 on pd.CIDVALORCARACTERISTICA2 = c2.CIDVALORCARACTERISTICA
                    left join admCaracteristicasValores c3 on pd.CIDVALORCARACTERISTICA3 = c3.CIDVALORCARACTERISTICA
                    where d.CIDDOCUMENTODE in ({0}) and d.CCANCELADO = 0
                    and d.CFECHA >= CONVERT(datetime, '{1:dd/MM/yyyy}', 103) 
                    and d.CFECHA <= CONVERT(datetime, '{2:dd/MM/yyyy}', 103)
                    and p.CCODIGOPRODUCTO >= '{3}' and p.CCODIGOPRODUCTO <= '{4}'
                    AND m.CIDALMACEN IN ({5})
                    {6} {7} {8} {9} {10}
                    {11}
                    and p.CIDPRODUCTO <> 0 
                    order by {12}", (filter.TypeReportValue == TypeReport.DocumentSell ? "3,4" : "19"),
                                            filter.InitialDate, filter.FinalDate, EscapeSql(filter.InitialCode), EscapeSql(filter.FinalCode),
                                            AuxiliaryQuery.GeneratePermissionsWarehouse(nivel), field, product, agent,
                                            customer, supplier, query, order);

            var conn = GetConnection();
            try
            {
                var list = await GetList<MovimientoDetalle>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomian());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentBuysSells\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        /// <summary>
        /// A lighter variant of GetDocumentBuysSells. It keeps the same filters and counterpart
        /// columns but drops the lot, serial and characteristic joins and adds the column
        /// m.CIDALMACEN. DocumentSell maps to models 3, 4, 5 and 6 (19 otherwise), and the
        /// warehouse filter can come from the user's selection. Without the sub-movement join there
        /// is no CIDMOVTOOWNER, so each sort list ends at m.CIDMOVIMIENTO.
        /// </summary>
        public async Task<List<MovementDetail>> GetDocumentSells(FilterReport filter, CancellationToken cancellationToken, int nivel)
        {
            var document = new List<MovementDetail>();
            var order = string.Empty;
            string field = string.Empty;
            string product = string.Empty;
            string agent = string.Empty;
            string customer = string.Empty;
            string supplier = string.Empty;
            string query = string.Empty;

            product = AuxiliaryQuery.GenerateClassification(filter.ClassificationProduct, "p");
            agent = AuxiliaryQuery.GenerateClassification(filter.ClassificationAgent, "a");
            customer = AuxiliaryQuery.GenerateClassificationCustomer(filter.ClassificationCustumer, "C");
            supplier = AuxiliaryQuery.GenerateClassificationSupplier(filter.ClassificationSupplier, "C");
            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ")";
            }

            string warehouse;

            // A non-empty IdWarehouseSelect is normalized and used as given, in place of the
            // warehouse list for nivel. Only when it is empty are the warehouses allowed for nivel
            // used.
            if (!string.IsNullOrEmpty(filter.IdWarehouseSelect))
            {
                warehouse = "AND m.CIDALMACEN IN (" + ToIdList(filter.IdWarehouseSelect) + ")";
            }
            else
            {
                warehouse = "AND m.CIDALMACEN IN (" + AuxiliaryQuery.GeneratePermissionsWarehouse(nivel) + ")";
            }

            switch (filter.GroupDocument)
            {
                case TypeGroupDocument.ByProvider:
                case TypeGroupDocument.ByCustumer:
                    field = @"and c.CCODIGOCLIENTE >= '" + EscapeSql(filter.InitialCodeCustumerProvider) + @"' 
                                        and c.CCODIGOCLIENTE <= '" + EscapeSql(filter.FinalCodeCustumerProvider) + "' ";

                    order = "c.CCODIGOCLIENTE, d.CFECHA, m.CIDMOVIMIENTO";
                    break;
                case TypeGroupDocument.ByProduct:
                    order = "p.CCODIGOPRODUCTO, d.CFECHA, m.CIDMOVIMIENTO";
                    break;
                case TypeGroupDocument.ByAgent:
                    field = @"and a.CCODIGOAGENTE >= '" + EscapeSql(filter.InitialCodeAgent) + @"' 
                                    and a.CCODIGOAGENTE <= '" + EscapeSql(filter.FinalCodeAgent) + "' ";
                    order = " a.CCODIGOAGENTE, d.CFECHA, m.CIDMOVIMIENTO";
                    break;
                // Same optional and independent agent and customer ranges as in
                // GetDocumentBuysSells.
                case TypeGroupDocument.NonAgrupedbyAlterFormTable:

                    if (filter.IsFilterRangeByAgent)
                    {
                        field += @"and a.CCODIGOAGENTE >= '" + EscapeSql(filter.InitialCodeAgent) + @"' 
                                    and a.CCODIGOAGENTE <= '" + EscapeSql(filter.FinalCodeAgent) + "' ";
                    }
                    if (filter.IsFilterRangeByCustomer)
                    {
                        field += @"and c.CCODIGOCLIENTE >= '" + EscapeSql(filter.InitialCodeCustumerProvider) + @"' 
                                        and c.CCODIGOCLIENTE <= '" + EscapeSql(filter.FinalCodeCustumerProvider) + "' ";
                    }

                    order = "a.CCODIGOAGENTE, c.CCODIGOCLIENTE, p.CCODIGOPRODUCTO, d.CFECHA, m.CIDMOVIMIENTO";
                    break;
                default:
                    break;
            }

            // Placeholders: {0} is the model ids, {1}/{2} the dates, {3}/{4} the product code
            // range, {5} the warehouse clause (it carries its own AND), {6} field, {7}-{10} the
            // classifications, {11} the concept filter and {12} the ORDER BY list.
            sql = string.Format(@"select c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, 
                    a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE,
                    p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CCONTROLEXISTENCIA, p.CTIPOPRODUCTO, 
                    u.CABREVIATURA, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CIDDOCUMENTODE, m.CIDMOVIMIENTO,  m.CUNIDADES,
                    m.CUNIDADESPENDIENTES, ISNULL(md.CIDDOCUMENTODE,0) DocDestino, ISNULL(md.CUNIDADES,0) UnidadesDestino,
                    ISNULL(df.CSISTORIG,205) CSISTORIG, m.CPRECIOCAPTURADO CPRECIO, m.CNETO, 
                    (m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3) Descuento, (m.CIMPUESTO1 + m.CIMPUESTO2) Impuesto, 
                    m.CTOTAL, d.CIDMONEDA, d.CTIPOCAMBIO, d.CREFERENCIA RefeDoc, d.COBSERVACIONES ObseDoc, 
                    d.CTEXTOEXTRA1 TextDoc1, d.CTEXTOEXTRA2 TextDoc2, d.CTEXTOEXTRA3 TextDoc3, m.CREFERENCIA RefeMov, 
                    m.COBSERVAMOV ObseMov, m.CTEXTOEXTRA1 TextMov1, m.CTEXTOEXTRA2 TextMov2, m.CTEXTOEXTRA3 TextMov3, 
                    al.CNOMBREALMACEN, p.CIDVALORCLASIFICACION1 IdClassPro1, p.CIDVALORCLASIFICACION2 IdClassPro2, 
                    p.CIDVALORCLASIFICACION3 IdClassPro3, p.CIDVALORCLASIFICACION4 IdClassPro4, 
                    p.CIDVALORCLASIFICACION5 IdClassPro5, p.CIDVALORCLASIFICACION6 IdClassPro6,
                    c.CIDVALORCLASIFCLIENTE1 IdClassCost1, c.CIDVALORCLASIFCLIENTE2 IdClassCost2, 
                    c.CIDVALORCLASIFCLIENTE3 IdClassCost3, c.CIDVALORCLASIFCLIENTE4 IdClassCost4, 
                    c.CIDVALORCLASIFCLIENTE5 IdClassCost5, c.CIDVALORCLASIFCLIENTE6 IdClassCost6,
                    a.CIDVALORCLASIFICACION1 IdClassAgent1, a.CIDVALORCLASIFICACION2 IdClassAgent2, 
                    a.CIDVALORCLASIFICACION3 IdClassAgent3, a.CIDVALORCLASIFICACION4 IdClassAgent4, 
                    a.CIDVALORCLASIFICACION5 IdClassAgent5, a.CIDVALORCLASIFICACION6 IdClassAgent6,
                    m.CIDALMACEN
                    from admMovimientos m
                    inner join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO and d.CSISTORIG = 205
                    inner join admAlmacenes al on m.CIDALMACEN = al.CIDALMACEN
                    inner join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    inner join admagentes a on d.CIDAGENTE = a.CIDAGENTE
                    left join admMovimientos md on m.CIDMOVIMIENTO = md.CIDMOVTOORIGEN
                    left join admMovimientos mf on d.CIDDOCUMENTO = mf.CIDMOVTOORIGEN
                    left join admDocumentos df on mf.CIDDOCUMENTO = df.CIDDOCUMENTO
                    left join admUnidadesMedidaPeso u on p.CIDUNIDADBASE = u.CIDUNIDAD
                    where d.CIDDOCUMENTODE in ({0}) 
                    and d.CCANCELADO = 0 and d.CFECHA >= CONVERT(datetime, '{1:dd/MM/yyyy}', 103) 
                    and d.CFECHA <= CONVERT(datetime, '{2:dd/MM/yyyy}', 103)
                    and p.CCODIGOPRODUCTO >= '{3}' and p.CCODIGOPRODUCTO <= '{4}'
                    {5} {6} {7} {8} {9} 
                    {10} {11} and p.CIDPRODUCTO <> 0 
                    order by {12}", (filter.TypeReportValue == TypeReport.DocumentSell ? "3,4,5,6" : "19"),
                                            filter.InitialDate, filter.FinalDate, EscapeSql(filter.InitialCode), EscapeSql(filter.FinalCode), warehouse, field, product, agent,
                                            customer, supplier, query, order);

            var conn = GetConnection();
            try
            {
                var list = await GetList<MovimientoDetalle>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomian());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentSells\n" + e.Message);
            }

            return await Task.FromResult(document);
        }
#pragma warning restore S6602 // "Find" method should be used instead of the "FirstOrDefault" extension method


        /// <summary>
        /// Reads document-level figures for a single day rather than movements: each non-cancelled
        /// document dated on that day, with its concept name, net amount, payment method, pending
        /// balance and currency. The method is not async. GetList runs synchronously and the
        /// finished list is wrapped with Task.FromResult, so the caller's await completes
        /// immediately.
        /// </summary>
        public Task<List<SalesDay>> GetSellsDay(string IdConceptDocument, DateTime date)
        {
            var document = new List<SalesDay>();

            string query;

            // With concept ids, the concept list alone decides which documents count. Without
            // them, models 4 and 5 are used instead.
            if (!string.IsNullOrEmpty(IdConceptDocument))
            {
                query = " and D.CIDCONCEPTODOCUMENTO in (" + ToIdList(IdConceptDocument) + ")";
            }
            else
            {
                query = " AND D.CIDDOCUMENTODE IN (4,5) ";
            }

            // The left join keeps documents whose concept row is missing, with a null concept
            // name. Rows are ordered by concept name so documents of the same concept arrive
            // together.
            sql = string.Format(@"SELECT D.CIDDOCUMENTODE, D.CIDCONCEPTODOCUMENTO, D.CSISTORIG, 
                    D.CNETO, D.CMETODOPAG, C.CNOMBRECONCEPTO, D.CPENDIENTE, D.CIDMONEDA, D.CTIPOCAMBIO
                    FROM admDocumentos AS D 
                    LEFT JOIN admConceptos AS C ON C.CIDCONCEPTODOCUMENTO = D.CIDCONCEPTODOCUMENTO 
                    WHERE D.CFECHA = convert(date,'{0:dd/MM/yyyy}',103) AND D.CCANCELADO = 0 
                    {1}
                    ORDER BY C.CNOMBRECONCEPTO", date, query);

            var conn = GetConnection();
            try
            {
                var list = GetList<VentaDia>(sql, conn);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomain());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetSellsDay\n" + e.Message);
            }

            return Task.FromResult(document);
        }

        /// <summary>
        /// Lists each document with a positive pending balance, with no date condition. The
        /// document's model must be one whose admDocumentosModelo row has CNATURALEZA = 0 and
        /// CUSACLIENTE = 1, its CSISTORIG must not be 101, and the list can be narrowed to the
        /// given concepts. The customer columns come from an inner join, so a document without a
        /// matching customer row is left out.
        /// </summary>
        public async Task<List<PendingBalanceDocument>> GetDocumentsPendingBalance(FilterCollectionIndicator filter, CancellationToken cancellationToken)
        {
            var document = new List<PendingBalanceDocument>();
            string query = string.Empty;

            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ") ";
            }

            // Built by concatenation because only the concept fragment varies. That fragment
            // starts with "and" and ends with a space, so it fits between the surrounding lines.
            sql = @"select d.CIDDOCUMENTO, d.CIDCONCEPTODOCUMENTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, 
                    d.CFECHAVENCIMIENTO, d.CTOTAL, d.CPENDIENTE,
                    c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, d.CIDMONEDA, d.CTIPOCAMBIO
                    from admDocumentos d
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    where d.CPENDIENTE > 0 
                    and d.CSISTORIG <> 101
                    " + query + @"
                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                        where CNATURALEZA = 0 and CUSACLIENTE = 1)";

            var conn = GetConnection();
            try
            {
                var list = await GetList<DocumentoSaldoPendiente>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomain());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentsPendingBalance\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        /// <summary>
        /// Returns movement rows with captured units, pending units, net, discount and total, plus
        /// the model and units of any movement derived from each one (md). Only non-cancelled
        /// documents with CSISTORIG 205, in the given models, dates and warehouses, are read. The
        /// result is a ConcurrentBag, whose enumeration order is not guaranteed to follow the order
        /// the rows were added.
        /// </summary>
        public async Task<ConcurrentBag<SalesReturn>> GetSalesReturns(FilterIndicators filter,
            CancellationToken cancellationToken, int nivel)
        {
            var movent = new ConcurrentBag<SalesReturn>();
            string query = string.Empty;
            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ")";
            }

            // Placeholders: {0} is the model ids, {1}/{2} the date bounds, {3} the warehouses for
            // nivel and {4} the concept filter. DocDestino and UnidadesDestino read 0 when no
            // movement names this one as its origin.
            sql = string.Format(@"select d.CIDDOCUMENTO, d.CIDMONEDA, d.CTIPOCAMBIO, d.CIDDOCUMENTODE, d.CIDCLIENTEPROVEEDOR,
                    m.CIDMOVIMIENTO,  m.CUNIDADESCAPTURADAS, m.CUNIDADESPENDIENTES, 
                    ISNULL(md.CIDDOCUMENTODE,0) DocDestino, ISNULL(md.CUNIDADES,0) UnidadesDestino,
					ISNULL(df.CSISTORIG,205) CSISTORIG, m.CNETO, 
                    (m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3) Descuento,  m.CTOTAL
                    from admMovimientos m
                    inner join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO and d.CSISTORIG = 205
					left join admMovimientos md on m.CIDMOVIMIENTO = md.CIDMOVTOORIGEN
					left join admMovimientos mf on d.CIDDOCUMENTO = mf.CIDMOVTOORIGEN
					left join admDocumentos df on mf.CIDDOCUMENTO = df.CIDDOCUMENTO
                    where d.CIDDOCUMENTODE in ({0}) and d.CCANCELADO = 0
                    and d.CFECHA >= CONVERT(datetime, '{1:dd/MM/yyyy}', 103) 
                    and d.CFECHA <= CONVERT(datetime, '{2:dd/MM/yyyy}', 103)
                    AND m.CIDALMACEN IN ({3})
                    {4} ", ToIdList(filter.ModelDocument),
                                            filter.InitialDate, filter.FinalDate,
                                            AuxiliaryQuery.GeneratePermissionsWarehouse(nivel), query);
            var conn = GetConnection();
            try
            {
                var list = await GetList<FacturaDevolucion>(sql, conn, cancellationToken);
                // The bag is built from the whole converted list at once, replacing the empty bag
                // created at the start.
                if (list != null)
                    movent = new ConcurrentBag<SalesReturn>(list.ConvertAll(x => x.ToDomain()));
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentBuysSells\n" + e.Message);
            }

            return await Task.FromResult(movent);
        }

        /// <summary>
        /// Returns movement rows with cost, net, discount, total and destination links, joined on
        /// the document's own agent, with no classification or code-range filters. Extra columns
        /// are chosen by filter.Classification. TypeReportValue only picks the sort, and any value
        /// outside the four listed leaves the query unsorted. Results are placed in a
        /// ConcurrentBag.
        /// </summary>
        public async Task<ConcurrentBag<DocumentMovent>> GetUtilityTop(FilterIndicators filter, CancellationToken cancellationToken, int nivel)
        {
            var document = new ConcurrentBag<DocumentMovent>();
            string order = string.Empty;

            // An empty IdConceptDocument leaves query empty; otherwise the ids pass through
            // ToIdList.
            string query = string.IsNullOrEmpty(filter.IdConceptDocument) ? "" : "and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ")";

            switch (filter.TypeReportValue)
            {
                case TypeReport.DocumentUtility:
                    order = " order by d.CSERIEDOCUMENTO, d.CFOLIO, d.CIDDOCUMENTO, m.CIDMOVIMIENTO";
                    break;
                case TypeReport.ProfitAgent:
                    order = " order by a.CCODIGOAGENTE";
                    break;
                case TypeReport.ProfitCustumer:
                    order = " order by c.CCODIGOCLIENTE";
                    break;
                case TypeReport.ProductProfit:
                    order = " order by p.CCODIGOPRODUCTO";
                    break;
                default:
                    break;
            }

            // ToFriendlyString(filter.Classification) is inserted twice: at {0}, after m.CTOTAL in
            // the select list, and at {6}, after m.CTOTAL in the GROUP BY. Any columns it adds are
            // therefore grouped too, and the text has to be empty or start with a comma. The
            // remaining placeholders are {1} model ids, {2} concept filter, {3}/{4} dates, {5}
            // warehouses for nivel and {7} ORDER BY. Cost follows the same rule as in GetDocument,
            // summing owned movements when CTIPOPRODUCTO is 2.
            sql = string.Format(@"select d.CIDDOCUMENTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CDEVUELTO, d.CIDDOCUMENTODE,
                    c.CIDCLIENTEPROVEEDOR,c.CCODIGOCLIENTE,c.CRAZONSOCIAL,
					a.CIDAGENTE,a.CCODIGOAGENTE,a.CNOMBREAGENTE,
					p.CIDPRODUCTO,p.CCODIGOPRODUCTO,p.CNOMBREPRODUCTO,
                    ISNULL(dd.CIDDOCUMENTODE,0) DocDestino, ISNULL(md.CUNIDADES,0) UnidadesDestino, 
                    ISNULL(mg.CIDDOCUMENTODE,0) MovFacG, ISNULL(df.CSISTORIG,0) CSISTORIG,
                    m.CIDMOVIMIENTO, 
                    m.CUNIDADESCAPTURADAS, m.CNETO, 
                    (m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3) CDESCUENTO,
                    iif(p.CTIPOPRODUCTO <> 2, m.CCOSTOESPECIFICO,
                        (select sum(CCOSTOESPECIFICO) from admMovimientos where CIDMOVTOOWNER = m.CIDMOVIMIENTO)) CCOSTOESPECIFICO, 
                    m.CAFECTAEXISTENCIA, m.CMOVTOOCULTO, m.CUNIDADESPENDIENTES, ISNULL(md.CIDDOCUMENTODE,0) DocDestinoMov,
                    d.CIDMONEDA, d.CTIPOCAMBIO, m.CTOTAL {0}
                    from admMovimientos m 
                    inner join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                    inner join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
					inner join admAgentes a on d.CIDAGENTE = a.CIDAGENTE
                    left join admMovimientos md on m.CIDMOVIMIENTO = md.CIDMOVTOORIGEN
                    left join admDocumentos dd on d.CIDDOCUMENTO = dd.CIDDOCUMENTOORIGEN and dd.CIDDOCUMENTODE = 4 and dd.CSISTORIG = 205
                    left join admMovimientos mg on d.CIDDOCUMENTO = mg.CIDMOVTOORIGEN and mg.CIDDOCUMENTODE = 4
                    left join admDocumentos df on mg.CIDDOCUMENTO = df.CIDDOCUMENTO and df.CSISTORIG = 101
                    where d.CCANCELADO = 0 
                    and d.CIDDOCUMENTODE in ({1})
                    {2} 
                    and d.CFECHA >= CONVERT(date, '{3:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{4:dd/MM/yyyy}',103)
                    AND m.CIDALMACEN IN ({5})
                    group by d.CIDDOCUMENTO,  d.CSERIEDOCUMENTO,  d.CFOLIO, d.CFECHA,  d.CDEVUELTO, d.CIDDOCUMENTODE, 
                    d.CUNIDADESPENDIENTES, dd.CIDDOCUMENTODE, mg.CIDDOCUMENTODE, m.CIDMOVIMIENTO, df.CSISTORIG,
                    c.CIDCLIENTEPROVEEDOR,c.CCODIGOCLIENTE,c.CRAZONSOCIAL,
					a.CIDAGENTE,a.CCODIGOAGENTE,a.CNOMBREAGENTE,
					p.CIDPRODUCTO,p.CCODIGOPRODUCTO,p.CNOMBREPRODUCTO,
                    m.CUNIDADESCAPTURADAS, m.CNETO, m.CPRECIOCAPTURADO, m.CDESCUENTO1, m.CDESCUENTO2, 
                    m.CDESCUENTO3, p.CTIPOPRODUCTO, m.CCOSTOESPECIFICO, 
                    m.CIDDOCUMENTODE, m.CAFECTAEXISTENCIA, m.CMOVTOOCULTO, m.CUNIDADESPENDIENTES, md.CIDDOCUMENTODE,
                     md.CUNIDADES, d.CIDMONEDA, d.CTIPOCAMBIO, m.CTOTAL {6}
                    {7}", Domain.Converters.MyEnumExtensions.ToFriendlyString(filter.Classification),
                    ToIdList(filter.ModelDocument), query, filter.InitialDate, filter.FinalDate,
                    AuxiliaryQuery.GeneratePermissionsWarehouse(nivel), Domain.Converters.MyEnumExtensions
                    .ToFriendlyString(filter.Classification), order);

            var conn = GetConnection();
            try
            {
                var list = await GetList<DocumentoMovimientoDB>(sql, conn, cancellationToken);
                if (list != null)
                    document = new ConcurrentBag<DocumentMovent>(list.ConvertAll(x => x.ToDomain()));
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentsPendingBalance\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        /// <summary>
        /// Combines two row sets with UNION. Tipo 1 is each qualifying document due inside the date
        /// range, with CIMPORTEABONO 0. Tipo 2 is each document already due before InitialDate that
        /// has a payment association whose paying document (da) is dated inside the range; it
        /// carries the amount applied. Both sets share the model, CSISTORIG and optional concept
        /// conditions. UNION removes rows that are identical in every column.
        /// </summary>
        public async Task<List<PendingBalanceDocument>> GetDocumentsStatusBalance(FilterCollectionIndicator filter, CancellationToken cancellationToken)
        {
            var document = new List<PendingBalanceDocument>();
            string query = string.Empty;

            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ") ";
            }

            // Argument order follows the placeholders. The concept fragment appears twice ({0},
            // {3}). InitialDate serves as the due-date cutoff of the second set ({4}) and as its
            // lower payment-date bound ({5}), and FinalDate closes both ranges.
            sql = string.Format(@"select 1 Tipo, d.CIDDOCUMENTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CFECHAVENCIMIENTO, d.CTOTAL, 
                    d.CPENDIENTE, 0 CIMPORTEABONO, d.CIDMONEDA, d.CTIPOCAMBIO
                    from admDocumentos d
                    where d.CSISTORIG <> 101 {0}
                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                        where CNATURALEZA = 0 and CUSACLIENTE = 1)
                    and d.CFECHAVENCIMIENTO >= CONVERT(datetime, '{1:dd/MM/yyyy}',103) 
                    and d.CFECHAVENCIMIENTO <= CONVERT(datetime, '{2:dd/MM/yyyy}',103)
                    union
                    select 2 Tipo, d.CIDDOCUMENTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CFECHAVENCIMIENTO, d.CTOTAL, 
                    d.CPENDIENTE, ac.CIMPORTEABONO, d.CIDMONEDA, d.CTIPOCAMBIO
                    from admDocumentos d
                    inner join admAsocCargosAbonos ac on d.CIDDOCUMENTO = ac.CIDDOCUMENTOCARGO
                    inner join admDocumentos da on ac.CIDDOCUMENTOABONO = da.CIDDOCUMENTO
                    where d.CSISTORIG <> 101 {3}
                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                        where CNATURALEZA = 0 and CUSACLIENTE = 1)
                    and d.CFECHAVENCIMIENTO < CONVERT(datetime, '{4:dd/MM/yyyy}',103)
                    and da.CFECHA >= CONVERT(datetime, '{5:dd/MM/yyyy}',103) 
                    and da.CFECHA <= CONVERT(datetime, '{6:dd/MM/yyyy}',103)", query, filter.InitialDate, filter.FinalDate, query, filter.InitialDate, filter.InitialDate, filter.FinalDate);

            var conn = GetConnection();
            try
            {
                var list = await GetList<DocumentoSaldoPendiente>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomain());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentsStatusBalance\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        /// <summary>
        /// Produces one row per customer with the pending balance split into eight aging segments
        /// relative to filter.CutOffDate. Amounts are expressed in idCurrency: a document already
        /// in that currency keeps CPENDIENTE, and any other is multiplied by its CTIPOCAMBIO.
        /// filter.Rangue must hold at least seven ascending thresholds. A shorter array throws
        /// while the SQL is being formatted, before the try block, so that exception reaches the
        /// caller instead of being logged.
        /// </summary>
        public async Task<List<CollectionAnalysi>> GetCollectionAnalysis(FilterCollectionIndicator filter, CancellationToken cancellationToken, int idCurrency)
        {
            var document = new List<CollectionAnalysi>();
            string query = string.Empty;

            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ") ";
            }

            // dias is minus DATEDIFF(day, due date, cut-off), that is, the days from the cut-off
            // to the due date: a document due 10 days after the cut-off gives 10, and one due 20
            // days before gives -20. The CASE takes the first matching bucket. With thresholds
            // -45, -30, -15, 0, 15, 30, 45, a value of -20 is not below -45 or -30 but is below
            // -15, so it lands in segment 3, while 50 passes every test and lands in segment 8.
            // PIVOT sums each customer's balances per bucket, and ISNULL turns empty buckets into
            // 0.
            sql = string.Format(@"WITH DocumentosConDias AS (
                        SELECT c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL,
                            DATEDIFF(DAY, d.CFECHAVENCIMIENTO, CONVERT(datetime, '{0:dd/MM/yyyy}',103)) * -1 AS dias,
                            (CASE WHEN D.CIDMONEDA = {1} THEN CPENDIENTE ELSE(CPENDIENTE * D.CTIPOCAMBIO) END) CPENDIENTE
                        FROM admdocumentos d
                        INNER JOIN admclientes c ON d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                        WHERE d.CPENDIENTE <> 0 {2}
	                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                            where CNATURALEZA = 0 and CUSACLIENTE = 1) and d.CSISTORIG <> 101
                    ),
                    Intervalos AS (
                        SELECT CIDCLIENTEPROVEEDOR, CCODIGOCLIENTE, CRAZONSOCIAL, CPENDIENTE,
                            CASE 
			                    WHEN dias < {3} THEN 1
			                    WHEN dias < {4}  THEN 2
			                    WHEN dias < {5}  THEN 3
                                WHEN dias < {6}  THEN 4  -- -15 - -1
                                WHEN dias < {7}  THEN 5 -- 0 - 14
                                WHEN dias < {8}  THEN 6 -- 15 - 29
                                WHEN dias < {9}  THEN 7 -- 30 - 44
                                ELSE 8
                            END AS Intervalo
                        FROM DocumentosConDias
                    )
                    SELECT 
                        CIDCLIENTEPROVEEDOR, CCODIGOCLIENTE, CRAZONSOCIAL,
	                    ISNULL([1], 0) segmento1,
                        ISNULL([2], 0) segmento2,
                        ISNULL([3], 0) segmento3,
                        ISNULL([4], 0) segmento4,
                        ISNULL([5], 0) segmento5,
                        ISNULL([6], 0) segmento6,
                        ISNULL([7], 0) segmento7,
	                    ISNULL([8], 0) segmento8
                    FROM 
                        Intervalos
                    PIVOT (
                        SUM(CPENDIENTE) 
                        FOR Intervalo IN ([1],[2], [3], [4], [5], [6], [7],[8])
                    ) AS pvt", filter.CutOffDate, idCurrency, query, filter.Rangue[0], filter.Rangue[1], filter.Rangue[2], filter.Rangue[3], filter.Rangue[4], filter.Rangue[5], filter.Rangue[6]);

            var conn = GetConnection();
            try
            {
                // Rows are read as AnalisisCobranza. Documents with a negative CPENDIENTE pass the
                // <> 0 test and lower the sum of their bucket.
                var list = await GetList<AnalisisCobranza>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomain());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCollectionAnalysis\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        /// <summary>
        /// Lists each document with a nonzero pending balance whose model has CNATURALEZA = 0 and
        /// CUSACLIENTE = 1, within an inclusive customer code range. Each row carries the pending
        /// amount in the currency of Domain.RuntimeEnvironment.IdCurrencySystem and Days, the days
        /// from filter.CutOffDate to the due date. The ORDER BY on Days puts the most overdue (most
        /// negative) documents first. The concept and customer classification filters are optional,
        /// as are the due-date bounds.
        /// </summary>
        public async Task<List<PendingBalanceDocument>> GetDocumentsCollectionStatus(FilterCollectionIndicator filter, CancellationToken cancellationToken)
        {
            var document = new List<PendingBalanceDocument>();
            string query = string.Empty;
            // An empty classification from the helper adds no condition; otherwise the fragment
            // sits after the concept filter in the WHERE clause.
            string customer = AuxiliaryQuery.GenerateClassificationCustomer(filter.ClassificationCustomer, "c");

            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ") ";
            }

            // DateTime.MinValue and DateTime.MaxValue act as "no bound" markers: a filter left at
            // one of these values drops the matching due-date condition. So MinValue with a real
            // FinalDate returns every document due up to FinalDate.
            string initialQuery = filter.InitialDate == DateTime.MinValue ? string.Empty : string.Format("and d.CFECHAVENCIMIENTO >= CONVERT(datetime, '{0:dd/MM/yyyy}',103)", filter.InitialDate);
            string finalQuery = filter.FinalDate == DateTime.MaxValue ? string.Empty : string.Format("and d.CFECHAVENCIMIENTO <= CONVERT(datetime, '{0:dd/MM/yyyy}',103)", filter.FinalDate);

            // Interpolated rather than built with string.Format. The currency id, cut-off date and
            // fragments are placed directly, while the customer codes still pass through
            // EscapeSql. Days uses the same sign as in GetCollectionAnalysis, so a document due 5
            // days after the cut-off gives 5.
            sql = $@"SELECT d.CIDDOCUMENTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CFECHAVENCIMIENTO, d.CTOTAL,
	                (CASE WHEN D.CIDMONEDA = {Domain.RuntimeEnvironment.IdCurrencySystem} THEN CPENDIENTE ELSE(CPENDIENTE * D.CTIPOCAMBIO) END) CPENDIENTE,
	                c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL,
	                DATEDIFF(DAY, d.CFECHAVENCIMIENTO, CONVERT(datetime, '{filter.CutOffDate:dd/MM/yyyy}',103)) * -1 AS Days
                FROM admdocumentos d
                INNER JOIN admclientes c ON d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                WHERE d.CPENDIENTE <> 0
	                {query}
	                {customer}
	                and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo where CNATURALEZA = 0 and CUSACLIENTE = 1)
	                and d.CSISTORIG <> 101
	                {initialQuery}
	                {finalQuery}
                    and c.CCODIGOCLIENTE >= '{EscapeSql(filter.InitialCode)}' and c.CCODIGOCLIENTE <= '{EscapeSql(filter.FinalCode)}'
                ORDER BY Days";

            var conn = GetConnection();
            // Writes the full SQL text to standard output on every call, before the query runs.
            Console.WriteLine("Consulta de los documents: " + sql);
            try
            {
                var list = await GetList<DocumentoSaldoPendiente>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomain());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentsCollectionPreviousPeriod\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        public async Task<List<PendingBalanceDocument>> GetDocumentsCollectionPeriod(FilterCollectionIndicator filter, CancellationToken cancellationToken)
        {
            var document = new List<PendingBalanceDocument>();
            string query = string.Empty;

            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ") ";
            }

            // Same MinValue/MaxValue convention as GetDocumentsCollectionStatus. With both dates
            // at their extremes no date condition remains, and every qualifying document is read.
            string initialQuery = filter.InitialDate == DateTime.MinValue ? string.Empty : string.Format("and d.CFECHAVENCIMIENTO >= CONVERT(datetime, '{0:dd/MM/yyyy}',103)", filter.InitialDate);
            string finalQuery = filter.FinalDate == DateTime.MaxValue ? string.Empty : string.Format("and d.CFECHAVENCIMIENTO <= CONVERT(datetime, '{0:dd/MM/yyyy}',103)", filter.FinalDate);

            // initialQuery and finalQuery each start with "and" or are empty, so they can follow
            // the admDocumentosModelo subquery directly.
            sql = @"select c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL,
                    a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE,
                    d.CIDDOCUMENTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CFECHAVENCIMIENTO, d.CTOTAL, 
                    d.CPENDIENTE, d.CIDMONEDA, d.CTIPOCAMBIO
                    from admDocumentos d
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    INNER JOIN admAgentes a on d.CIDAGENTE = a.CIDAGENTE
                    where d.CSISTORIG <> 101 " + query + @"
                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                    where CNATURALEZA = 0 and CUSACLIENTE = 1)
                    " + initialQuery + @" 
                    " + finalQuery;

            var conn = GetConnection();
            Console.WriteLine("Consulta de los documents: " + sql);
            try
            {
                var list = await GetList<DocumentoSaldoPendiente>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomainCollectionPeriod());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentsCollectionPeriod\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        /// <summary>
        /// Covers documents due before InitialDate and returns one row per payment association
        /// (admAsocCargosAbonos) whose paying document is dated between InitialDate and FinalDate,
        /// with the applied amount in CIMPORTEABONO. It mirrors the Tipo 2 half of
        /// GetDocumentsStatusBalance, with customer columns added. A document with three such
        /// payments appears three times.
        /// </summary>
        public async Task<List<PendingBalanceDocument>> GetDocumentsCollectionPreviousPeriod(FilterCollectionIndicator filter, CancellationToken cancellationToken)
        {
            var document = new List<PendingBalanceDocument>();
            string query = string.Empty;

            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ") ";
            }

            // InitialDate fills both {1} (the due-date cutoff) and {2} (the start of the payment
            // range), and FinalDate fills {3}.
            sql = string.Format(@"select c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, 
                    d.CIDDOCUMENTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CFECHAVENCIMIENTO, d.CTOTAL, 
                    d.CPENDIENTE, ac.CIMPORTEABONO, d.CIDMONEDA, d.CTIPOCAMBIO
                    from admDocumentos d
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    inner join admAsocCargosAbonos ac on d.CIDDOCUMENTO = ac.CIDDOCUMENTOCARGO
                    inner join admDocumentos da on ac.CIDDOCUMENTOABONO = da.CIDDOCUMENTO
                    where d.CSISTORIG <> 101  {0}
                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                    where CNATURALEZA = 0 and CUSACLIENTE = 1)
                    and d.CFECHAVENCIMIENTO < CONVERT(datetime, '{1:dd/MM/yyyy}', 103)
                    and da.CFECHA >= CONVERT(datetime, '{2:dd/MM/yyyy}',103) 
                    and da.CFECHA <= CONVERT(datetime, '{3:dd/MM/yyyy}',103)", query, filter.InitialDate, filter.InitialDate, filter.FinalDate);

            var conn = GetConnection();
            Console.WriteLine("Consulta de los documents anteriores: " + sql);
            try
            {
                var list = await GetList<DocumentoSaldoPendiente>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomain());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentsCollectionPreviousPeriod\n" + e.Message);
            }

            return await Task.FromResult(document);
        }

        /// <summary>
        /// Extends the two-part UNION of GetDocumentsStatusBalance with customer and agent columns,
        /// an inclusive customer code range and an optional customer classification, all applied
        /// identically in both halves. Tipo 1 rows are documents due inside the range. Tipo 2 rows
        /// are payments dated inside the range on documents due before InitialDate.
        /// </summary>
        public async Task<List<PendingBalanceDocument>> GetDocumentsPeriod(FilterCustomer filter, CancellationToken cancellationToken)
        {
            var document = new List<PendingBalanceDocument>();
            string query = string.Empty;
            // The customer classification fragment is built once and placed in both halves of the
            // query.
            string customer = AuxiliaryQuery.GenerateClassificationCustomer(filter.ClassificationCustomer, "c");
            if (!string.IsNullOrEmpty(filter.IdConceptDocument))
            {
                query = " and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ") ";
            }

            // Thirteen arguments fill the placeholders. Each half gets its own copy of the concept
            // fragment, the codes and the classification ({0}-{5} for the first, {6}-{12} for the
            // second). InitialDate appears three times: as the start of the due-date range, as the
            // due-date cutoff of the second half, and as the start of its payment range.
            sql = string.Format(@"select 1 Tipo, d.CIDDOCUMENTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CFECHAVENCIMIENTO, d.CTOTAL, 
                    d.CPENDIENTE, 0 CIMPORTEABONO, d.CIDMONEDA, d.CTIPOCAMBIO, c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, 
                    c.CRAZONSOCIAL,a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE
                    from admDocumentos d
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    inner join admAgentes a on d.CIDAGENTE = a.CIDAGENTE
                    where d.CSISTORIG <> 101 {0}
                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                        where CNATURALEZA = 0 and CUSACLIENTE = 1)
                    and d.CFECHAVENCIMIENTO >= CONVERT(datetime, '{1:dd/MM/yyyy}',103) 
                    and d.CFECHAVENCIMIENTO <= CONVERT(datetime, '{2:dd/MM/yyyy}',103)
                    and c.CCODIGOCLIENTE >= '{3}' and c.CCODIGOCLIENTE <= '{4}'
                    {5}
                    union
                    select 2 Tipo, d.CIDDOCUMENTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CFECHAVENCIMIENTO, d.CTOTAL, 
                    d.CPENDIENTE, ac.CIMPORTEABONO, d.CIDMONEDA, d.CTIPOCAMBIO, c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, 
                    c.CRAZONSOCIAL, a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE
                    from admDocumentos d
                    inner join admAsocCargosAbonos ac on d.CIDDOCUMENTO = ac.CIDDOCUMENTOCARGO
                    inner join admDocumentos da on ac.CIDDOCUMENTOABONO = da.CIDDOCUMENTO
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    inner join admAgentes a on d.CIDAGENTE = a.CIDAGENTE
                    where d.CSISTORIG <> 101 {6}
                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                        where CNATURALEZA = 0 and CUSACLIENTE = 1)
                    and d.CFECHAVENCIMIENTO < CONVERT(datetime, '{7:dd/MM/yyyy}',103)
                    and da.CFECHA >= CONVERT(datetime, '{8:dd/MM/yyyy}',103) 
                    and da.CFECHA <= CONVERT(datetime, '{9:dd/MM/yyyy}',103)
                    and c.CCODIGOCLIENTE >= '{10}' and c.CCODIGOCLIENTE <= '{11}'
                    {12}", query, filter.InitialDate, filter.FinalDate, EscapeSql(filter.InitialCode),
                        EscapeSql(filter.FinalCode), customer, query, filter.InitialDate, filter.InitialDate,
                        filter.FinalDate, EscapeSql(filter.InitialCode), EscapeSql(filter.FinalCode), customer);

            var conn = GetConnection();
            try
            {
                var list = await GetList<DocumentoSaldoPendiente>(sql, conn, cancellationToken);
                if (list != null)
                    document = list.ConvertAll(x => x.ToDomain());
            }

            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentsStatusBalance\n" + e.Message);
            }

            return await Task.FromResult(document);
        }
    }
}
