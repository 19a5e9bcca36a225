/*
 * Stores and reads the system currency setting in BI_Parametros_CSI and lists the currencies in
 * admMonedas. InsertUpdateCurrency writes the setting. GetCurrent reads it back into
 * RuntimeEnvironment so later code sees IdCurrencySystem and UseSystemCurrency. GetListCurrent
 * maps the admMonedas rows to Search items. Each method builds its query in the inherited sql
 * field and logs the query and the exception message through json.GuardarError when it fails.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Database.BI;
using Tablero_Comercial.Entities.Domain;

#endregion

namespace Tablero_Comercial.Data.Repositories
{
    /// <summary>
    /// Clase que implementa la interface ICurrencyRepository
    /// </summary>
    internal class CurrencyRepository : RepositoryBase, ICurrencyRepository
    {
        #region ICurrencyRepository

        /// <summary>
        /// Agrega o actualiza el parámetro de la moda principal del sistema
        /// </summary>
        /// <param name="idMoneda">Identificador de la moneda</param>
        /// <param name="check">True es la moneda origen</param>
        public async Task<bool> InsertUpdateCurrency(int idMoneda, bool check)
        {
            bool resul = false;

            // When the table is empty a single row is inserted; otherwise the update has no where
            // clause, so every existing row takes the new values. idMoneda fills both {0} and {2},
            // and check fills {1} and {3} as 1 or 0; idMoneda 2 with check true inserts VALUES
            // (2,1, GETDATE()).
            sql = string.Format(@"if((select COUNT(*) from BI_Parametros_CSI) = 0 )
                    begin
	                    INSERT INTO BI_Parametros_CSI
	                    (IdMoneda, MonedaSistema, UltimaAct)
	                    VALUES ({0},{1}, GETDATE());
                    end
                    else
                    begin
	                    update BI_Parametros_CSI set IdMoneda = {2}, MonedaSistema = {3}, UltimaAct = GETDATE() 
                    end",
                    idMoneda, check ? 1 : 0, idMoneda, check ? 1 : 0);

            SqlConnection connection = GetConnection();

            try
            {
                // resul stays false when ExecuteQuery throws; otherwise it carries whatever
                // ExecuteQuery returns.
                resul = await ExecuteQuery(sql, connection, "InsertUpdateCurrency");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertUpdateCurrency\n" + ex.Message);
            }

            return await Task.FromResult(resul);
        }

        /// <summary>
        /// Consulta la moneda principal del sistema
        /// </summary>
        public Task<bool> GetCurrent()
        {
            sql = @"select IdMoneda, MonedaSistema from BI_Parametros_CSI";

            SqlConnection connection = GetConnection();

            try
            {
                ParametroBI currency = Get<ParametroBI>(sql,connection);

                // A missing row leaves RuntimeEnvironment unchanged and the method still returns
                // true; false is returned only when the query throws.
                if (currency != null)
                {
                    RuntimeEnvironment.IdCurrencySystem = currency.IdMoneda;
                    RuntimeEnvironment.UseSystemCurrency = currency.MonedaSistema;
                }

            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCurrent\n" + ex.Message);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Obtiene la lista de las monedas de los documentos para el reporte de traspasos
        /// </summary>
        public Task<List<Search>> GetListCurrent()
        {
            List<Search> items = new List<Search>();

            sql = @"select CIDMONEDA, CCLAVESAT, CNOMBREMONEDA from admMonedas";

            SqlConnection connection = GetConnection();

            try
            {
                List<AdmMoneda> monedas = GetList<AdmMoneda>(sql, connection);
                // A null list from GetList leaves items empty instead of failing on ConvertAll.
                if (monedas != null)
                {
                    items = monedas.ConvertAll(x => x.ToSearch());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetListCurrent\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        #endregion ICurrencyRepository
    }
}
