/*
 * Moves SQL Server connection settings between the json settings object and SqlConfig, and tests a
 * connection. GetConfig and SaveConfig copy the same five fields in opposite directions.
 * IsCorrectConnection tests the supplied settings by checking for a user table named Empresas,
 * then records the outcome in json.
 */
using System.Data.SqlClient;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Repositories
{
    class SQlConfigRepository : RepositoryBase, ISqlConfigRepository
    {
        public Task<SqlConfig> GetConfig()
        {
            SqlConfig config = new SqlConfig()
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = json.BaseDeDatos,
                User =  json.UsuarioSql,
                Password = json.ContrasenaSql
            };

            return Task.FromResult(config);
        }

        public Task<bool> IsCorrectConnection(SqlConfig sqlConfig)
        {
            // Any exception from connecting or querying leaves response false. A bad server, wrong
            // credentials and a database without Empresas therefore all report false.
            bool response = false;

            string query = $@"
                if exists (select * from sysobjects where name = 'Empresas' and xtype = 'U')
                select convert(bit,1) Existe
                else 
                select convert(bit,0) Existe";

            SqlConnection sqlConnection = GetConnection(sqlConfig);

            try
            {
                response = GetBool(query, sqlConnection);
            }
            catch (System.Exception)
            {                
            }            

            // This runs on success and failure alike and stores bool.ToString text, so the field
            // holds "True" or "False".
            json.ConexionCorrecta = response.ToString();

            return Task.FromResult(response);
        }

        public Task SaveConfig(SqlConfig sqlConfig)
        {
            // Only the json members change here; the task is already complete because nothing is
            // awaited.
            json.Servidor = sqlConfig.Server ;
            json.Instancia = sqlConfig.Instance;
            json.BaseDeDatos = sqlConfig.DataBase;
            json.UsuarioSql = sqlConfig.User;
            json.ContrasenaSql = sqlConfig.Password;

            return Task.CompletedTask;
        }
    }
}
