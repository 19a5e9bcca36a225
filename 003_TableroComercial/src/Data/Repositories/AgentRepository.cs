/*
 * Looks up agents in admAgentes for a search component and builds top-10 agent rankings over
 * document movements. The ISearchRepository members are explicit implementations that forward to
 * the public first, last and text-search methods and ignore modifiersData; GetElementById runs its
 * own query. Every query keeps only CTIPOAGENTE 0 through 3, is built as text in the inherited sql
 * member and runs on a RepositoryBase connection. On failure the SQL and the message go to
 * json.GuardarError, and the method falls back to an empty or null result. The ranking methods use
 * ToIdList to turn comma-separated id strings into numeric lists before placing them in in
 * clauses.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.UI.Components.SearchAproximation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Tablero_Comercial.Data.Repositories
{
    internal class AgentRepository : RepositoryBase, IAgentRepository, ISearchRepository
    {
        /// <summary>
        /// Returns null when no agent matches the id or when the query throws. GetFirsAgent and
        /// GetLastAgent instead fall back to an empty Search.
        /// </summary>
        Task<Search> ISearchRepository.GetElementById(int identifier)
        {
            Search element = null;
            sql = $@"select top 1 CIDAGENTE, CCODIGOAGENTE, CNOMBREAGENTE
                    from admAgentes
                    where CIDAGENTE = {identifier} and CTIPOAGENTE in (0,1,2,3)
                    order by CCODIGOAGENTE";
            var connection = GetConnection();
            try
            {
                AdmAgente data = Get<AdmAgente>(sql, connection);
                if (data != null)
                {
                    element = data.ToDomain();
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"ThrowIn:{GetType().Name}.GetElementById\n{ex.Message}");
            }

            return Task.FromResult(element);
        }

        Task<Search> ISearchRepository.GetFirstElement(params object[] modifiersData) => GetFirsAgent();

        Task<Search> ISearchRepository.GetLastElement(params object[] modifiersData) => GetLastAgent();

        IEnumerable<Search> ISearchRepository.GetElementsSearch(string searchKeyString, CancellationToken cancellationToken, params object[] modifiersData)
        {
            return GetAgentEnumerableSearch(searchKeyString, cancellationToken);
        }

        /// <summary>
        /// "First" is the agent with the lowest CCODIGOAGENTE in text order, and the code is
        /// trimmed in the select. If the query throws, the empty Search created here is returned.
        /// </summary>
        public Task<Search> GetFirsAgent()
        {
            Search element = new Search();
            sql = $@"select top 1 CIDAGENTE, TRIM(CCODIGOAGENTE) CCODIGOAGENTE, CNOMBREAGENTE
                    from admAgentes
                    where CTIPOAGENTE in (0,1,2,3)
                    order by CCODIGOAGENTE";
            var connection = GetConnection();
            try
            {
                AdmAgente article = Get<AdmAgente>(sql, connection);
                element = article.ToDomain();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetFirsAgent\n{ex.Message}");
            }

            return Task.FromResult(element);
        }

        public Task<Search> GetLastAgent()
        {
            Search element = new Search();
            // Descending order makes top 1 pick the highest code, the counterpart of GetFirsAgent.
            sql = $@"select top 1 CIDAGENTE, CCODIGOAGENTE, CNOMBREAGENTE
                    from admAgentes
                    where CTIPOAGENTE in (0,1,2,3)
                    order by CCODIGOAGENTE desc";
            var connection = GetConnection();
            try
            {
                AdmAgente article = Get<AdmAgente>(sql, connection);
                element = article.ToDomain();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetLastAgent\n{ex.Message}");
            }

            return Task.FromResult(element);
        }

        public Task<List<Search>> GetAgentSearch(string search)
        {
            List<Search> agent = new List<Search>();
            // Doubling quotes keeps the text inside the SQL literal, e.g. O'Neil becomes O''Neil.
            // A null search interpolates as empty text, so the pattern becomes '%%' and matches
            // every agent of the allowed types.
            var searchText = search?.Replace("'", "''");
            // The text can match anywhere in either the code or the name.
            sql = $@"select CIDAGENTE, TRIM(CCODIGOAGENTE) CCODIGOAGENTE, CNOMBREAGENTE
                    from admAgentes
                    where  CTIPOAGENTE in (0,1,2,3)
                    and (CCODIGOAGENTE like '%{searchText}%' or CNOMBREAGENTE like '%{searchText}%')
                    order by CCODIGOAGENTE";
            var connection = GetConnection();
            try
            {
                List<AdmAgente> items = GetList<AdmAgente>(sql, connection);
                if (items != null)
                {
                    agent = items.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetAgentSearch\n{ex.Message}");
            }

            return Task.FromResult(agent);
        }

        public IEnumerable<Search> GetAgentEnumerableSearch(string search, CancellationToken cancellationToken)
        {
            var searchText = search?.Replace("'", "''");
            // Same filter as GetAgentSearch, but the results are capped at 500 rows.
            sql = $@"select top 500 CIDAGENTE, TRIM(CCODIGOAGENTE) CCODIGOAGENTE, CNOMBREAGENTE
                    from admAgentes
                    where  CTIPOAGENTE in (0,1,2,3)
                    and (CCODIGOAGENTE like '%{searchText}%' or CNOMBREAGENTE like '%{searchText}%')
                    order by CCODIGOAGENTE";
            var connection = GetConnection();
            try
            {
                var items = GetEnumerableFromList<AdmAgente>(sql, GetConnectionBaseRepository(), cancellationToken);
                return items?.Select(x => x.ToDomain()) ?? (IEnumerable<Search>)new List<Search>();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetAgentSearch\n{ex.Message}");
            }

            return new List<Search>();
        }

        public Task<List<Search>> GetAgentSearchById(int search)
        {
            List<Search> agent = new List<Search>();
            sql = $@"select CIDAGENTE, CCODIGOAGENTE, CNOMBREAGENTE
                    from admAgentes
                    where CIDAGENTE = {search} and CTIPOAGENTE in (0,1,2,3)
                    order by CCODIGOAGENTE";
            var connection = GetConnection();
            try
            {
                List<AdmAgente> items = GetList<AdmAgente>(sql, connection);
                if (items != null)
                {
                    agent = items.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetAgentSearchById\n{ex.Message}");
            }

            return Task.FromResult(agent);
        }

        public async Task<List<AgentOrCustumer>> GetTopAgent(FilterReport filter, CancellationToken cancellationToken)
        {
            List<AgentOrCustumer> agent = new List<AgentOrCustumer>();
            // With discounts, each movement counts as CNETO minus its three discounts, e.g. 100 -
            // 10 - 5 - 0 = 85. Movements whose CAFECTAEXISTENCIA is 2 add that amount, and all
            // others subtract it, giving -85. Without discounts, only CNETO is signed the same
            // way.
            string include = filter.IsItIncludeDiscounts ?
                "sum(iif(m.CAFECTAEXISTENCIA = 2,(m.CNETO - m.CDESCUENTO1- m.CDESCUENTO2- m.CDESCUENTO3), " +
                "(-m.CNETO + m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3))) CNETO " :
                "sum(iif(m.CAFECTAEXISTENCIA = 2,m.CNETO, -m.cneto)) CNETO  ";
            // With no concept ids, no concept filter is added. Otherwise only the numeric entries
            // that survive ToIdList are used.
            string conceptDsc = string.IsNullOrEmpty(filter.IdConceptDocument) ? "" : $"and d.CIDCONCEPTODOCUMENTO in ({ToIdList(filter.IdConceptDocument)})";
            // Dates are written as day/month/year and read back with style 103 (dd/mm/yyyy), so
            // both sides agree on field order. Only uncancelled documents and movements with
            // pending units count. Rows are grouped per agent, and the ten highest signed sums are
            // kept.
            sql = $@"select top 10 a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE, 
                    {include}
                    from admagentes a
                    inner join admdocumentos d on a.CIDAGENTE = d.CIDAGENTE
                    inner join admMovimientos m on d.CIDDOCUMENTO = m.CIDDOCUMENTO
                    where d.CFECHA >= CONVERT(date, '{filter.InitialDate:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{filter.FinalDate:dd/MM/yyyy}',103)
                    {conceptDsc}
                    and d.CIDDOCUMENTODE in ({ToIdList(filter.ModelDocument)})
                    and d.CCANCELADO = 0 and m.CUNIDADESPENDIENTES > 0
                    group by a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE
                    order by CNETO desc";
            var connection = GetConnection();
            try
            {
                // The token is passed to GetList. Any exception it raises, including one caused by
                // cancellation, is caught below and leaves the empty list.
                List<AdmAgente> items = await GetList<AdmAgente>(sql, connection, cancellationToken);
                if (items != null)
                {
                    agent = items.ConvertAll(x => x.ToItemTop());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetTopAgent\n{ex.Message}");
            }

            return await Task.FromResult(agent);
        }

        public async Task<List<AgentOrCustumer>> GetTopAgentUnits(FilterReport filter, CancellationToken cancellationToken)
        {
            List<AgentOrCustumer> agent = new List<AgentOrCustumer>();
            string conceptDsc = string.IsNullOrEmpty(filter.IdConceptDocument) ? "" : $"and d.CIDCONCEPTODOCUMENTO in ({ToIdList(filter.IdConceptDocument)})";
            // Units are summed with the same sign rule as amounts but aliased CNETO, so the value
            // maps into the same AdmAgente field and ToItemTopUnits reads it from there.
            sql = $@"select top 10 a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE, 
                    sum(iif(m.CAFECTAEXISTENCIA = 2,m.CUNIDADES, -m.CUNIDADES)) CNETO
                    from admagentes a
                    inner join admdocumentos d on a.CIDAGENTE = d.CIDAGENTE
                    inner join admmovimientos m on d.CIDDOCUMENTO = m.CIDDOCUMENTO
                    where d.CFECHA >= CONVERT(date, '{filter.InitialDate:dd/MM/yyyy}',103) 
                    and d.CFECHA <= CONVERT(date, '{filter.FinalDate:dd/MM/yyyy}',103)
                    {conceptDsc}
                    and d.CIDDOCUMENTODE in ({ToIdList(filter.ModelDocument)})
                    and d.CCANCELADO = 0 and m.CUNIDADESPENDIENTES > 0
                    group by a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE
                    order by CNETO desc";
            var connection = GetConnection();
            try
            {
                List<AdmAgente> items = await GetList<AdmAgente>(sql, connection, cancellationToken);
                if (items != null)
                {
                    agent = items.ConvertAll(x => x.ToItemTopUnits());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetTopAgentUnits\n{ex.Message}");
            }

            return await Task.FromResult(agent);
        }

        /// <summary>
        /// Splits on commas, trims each entry, keeps only entries that parse as long and rewrites
        /// them invariantly, e.g. " 3, 4,x,,007" gives "3,4,7". Null or empty input gives an empty
        /// string.
        /// </summary>
        private static string ToIdList(string ids)
        {
            return string.Join(",", (ids ?? string.Empty).Split(',')
                .Select(s => long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
                    ? n.ToString(CultureInfo.InvariantCulture) : null)
                .Where(s => s != null));
        }
    }
}
