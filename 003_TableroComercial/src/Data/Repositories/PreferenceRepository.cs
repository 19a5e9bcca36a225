/*
 * Persists dashboard user data in the CSI_Servicio database: it reads a user's stored preference
 * values and upserts users, preference definitions and per-report preference values. Every method
 * builds its connection settings from the shared json configuration, writes its statement into the
 * inherited sql field and runs it through base-class helpers. On failure, methods log the SQL text
 * and then the method name with the exception message, and return a default result instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using System.Linq;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Database.BI;
using System.Data.SqlTypes;

namespace Tablero_Comercial.Data.Repositories
{
    internal class PreferenceRepository : RepositoryBase, IPreferenceRepository
    {
        public Task<List<PreferenciasValue>> GetPreferenciasBy (int idUser)
        {
            // Starts as an empty list so that a null result or a failed query still returns an
            // empty list to the caller.
            List<PreferenciasValue> result = new List<PreferenciasValue>();

            // Assigned before the try block so that the catch handler can log the exact statement
            // that failed.
            sql = $"select * from BI_PreferenceValue_CSI where IdUser = {idUser}";
            SqlConfig oSqlConfig = new SqlConfig
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "CSI_Servicio",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };

            SqlConnection cn = GetConnection(oSqlConfig);

            try
            {
                List<PreferenciasValueBI> resultBi = GetList<PreferenciasValueBI>(sql, cn);

                if (resultBi != null)
                {
                    result = resultBi.ConvertAll(x=> x.ToDomain());
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetPreferenciasBy\n" + ex.Message);
            }

            // The work above runs synchronously, so the returned task is already complete when the
            // caller receives it.
            return Task.FromResult(result);
        }

        public async Task<bool> InsertUsuario(UsuarioBI user)
        {
            SqlConfig oSqlConfig = new SqlConfig
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "CSI_Servicio",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };

            // Stays false when ExecuteQuery throws, so callers see false rather than an exception.
            bool resul = false;

            // Single quotes are doubled so the name fits inside a SQL string literal, for example
            // it's becomes it''s; a null name stays null and is interpolated as an empty string.
            string userName = user.UserName?.Replace("'", "''");

            // An existing IdUser is updated in place and a new one is inserted, so repeated calls
            // for the same user do not create duplicate rows. The insert lists no columns, so the
            // values must match the table's column order: IdUser, IdProfile, UserName.
            sql = $@"if exists (select * from BI_User_CSI where IdUser = {user.IdUser})
                        update BI_User_CSI set IdProfile = {user.IdProfile}, UserName = '{userName}' where IdUser = {user.IdUser}
                        else
                        insert into BI_User_CSI values ({user.IdUser},{user.IdProfile},'{userName}')";

            SqlConnection cn = GetConnection(oSqlConfig);

            try
            {
                 resul = await ExecuteQuery(sql, cn, "InsertUsuario");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertUsuario\n" + ex.Message);
            }

            return await Task.FromResult(resul);
        }

        public async Task<bool> InsertPreferenceValue (PreferenciasValue preferencias)
        {
            SqlConfig oSqlConfig = new SqlConfig
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "CSI_Servicio",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };

            bool resul = false;

            // The value is turned into text and its quotes are doubled, because ValueP is always
            // written as a quoted string literal.
            string valueP = Convert.ToString(preferencias.Value)?.Replace("'", "''");

            // The row is keyed by the combination of user, preference and report, so the same
            // preference can hold a different value for each report.
            sql = $@"if exists (select * from BI_PreferenceValue_CSI where IdUser = {preferencias.IdUser} 
                                    and IdPreference = {preferencias.IdPreference} and IdReport = {preferencias.IdReport})
                        update BI_PreferenceValue_CSI set ValueP = '{valueP}' where IdUser = {preferencias.IdUser} 
                                    and IdPreference = {preferencias.IdPreference} and IdReport = {preferencias.IdReport}
                        else
                        insert into BI_PreferenceValue_CSI values ({preferencias.IdUser},{preferencias.IdPreference},
                            {preferencias.IdReport},'{valueP}')";

            SqlConnection cn = GetConnection(oSqlConfig);

            try
            {
                 resul = await ExecuteQuery(sql, cn, "InsertPreferenceValue");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertPreferenceValue\n" + ex.Message);
            }

            return await Task.FromResult(resul);
        }
        public async Task<bool> InsertPreference(PreferenciasBI preferencia)
        {
            SqlConfig oSqlConfig = new SqlConfig
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = "CSI_Servicio",
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };

            bool resul = false;

            string descriptionPre = preferencia.DescriptionPre?.Replace("'", "''");

            // Upserts by IdPreference alone, and only DescriptionPre changes when the row already
            // exists.
            sql = $@"if exists (select * from BI_Preference_CSI where IdPreference = {preferencia.IdPreference})
                        update BI_Preference_CSI set DescriptionPre = '{descriptionPre}' 
                            where IdPreference = {preferencia.IdPreference}
                        else
                        insert into BI_Preference_CSI values({preferencia.IdPreference},'{descriptionPre}')";

            SqlConnection cn = GetConnection(oSqlConfig);

            try
            {
                resul = await ExecuteQuery(sql, cn, "InsertPreference");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertPreference\n" + ex.Message);
            }

            return await Task.FromResult(resul);
        }

    }
}
