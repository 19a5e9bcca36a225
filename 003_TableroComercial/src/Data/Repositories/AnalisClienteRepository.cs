/*
 * Reads and writes the customer credit analysis kept in BI_AnalisCliente_CSI, alongside the
 * customer and document tables in adm*. Every method builds its SQL text into the inherited sql
 * field, opens a connection from the base class, and maps the returned rows to domain objects.
 * Errors are never rethrown: the SQL and the message are logged, and the method returns its
 * default value, which is false, an empty object or list, or DateTime(1,1,1). Results are computed
 * synchronously and wrapped with Task.FromResult. The only awaited call is the insert.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Querys;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Database.BI;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;

namespace Tablero_Comercial.Data.Repositories
{
    class AnalisClienteRepository : RepositoryBase, IAnalisClienteRepository
    {
        public async Task<bool> InsertCustomer(CustomerAnalysis customer)
        {
            // Upsert keyed on IdCliente. The INSERT is positional, so its values must follow the
            // table's column order. Dates are written as dd/MM/yyyy and read back with CONVERT
            // style 103, which is also day-first. For example, 5 March 2024 becomes '05/03/2024'
            // and is read back as the same day.
            sql = String.Format(@"if not exists (select * from BI_AnalisCliente_CSI where IdCliente = {0})
                    INSERT INTO BI_AnalisCliente_CSI VALUES
                    ({1},{2},GETDATE(),{3},
                    {4},{5},{6},
                    {7},CONVERT(date,'{8:dd/MM/yyyy}',103))
                    else 
                    UPDATE BI_AnalisCliente_CSI
                       SET CPCliente = {9}
                          ,UltimaActualizacion = GETDATE()
                          ,VentasTotales = {10}
                          ,PagoTiempoImport = {11}
                          ,PagoTiempDias = {12}
                          ,PagoMoratorioImport = {13}
                          ,PagoMoratorioDias = {14}
                          ,AnalizarDesde = CONVERT(date,'{15:dd/MM/yyyy}',103)
                     WHERE IdCliente = {16}", customer.IdCustomer, customer.IdCustomer, customer.CPCustomer, customer.TotalSales, customer.PaymentTimeAmount, customer.PaymentTimeDay, customer.DelayPaymentAmount, customer.DelayPaymentDay, customer.AnalyzeFrom, customer.CPCustomer, customer.TotalSales, customer.PaymentTimeAmount, customer.PaymentTimeDay, customer.DelayPaymentAmount, customer.DelayPaymentDay, customer.AnalyzeFrom, customer.IdCustomer);

            SqlConnection conn = GetConnection();
            bool resul = false;

            try
            {
                // ExecuteQuery's boolean becomes the result. If it throws, resul stays false.
                resul = await ExecuteQuery(sql, conn, "InsertCustomer");
            }
            catch (Exception e)
            {
                // The full SQL text is logged before the method name and message, so the failing
                // statement can be rerun by hand.
                json.GuardarError(sql);
                json.GuardarError("InsertCustomer\n" + e.Message);
            }

            return await Task.FromResult(resul);
        }

        public Task<CustomerAnalysis> GetCustomerAnalysisBy(int id)
        {
            // Returned unchanged, with default values, when the query finds no customer or throws.
            var customer = new CustomerAnalysis();

            // A left join from admClientes returns customers that have no analysis row yet. Their
            // amounts come back as 0. Their empty-string dates come back as SQL Server's base
            // date, 1900-01-01.
            sql = String.Format(@"select c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, c.CDIASCREDITOCLIENTE, 
                    c.CLIMITECREDITOCLIENTE, ISNULL(a.CPCliente,0) CPCliente, 
                    ISNULL(a.UltimaActualizacion,'') UltimaActualizacion, ISNULL(a.AnalizarDesde,'') AnalizarDesde, 
                    ISNULL(a.VentasTotales,0) VentasTotales, ISNULL(a.PagoTiempoImport,0) PagoTiempoImport, 
                    ISNULL(a.PagoMoratorioImport,0) PagoMoratorioImport, ISNULL(a.PagoTiempDias,0) PagoTiempDias, 
                    ISNULL(a.PagoMoratorioDias,0) PagoMoratorioDias
                    from admClientes c
                    left join BI_AnalisCliente_CSI a on c.CIDCLIENTEPROVEEDOR = a.IdCliente
                    where c.CIDCLIENTEPROVEEDOR =  {0}", id);
                
            SqlConnection conn = GetConnection();

            try
            {
                var model = Get<AnalisCliente>(sql, conn);

                if (model != null)
                {
                    customer = model.ToDomain();
                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCustomerAnalysis\n" + e.Message);
            }

            return Task.FromResult(customer);
        }

        public Task<List<CustomerAnalysis>> GetCustomerAnalysis(FilterCustomer filter)
        {
            // Unless inactive customers are requested, only rows with CESTATUS = 1 are kept.
            var actives = filter.IncludeInactive ? string.Empty : " and CESTATUS = 1 ";
            var classificationCustomer = AuxiliaryQuery.GenerateClassificationCustomer(filter.ClassificationCustomer, "c");
            // Single quotes are doubled so that a code containing an apostrophe stays inside its
            // SQL literal. A null code becomes an empty string.
            var initialCode = (filter.InitialCode ?? string.Empty).Replace("'", "''");
            var finalCode = (filter.FinalCode ?? string.Empty).Replace("'", "''");

            var list = new List<CustomerAnalysis>();

            // The code range is inclusive at both ends and compares text, so 'C10' sorts before
            // 'C2'. The classification fragment is appended as-is after the status condition.
            sql = @"select c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL, c.CDIASCREDITOCLIENTE, 
                    c.CLIMITECREDITOCLIENTE, ISNULL(a.CPCliente,0) CPCliente, 
                    ISNULL(a.UltimaActualizacion,'') UltimaActualizacion, ISNULL(a.AnalizarDesde,'') AnalizarDesde, 
                    ISNULL(a.VentasTotales,0) VentasTotales, ISNULL(a.PagoTiempoImport,0) PagoTiempoImport, 
                    ISNULL(a.PagoMoratorioImport,0) PagoMoratorioImport, ISNULL(a.PagoTiempDias,0) PagoTiempDias, 
                    ISNULL(a.PagoMoratorioDias,0) PagoMoratorioDias
                    from admClientes c
                    left join BI_AnalisCliente_CSI a on c.CIDCLIENTEPROVEEDOR = a.IdCliente
                    where c.CCODIGOCLIENTE >= '" + initialCode + @"' and c.CCODIGOCLIENTE <= '" + finalCode + @"' 
                    " + actives + " " + classificationCustomer;
            
            SqlConnection conn = GetConnection();

            try
            {
                var models = GetList<AnalisCliente>(sql, conn);

                if (models != null)
                {
                    list = models.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCustomerAnalysis\n" + e.Message);
            }

            return Task.FromResult(list);
        }

        public Task<List<DocumentComercial>> GetPendingClientDocuments(int id)
        {
            var list = new List<DocumentComercial>();
            // Lists the customer's documents that still have a balance. It only keeps document
            // types whose model has CNATURALEZA = 0 and CUSACLIENTE = 1. Abono is what has been
            // paid, and AbonoPorcentaje is that amount as a fraction. For example, a total of 1000
            // with 250 pending gives an Abono of 750 and an AbonoPorcentaje of 0.75.
            sql = String.Format(@"select CIDDOCUMENTO, CSERIEDOCUMENTO, CFECHA, CFOLIO, CFECHAVENCIMIENTO, CTOTAL, CPENDIENTE, 
                    (CTOTAL - CPENDIENTE) Abono, (CTOTAL - CPENDIENTE)/CTOTAL AbonoPorcentaje
                    from admDocumentos 
                    where CIDCLIENTEPROVEEDOR = {0}
                    and CPENDIENTE > 0 and CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                        where CNATURALEZA = 0 and CUSACLIENTE = 1) and CSISTORIG <> 101 ", id);

            SqlConnection conn = GetConnection();
            
            try
            {
                var models = GetList<AdmDocumento>(sql, conn);

                if (models != null)
                {
                    list = models.ConvertAll(x => x.ToDocumentComercial());
                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetPendingClientDocuments\n" + e.Message);
            }

            return Task.FromResult(list);
        }

        public Task<List<DocumentComercial>> GetCustomerDocument(int id)
        {
            var list = new List<DocumentComercial>();
            // Each outer apply returns one summed row per document. The first holds payments dated
            // before the due date (AbonoTiempo). The second holds payments on or after the due
            // date (AbonoVencido). For example, with a due date of the 10th, a payment on the 9th
            // counts as on time and a payment on the 10th counts as late. The outer sum with
            // ISNULL turns "no payments" into 0.
            sql = String.Format(@"select d.CIDDOCUMENTO, d.CIDDOCUMENTODE, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, 
                    d.CFECHAVENCIMIENTO, d.CMETODOPAG, d.CTOTAL, d.CPENDIENTE, sum(ISNULL(ac.CIMPORTEABONO,0)) AbonoTiempo, 
                    sum(ISNULL(ad.CIMPORTEABONO,0)) AbonoVencido
                    from admDocumentos d
                    outer apply (select sum(a.CIMPORTEABONO) CIMPORTEABONO from admAsocCargosAbonos a where d.CIDDOCUMENTO = a.CIDDOCUMENTOCARGO 
                        and a.CFECHAABONOCARGO < d.CFECHAVENCIMIENTO) ac
                    outer apply (select sum(a.CIMPORTEABONO) CIMPORTEABONO from admAsocCargosAbonos a where d.CIDDOCUMENTO = a.CIDDOCUMENTOCARGO 
                        and a.CFECHAABONOCARGO >= d.CFECHAVENCIMIENTO) ad
                    where d.CIDCLIENTEPROVEEDOR = {0}
                    and d.CNATURALEZA = 0 and d.CSISTORIG <> 101
                    group by d.CIDDOCUMENTO, d.CIDDOCUMENTODE, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CFECHAVENCIMIENTO, 
                    d.CMETODOPAG, d.CTOTAL, d.CPENDIENTE", id);

            SqlConnection conn = GetConnection();

            try
            {
                var models = GetList<AdmDocumento>(sql, conn);

                if (models != null)
                {
                    list = models.ConvertAll(x => x.ToDocumentComercial());
                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCustomerDocument\n" + e.Message);
            }

            return Task.FromResult(list);
        }

        public Task<DateTime> GetCustomerFirsDocument(int id)
        {
            // Sentinel value returned when the query throws.
            DateTime date = new DateTime(1,1,1);
            // Picks the customer's earliest document date. Documents on the same date are ordered
            // by id.
            sql = String.Format(@"select top 1 d.CFECHA
                    from admDocumentos d
                    where CIDCLIENTEPROVEEDOR = {0}
                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                        where CNATURALEZA = 0 and CUSACLIENTE = 1)
                    order by CFECHA, CIDDOCUMENTO", id);

            SqlConnection conn = GetConnection();

            try
            {
                var res = GetDate(sql, conn);

                date = res;
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCustomerFirsDocument\n" + e.Message);
            }

            return Task.FromResult(date);
        }

        public Task<List<DocumentAnalysis>> GetDocumentAnalyzeCustomer(int id, DateTime initialDate, string idConcepts)
        {
            // Only digits and commas are kept, so the list can be placed directly in the IN
            // clause. For example, "3, 7;x" becomes "3,7". A null or empty list adds no concept
            // filter.
            var safeConcepts = String.IsNullOrEmpty(idConcepts) ? string.Empty : new string(idConcepts.Where(ch => char.IsDigit(ch) || ch == ',').ToArray());
            var concepts = String.IsNullOrEmpty(idConcepts) ? string.Empty : " and d.CIDCONCEPTODOCUMENTO in (" + safeConcepts + ")";
            var list = new List<DocumentAnalysis>();
            // The left join to admAsocCargosAbonos gives one row per payment applied to each
            // document. A document with no payments still appears once, with Abono 0. Ordering by
            // document id keeps all rows of one document together.
            sql = String.Format(@"select d.CIDDOCUMENTO, d.CFECHA, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHAVENCIMIENTO, d.CTOTAL, d.CPENDIENTE, 
                    ISNULL(ac.CIMPORTEABONO,0) Abono, ISNULL(da.CFECHA,'') FechaAbono
                    from admDocumentos d
                    left join admAsocCargosAbonos ac on d.CIDDOCUMENTO = ac.CIDDOCUMENTOCARGO
                    left join admDocumentos da on ac.CIDDOCUMENTOABONO = da.CIDDOCUMENTO
                    where d.CIDCLIENTEPROVEEDOR = {0}
                    and d.CFECHA >= CONVERT(datetime, '{1:dd/MM/yyyy}',103)
                    and d.CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                        where CNATURALEZA = 0 and CUSACLIENTE = 1) {2}
                    order by d.CIDDOCUMENTO", id, initialDate, concepts);

            SqlConnection conn = GetConnection();

            try
            {
                var models = GetList<DocumentosAnalisis>(sql, conn);

                if (models != null)
                {
                    list = models.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentAnalyzeCustomer\n" + e.Message);
            }

            return Task.FromResult(list);
        }
    }
}
