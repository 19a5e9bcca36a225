/*
 * Resolves a code from the CFDI use table or the tax regime table of the ADD_Catalogos database
 * into a Search with Id, Code and Name. Each method opens its connection from a SqlConfig that
 * takes the server, instance and credentials from json but fixes the database name. There are
 * three outcomes: null for a null or empty code, the matching row, or an empty Search when Get
 * returns null or the query throws, in which case the SQL and the message are passed to
 * json.GuardarError.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Components.SearchAproximation;
using System;
using System.Threading.Tasks;

namespace Tablero_Comercial.Data.Repositories
{
    internal class CatalogueRepository : RepositoryBase, ICatalogueRepository
    {
        public Task<Search> GetUseCFDIByCode(string codeCFDI)
        {
            // A null or empty code returns null without any query, whereas a lookup that finds
            // nothing returns an empty Search.
            if (string.IsNullOrEmpty(codeCFDI)) return Task.FromResult<Search>(null);
            Search element = new Search();
            // Doubling quotes keeps the code inside the SQL literal, e.g. A'1 becomes A''1.
            var code = codeCFDI.Replace("'", "''");
            // Columns are aliased to Id, Code and Name, and IdElemento is converted to int, so
            // each row maps straight into Search without a database entity.
            sql = $@"SELECT TOP (1) 
		             CONVERT(int,[IdElemento])  Id
                    ,[Codigo] Code
                    ,[Valor] Name
                    FROM [ADD_Catalogos].[dbo].[c_UsoCfdi]
                    where Codigo = '{code}'";
            var connectionData = new SqlConfig
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "ADD_Catalogos",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };
            var connection = GetConnection(connectionData);
            try
            {
                Search data = Get<Search>(sql, connection);
                if (data != null)
                {
                    element = data;
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetUseCFDIByCode\n{ex.Message}");
            }
            return Task.FromResult(element);
        }

        public Task<Search> GetTaxRegimeByCode(string codeTaxRegime)
        {
            if (string.IsNullOrEmpty(codeTaxRegime)) return Task.FromResult<Search>(null);
            Search element = new Search();
            var code = codeTaxRegime.Replace("'", "''");
            // Same shape as the CFDI use lookup, but against c_RegimenFiscal.
            sql = $@"SELECT TOP (1) 
		            CONVERT(int,[IdElemento]) Id
                    ,[Codigo] Code
                    ,[Valor] Name
                    FROM [ADD_Catalogos].[dbo].[c_RegimenFiscal]
                    WHERE  Codigo = '{code}'";
            var connectionData = new SqlConfig
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "ADD_Catalogos",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };
            var connection = GetConnection(connectionData);
            try
            {
                var data = Get<Search>(sql, connection);
                if( data != null)
                {
                    element = data;
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError($"GetTaxRegimeByCode\n{ex.Message}");
            }
            return Task.FromResult(element);
        }
    }
}
