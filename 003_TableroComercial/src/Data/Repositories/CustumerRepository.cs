/*
 * Looks up customers and providers in admClientes for search boxes, and builds top-ten customer
 * rankings from admDocumentos and admMovimientos. The ISearchRepository members are entry points
 * for a generic search component. They unpack the customer type from modifiersData and forward to
 * FirstCustomer, LastCustomer and GetCustomerEnumerableSearch, so browsing and text search share
 * one query shape. The browse and text-search queries skip the row with CIDCLIENTEPROVEEDOR 0 and
 * rows whose CTIPOCLIENTE equals the given type, and order by customer code. Each method writes
 * its query into the inherited sql field; on an exception it logs the query and message through
 * json.GuardarError and returns an empty or default result.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Converters;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Components.SearchAproximation;

#endregion

namespace Tablero_Comercial.Data.Repositories
{
    /// <summary>
    /// Clase que implementa la interface ICustumeRepository
    /// </summary>
    internal class CustumerRepository : RepositoryBase, ICustumerRepository, ISearchRepository
    {
        #region ICustumersRepository

        /// <summary>
        /// Returns null when no row has this id or when the query throws; otherwise the matching
        /// row is mapped to Search.
        /// </summary>
        Task<Search> ISearchRepository.GetElementById(int identifier)
        {
            Search customer = null;

            sql = string.Format(
                @"select CIDCLIENTEPROVEEDOR, CCODIGOCLIENTE, CRAZONSOCIAL 
                    from admClientes 
                    where CIDCLIENTEPROVEEDOR = {0}
                    order by CCODIGOCLIENTE",
                identifier);

            SqlConnection connection = GetConnection();

            try
            {
                AdmCliente client = Get<AdmCliente>(sql, connection);
                if (client != null)
                {
                    customer = client.ToSearch();
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("ThrowIn:" + GetType().Name + ".GetElementById\n" + ex.Message);
            }

            return Task.FromResult(customer);
        }

        /// <summary>
        /// modifiersData must hold a TypeCustomerProvider as its first item; an empty array or a
        /// value that cannot be unboxed as that enum throws here, outside any try, straight to the
        /// caller.
        /// </summary>
        Task<Search> ISearchRepository.GetFirstElement(params object[] modifiersData)
        {
            var ta = (TypeCustomerProvider)modifiersData[0];
            return FirstCustomer(ta);
        }

        /// <summary>
        /// Same unpacking rule as GetFirstElement.
        /// </summary>
        Task<Search> ISearchRepository.GetLastElement(params object[] modifiersData)
        {
            var ta = (TypeCustomerProvider)modifiersData[0];
            return LastCustomer(ta);
        }

        /// <summary>
        /// The search text and cancellation token pass through unchanged to
        /// GetCustomerEnumerableSearch.
        /// </summary>
        IEnumerable<Search> ISearchRepository.GetElementsSearch(string searchKeyString, CancellationToken cancellationToken, params object[] modifiersData)
        {
            var ta = (TypeCustomerProvider)modifiersData[0];
            return GetCustomerEnumerableSearch(searchKeyString, cancellationToken, ta);
        }

        /// <summary>
        /// Retorna el primer cliente para buscadores
        /// </summary>
        public Task<Search> FirstCustomer(TypeCustomerProvider type = TypeCustomerProvider.Custumer)
        {
            Search items = new Search();

            // CTIPOCLIENTE <> type keeps rows whose type differs from the numeric value of type,
            // so with the default argument rows of the Custumer type are left out. Top 1 with
            // ascending code gives the first customer.
            sql = string.Format(@"select top 1 CIDCLIENTEPROVEEDOR, CCODIGOCLIENTE, CRAZONSOCIAL from admClientes 
                    where CIDCLIENTEPROVEEDOR > 0 and CTIPOCLIENTE <> {0}
                    order by CCODIGOCLIENTE", (ushort)type);

            SqlConnection connection = GetConnection();

            try
            {
                // If the query throws, the caller gets the new, empty Search created above rather
                // than null.
                items = Get<AdmCliente>(sql, connection).ToSearch();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("FirstCustomer\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        /// <summary>
        /// Retorna el ultimo cliente para buscadores
        /// </summary>
        public Task<Search> LastCustomer(TypeCustomerProvider type = TypeCustomerProvider.Custumer)
        {
            Search items = new Search();

            // Same filter as FirstCustomer, but descending order makes top 1 the customer with the
            // highest code.
            sql = string.Format(@"select top 1 CIDCLIENTEPROVEEDOR, CCODIGOCLIENTE, CRAZONSOCIAL from admClientes 
                    where CIDCLIENTEPROVEEDOR > 0 and CTIPOCLIENTE <> {0}
                    order by CCODIGOCLIENTE desc", (ushort)type);

            SqlConnection connection = GetConnection();

            try
            {
                items = Get<AdmCliente>(sql, connection).ToSearch();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("LastCustomer\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        /// <summary>
        /// Realiza la búsqueda de un cliente por medio de un filtro.
        /// El filtro puede contener el código o la razón social del cliente
        /// </summary>
        /// <param name="filter">Elemento que se usará como filtro.</param>
        /// <returns>Una lista de clientes con los resultados.</returns>
        public Task<List<Custumer>> GetCustomersFilter(string filter, TypeCustomerProvider type = TypeCustomerProvider.Custumer)
        {
            List<Custumer> items = new List<Custumer>();

            // Doubling each single quote keeps the filter inside the quoted like pattern, so
            // O'Brien is searched as '%O''Brien%'. A null filter stays null, and string.Format
            // writes null as empty text, giving '%%', which matches every remaining row. The % and
            // _ characters in the filter still act as like wildcards.
            string safeFilter = filter?.Replace("'", "''");

            // The same text is matched against code or business name; top 50 caps the result,
            // ordered by code.
            sql = string.Format(
                @"select top 50 CIDCLIENTEPROVEEDOR, CCODIGOCLIENTE, CRAZONSOCIAL 
                    from admClientes 
                    where (CCODIGOCLIENTE like '%{0}%' or CRAZONSOCIAL like '%{1}%')
                    and CIDCLIENTEPROVEEDOR > 0 and CTIPOCLIENTE <> {2}
                    order by CCODIGOCLIENTE", safeFilter, safeFilter, (ushort)type);

            SqlConnection connection = GetConnection();

            try
            {
                List<AdmCliente> clientes = GetList<AdmCliente>(sql, connection);
                if (clientes != null)
                {
                    items = clientes.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCustomersFilter\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        /// <summary>
        /// Realiza la búsqueda de un cliente por medio de un filtro.
        /// El filtro puede contener el código o la razón social del cliente
        /// </summary>
        /// <param name="filter">Elemento que se usará como filtro.</param>
        /// <returns>Una lista con los datos de búsqueda de los clientes encontrados.</returns>
        public Task<List<Search>> GetCustomersSearch(string filter, TypeCustomerProvider type = TypeCustomerProvider.Custumer)
        {
            List<Search> items = new List<Search>();

            string safeFilter = filter?.Replace("'", "''");

            // Same query as GetCustomersFilter without the top 50 cap, so every matching row is
            // returned.
            sql = string.Format(
                @"select CIDCLIENTEPROVEEDOR, CCODIGOCLIENTE, CRAZONSOCIAL 
                    from admClientes 
                    where (CCODIGOCLIENTE like '%{0}%' or CRAZONSOCIAL like '%{1}%')
                    and CIDCLIENTEPROVEEDOR > 0 and CTIPOCLIENTE <> {2}
                    order by CCODIGOCLIENTE", safeFilter, safeFilter, (ushort)type);

            SqlConnection connection = GetConnection();

            try
            {
                List<AdmCliente> clientes = GetList<AdmCliente>(sql, connection);
                if (clientes != null)
                {
                    items = clientes.ConvertAll(x => x.ToSearch());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCustomersSearch\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        /// <summary>
        /// Realiza la búsqueda de un cliente por medio de un filtro.
        /// El filtro puede contener el código o la razón social del cliente
        /// </summary>
        /// <param name="filter">Elemento que se usará como filtro.</param>
        /// <returns>Los datos de búsqueda de los clientes encontrados.</returns>
        public IEnumerable<Search> GetCustomerEnumerableSearch(string filter, CancellationToken cancellationToken, TypeCustomerProvider type = TypeCustomerProvider.Custumer)
        {
            string safeFilter = filter?.Replace("'", "''");

            // Same filter as GetCustomersFilter, capped at 500 rows.
            sql = string.Format(
                @"select top 500 CIDCLIENTEPROVEEDOR, CCODIGOCLIENTE, CRAZONSOCIAL 
                    from admClientes 
                    where (CCODIGOCLIENTE like '%{0}%' or CRAZONSOCIAL like '%{1}%')
                    and CIDCLIENTEPROVEEDOR > 0 and CTIPOCLIENTE <> {2}
                    order by CCODIGOCLIENTE", safeFilter, safeFilter, (ushort)type);

            SqlConnection connection = GetConnection();

            try
            {
                // The query runs on the connection from GetConnectionBaseRepository, with
                // cancellationToken passed along, and a null sequence becomes an empty list.
                // Select is deferred, so ToSearch runs as the caller enumerates.
                return GetEnumerableFromList<AdmCliente>(sql, GetConnectionBaseRepository(), cancellationToken)?.Select(x => x.ToSearch()) ?? new List<Search>();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCustomersSearch\n" + ex.Message);
            }

            // Reached only after an exception; the caller gets an empty list.
            return new List<Search>();
        }

        /// <summary>
        /// Busca los datos de un cliente por medio de su Id
        /// </summary>
        /// <param name="Id">Código del cliente</param>
        /// <returns>Returna los datos de busqueda del cliente</returns>
        public Task<List<Search>> GetCustomerSearchById(int Id)
        {
            List<Search> items = new List<Search>();

            // Unlike the browse queries this one has no type or id 0 filter; the result is empty
            // when nothing matches or the query throws.
            sql = string.Format(
                @"select CIDCLIENTEPROVEEDOR, CCODIGOCLIENTE, CRAZONSOCIAL 
                    from admClientes 
                    where CIDCLIENTEPROVEEDOR = {0}
                    order by CCODIGOCLIENTE", Id);

            SqlConnection connection = GetConnection();

            try
            {
                List<AdmCliente> clientes = GetList<AdmCliente>(sql, connection);
                if (clientes != null)
                {
                    items = clientes.ConvertAll(x => x.ToSearch());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCustomerSearchById\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        /// <summary>
        /// Recupera el top 10 de los cliente con sus ventas
        /// </summary>
        public async Task<List<AgentOrCustumer>> GetTopCustomer(FilterReport filter, CancellationToken cancellationToken)
        {
            List<AgentOrCustumer> custumers = new List<AgentOrCustumer>();

            // Builds the summed amount column, named CNETO so that both the order by and the row
            // mapping use it. Rows with CAFECTAEXISTENCIA = 2 add and all others subtract. With
            // discounts included, a line of CNETO 100 and discounts 10, 5 and 0 counts 85 or -85;
            // without them it counts 100 or -100.
            string cambio = filter.IsItIncludeDiscounts ? @"sum(iif(m.CAFECTAEXISTENCIA = 2,(m.CNETO - m.CDESCUENTO1- m.CDESCUENTO2- m.CDESCUENTO3), 
                    (-m.CNETO + m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3))) CNETO " : "sum(iif(m.CAFECTAEXISTENCIA = 2,m.CNETO, -m.cneto)) CNETO  ";

            // The concept filter is added only when IdConceptDocument has text, and ToIdList keeps
            // only its integer parts, so "7,a,9" becomes and d.CIDCONCEPTODOCUMENTO in (7,9).
            string conceptos = string.IsNullOrEmpty(filter.IdConceptDocument) ? "" : "and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ")";

            // Dates are written day/month/year to match SQL Server style 103 in CONVERT, and both
            // bounds are inclusive. Only documents not cancelled and movements with pending units
            // above zero count; sums are grouped per customer and the ten largest are kept.
            // ModelDocument goes through ToIdList; if none of it parses, the in () list cannot run
            // and the method returns the empty list from the catch.
            sql = string.Format(
                @"select top 10 c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL,
                    {0}
                    from admClientes c
                    inner join admdocumentos d on c.CIDCLIENTEPROVEEDOR = d.CIDCLIENTEPROVEEDOR
                    inner join admMovimientos m on d.CIDDOCUMENTO = m.CIDDOCUMENTO
                    where d.CFECHA >= CONVERT(date, '{1:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{2:dd/MM/yyyy}',103)
                    {3}
                    and d.CIDDOCUMENTODE in ({4})
                    and d.CCANCELADO = 0 and m.CUNIDADESPENDIENTES > 0
                    group by c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL
                    order by CNETO desc", cambio, filter.InitialDate, filter.FinalDate, conceptos, ToIdList(filter.ModelDocument));

            SqlConnection connection = GetConnection();

            try
            {
                // An exception from this await, such as an OperationCanceledException if
                // cancellation raises one, is caught below, logged, and turns into the empty list.
                List<AdmCliente> list = await GetList<AdmCliente>(sql, connection, cancellationToken);

                if (list != null)
                {
                    // ToItemTop maps the amount column; the units variant uses ToItemTopUnits
                    // instead.
                    custumers = list.ConvertAll(x => x.ToItemTop());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetTopCustomer\n" + ex.Message);
            }

            return await Task.FromResult(custumers);
        }

        /// <summary>
        /// Recupera el top 10 de los cliente con sus ventas en unidades
        /// </summary>
        public async Task<List<AgentOrCustumer>> GetTopCustomerUnits(FilterReport filter, CancellationToken cancellationToken)
        {
            List<AgentOrCustumer> custumers = new List<AgentOrCustumer>();

            string conceptos = string.IsNullOrEmpty(filter.IdConceptDocument) ? "" : "and d.CIDCONCEPTODOCUMENTO in (" + ToIdList(filter.IdConceptDocument) + ")";

            // Same ranking as GetTopCustomer but summing units: a movement of 5 units counts +5
            // when CAFECTAEXISTENCIA = 2 and -5 otherwise, with no discount option.
            sql = string.Format(
                @"select top 10 c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL,
                    sum(iif(m.CAFECTAEXISTENCIA = 2,m.CUNIDADES, -m.CUNIDADES)) CNETO
                    from admClientes c
                    inner join admdocumentos d on c.CIDCLIENTEPROVEEDOR = d.CIDCLIENTEPROVEEDOR
                    inner join admMovimientos m on d.CIDDOCUMENTO = m.CIDDOCUMENTO
                    where d.CFECHA >= CONVERT(date, '{0:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{1:dd/MM/yyyy}',103)
                    {2}
                    and d.CIDDOCUMENTODE in ({3})
                    and d.CCANCELADO = 0 and m.CUNIDADESPENDIENTES > 0
                    group by c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL
                    order by CNETO desc", filter.InitialDate, filter.FinalDate, conceptos, ToIdList(filter.ModelDocument));

            SqlConnection connection = GetConnection();

            try
            {
                List<AdmCliente> list = await GetList<AdmCliente>(sql, connection, cancellationToken);

                if (list != null)
                {
                    custumers = list.ConvertAll(x => x.ToItemTopUnits());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetTopCustomerUnits\n" + ex.Message);
            }

            return await Task.FromResult(custumers);
        }

        #endregion ICustumersRepository

        /// <summary>
        /// Same helper as in ConceptRepository: keeps only the comma-separated parts that parse as
        /// integers, so " 3, x,-5 " gives "3,-5", and returns empty text when none parse.
        /// </summary>
        private static string ToIdList(object value)
        {
            return string.Join(",", Convert.ToString(value, CultureInfo.InvariantCulture)
                .Split(',')
                .Select(x => int.TryParse(x.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) ? (int?)id : null)
                .Where(x => x.HasValue)
                .Select(x => x.Value));
        }
    }
}
