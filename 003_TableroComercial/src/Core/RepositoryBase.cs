/*
 * Base class for data repositories: it builds SQL Server connections from configuration values and
 * runs text queries on them, mapping the results into entities, lists or scalars. The connection
 * helpers fill the per-instance SqlConfig and rebuild the connection string from it. Callers get a
 * connection from a GetConnection overload and pass it to a query helper, which opens it, runs the
 * command and closes it. GetEnumerable and GetEnumerableFromList instead dispose the connection.
 * Most query helpers set CommandTimeout to 0, which lets a command run without a time limit.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.Core
{
    class RepositoryBase
    {
        string _connectionString = null!;
        /// <summary>
        /// Static, so every repository instance shares one lock around building a connection, while
        /// SqlConfig itself stays per instance.
        /// </summary>
        private static readonly object lockGetConnection = new object();
        SqlConfig SqlConfig;
        /// <summary>
        /// Derived repositories store their query text here so their error handlers can log it.
        /// </summary>
        public string sql;
        public Configuracion json = new Configuracion();
        /// <summary>
        /// Database names that can be passed to GetConnection(string).
        /// </summary>
        public readonly string DB_REPOSITORIO_ADMINPAQ = "RepositorioAdminPAQ";
        public readonly string DB_SERVICIO_CSI = "CSI_Servicio";

        public RepositoryBase()
        {
            if (SqlConfig == null)
            {
                SqlConfig = new SqlConfig
                {
                    Server = json.Servidor,
                    Instance = json.Instancia,
                    DataBase = Settings.Default.CompanyDB,
                    User = json.UsuarioSql,
                    Password = json.ContrasenaSql
            };
            }

            // With server SRV, instance INST and database DB this gives "Server=SRV\INST;
            // Database=DB; Uid=...;Pwd=...; Integrated Security=false". The connection therefore
            // uses SQL authentication with the configured user.
            _connectionString = "Server=" + SqlConfig.Server + @"\" + SqlConfig.Instance + "; Database=" + SqlConfig.DataBase + "; Uid=" + SqlConfig.User + ";Pwd=" + SqlConfig.Password + "; Integrated Security=false";
        }

        /// <summary>
        /// Replaces SqlConfig with a new object, filled from config when one is given and otherwise
        /// from the configuration values and the CompanyDB setting.
        /// </summary>
        private void SetConnectionConfig(SqlConfig config)
        {
            SqlConfig = new SqlConfig();
            if (config != null)
            {
                SqlConfig.Server = config.Server;
                SqlConfig.Instance = config.Instance;
                SqlConfig.DataBase = config.DataBase;
                SqlConfig.User = config.User;
                SqlConfig.Password = config.Password;
            }
            else
            {
                SqlConfig.Server = json.Servidor;
                SqlConfig.Instance = json.Instancia;
                SqlConfig.DataBase = Settings.Default.CompanyDB;
                SqlConfig.User = json.UsuarioSql;
                SqlConfig.Password = json.ContrasenaSql;
            }
        }

        /// <summary>
        /// Resets SqlConfig to the defaults on every call, discarding any server or database set by
        /// an earlier GetConnection(config) or GetConnection(string).
        /// </summary>
        protected SqlConnection GetConnection()
        {
            lock (lockGetConnection)
            {
                SetConnectionConfig(null!);
                _connectionString = "Server=" + SqlConfig.Server + @"\" + SqlConfig.Instance + "; Database=" + SqlConfig.DataBase + "; Uid=" + SqlConfig.User + ";Pwd=" + SqlConfig.Password + "; Integrated Security=false";
                return new SqlConnection(_connectionString);
            }
        }

        /// <summary>
        /// Uses SqlConfig as it stands, without resetting it, so it connects to whatever the
        /// constructor or the last GetConnection overload left there. It leaves the
        /// _connectionString field unchanged.
        /// </summary>
        protected SqlConnection GetConnectionBaseRepository()
        {
            lock (lockGetConnection)
            {
                var _connectionString = "Server=" + SqlConfig.Server + @"\" + SqlConfig.Instance + "; Database=" + SqlConfig.DataBase + "; Uid=" + SqlConfig.User + ";Pwd=" + SqlConfig.Password + "; Integrated Security=false";

                return new SqlConnection(_connectionString);
            }
        }

        protected string GetConnectionString()
        {
            return "Server=" + SqlConfig.Server + @"\" + SqlConfig.Instance + "; Database=" + SqlConfig.DataBase + "; Uid=" + SqlConfig.User + ";Pwd=" + SqlConfig.Password + "; Integrated Security=false";
        }

        /// <summary>
        /// Unlike the parameterless overload, this runs outside the lock. A null config falls back
        /// to the defaults inside SetConnectionConfig.
        /// </summary>
        protected SqlConnection GetConnection(SqlConfig config)
        {
            SetConnectionConfig(config);
            _connectionString = "Server=" + SqlConfig.Server + @"\" + SqlConfig.Instance + "; Database=" + SqlConfig.DataBase + "; Uid=" + SqlConfig.User + ";Pwd=" + SqlConfig.Password + "; Integrated Security=false";
            return new SqlConnection(_connectionString);
        }

        /// <summary>
        /// Keeps the configured server, instance and credentials and swaps only the database, for
        /// example NameDB = DB_SERVICIO_CSI.
        /// </summary>
        protected SqlConnection GetConnection(string NameDB)
        {
            SqlConfig newConfig = new SqlConfig()
            {
                Server = json.Servidor,
                Instance = json.Instancia,
                DataBase = NameDB,
                User = json.UsuarioSql,
                Password = json.ContrasenaSql
            };

            SetConnectionConfig(newConfig);
            _connectionString = "Server=" + SqlConfig.Server + @"\" + SqlConfig.Instance + "; Database=" + SqlConfig.DataBase + "; Uid=" + SqlConfig.User + ";Pwd=" + SqlConfig.Password + "; Integrated Security=false";
            return new SqlConnection(_connectionString);
        }

        protected T Get<T>(string query, SqlConnection connection) where T : class, new()
        {
            // The connection must be closed on entry, because Open throws on a connection that is
            // already open. MapToEntity consumes every row and returns null when there are none.
            using (var cmd = new SqlCommand(query, connection))
            {
                cmd.CommandTimeout = 0;
                connection.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    var result = reader.MapToEntity<T>();
                    connection.Close();
                    return result;
                }
            }
        }

        protected List<T> GetList<T>(string query, SqlConnection connection) where T : class, new()
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                cmd.CommandTimeout = 0;
                connection.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Returns null rather than an empty list when the query has no rows.
                    var result = DataReaderExtensions.MapToList<T>(reader);
                    connection.Close();
                    return result; ;
                }
            }
        }

        /// <summary>
        /// COLECCIÓN TIPO I_ENUMERABLE CON LOS FILLS QUE VA MAPEANDO EN CADA ITERACIÓN
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="connection"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected System.Collections.Generic.IEnumerable<T> GetEnumerable<T>(string query, SqlConnection connection, CancellationToken cancellationToken = default!) where T : class, new()
        {
            // The connection is disposed on return. This works because MapToEnumerable has already
            // read every row into a list before the reader and the connection close.
            using (connection)
            {
                using (var cmd = new SqlCommand(query, connection))
                {
                    connection.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        return DataReaderExtensions.MapToEnumerable<T>(reader, cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// COLECCIÓN TIPO I_ENUMERABLE CON LOS FILLS MAPEADOS AL FINAL DE LA ITERACIÓN
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="connection"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected System.Collections.Generic.IEnumerable<T> GetEnumerableFromList<T>(string query, SqlConnection connection, CancellationToken cancellationToken = default!) where T : class, new()
        {
            using (connection)
            {
                using (var cmd = new SqlCommand(query, connection))
                {
                    connection.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Cancellation is checked before each row is mapped, so a row read after
                        // cancellation is not included.
                        return DataReaderExtensions.MapToListForEnumerable<T>(reader, cancellationToken);
                    }
                }
            }
        }

        protected async Task<List<T>> GetList<T>(string query, SqlConnection connection, CancellationToken cancellationToken) where T : class, new()
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                cmd.CommandTimeout = 0;

                // OpenAsync and ExecuteReaderAsync get the token, so cancellation at those steps
                // throws, while cancellation during mapping returns a partial list.
                // ConfigureAwait(false) lets the rest of this method continue off the caller's
                // thread.
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                {
                    // The mapper reads synchronously, so this await only unwraps a finished task.
                    var result = await reader.MapToList<T>(cancellationToken);

                    connection.Close();

                    return result;
                }
            }
        }

        protected bool GetBool(string query, SqlConnection connection)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                cmd.CommandTimeout = 0;
                connection.Open();
                // Convert.ToBoolean turns a null scalar (no rows) into false and a nonzero number
                // into true. A DBNull value throws InvalidCastException.
                var reader = Convert.ToBoolean(cmd.ExecuteScalar());
                connection.Close();
                return reader;
            }
        }

        protected string GetString(string query, SqlConnection connection)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                cmd.CommandTimeout = 0;
                connection.Open();

                string reader = string.Empty;

		reader = Convert.ToString(cmd.ExecuteScalar());

                connection.Close();

                return reader;
            }
        }

        protected double GetDouble(string query, SqlConnection connection)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                cmd.CommandTimeout = 0;
                connection.Open();

                double result;

                // Any scalar whose text does not parse as a double gives 0. This includes no rows
                // and NULL, which both become an empty string.
                double.TryParse(Convert.ToString(cmd.ExecuteScalar()), out result);

                connection.Close();
                
                return result;
            }
        }

        protected int GetInt(string query, SqlConnection connection)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                cmd.CommandTimeout = 0;
                connection.Open();
                int result;
                // A decimal scalar such as 3.0 becomes text with a decimal separator, which
                // int.TryParse rejects, so the result is 0, as it is for no rows or NULL.
                int.TryParse(Convert.ToString(cmd.ExecuteScalar()), out result);
                connection.Close();
                return result;
            }
        }

        protected List<int> GetListInt(string query, SqlConnection connection)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                List<int> _ids = new List<int>();
                cmd.CommandTimeout = 0;
                connection.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The first column must be a non-null int, because GetInt32 throws on NULL
                        // or on another type.
                        _ids.Add(reader.GetInt32(0));
                    }
                }
                connection.Close();
                return _ids;
            }
        }

        protected int InsertGetId(string query, SqlConnection connection)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                connection.Open();
                // No CommandTimeout is set here, so the 30-second default applies. The scalar must
                // be a boxed int, so NULL or a decimal identity value throws on the cast.
                int _id = (int)cmd.ExecuteScalar();
                connection.Close();
                return _id;
            }
        }

        protected List<string> GetListString(string query, SqlConnection connection)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                List<string> _ids = new List<string>();
                cmd.CommandTimeout = 0;
                connection.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // GetString throws when a value in the first column is NULL.
                        _ids.Add(reader.GetString(0));
                    }
                }
                connection.Close();
                return _ids;
            }
        }

        protected DateTime GetDate(string query, SqlConnection connection)
        {
            using (var cmd = new SqlCommand(query, connection))
            {
                cmd.CommandTimeout = 0;
                connection.Open();

                DateTime result;
                // Unparseable text, no rows or NULL leave result at DateTime.MinValue.
                DateTime.TryParse(Convert.ToString(cmd.ExecuteScalar()), out result);

                connection.Close();

                return result;
            }
        }

        /// <summary>
        /// Runs synchronously and returns a completed task holding true on success. On any
        /// exception it closes the connection, passes the query and then the name with the error
        /// message to json.GuardarError, and returns false instead of throwing.
        /// </summary>
        protected Task<bool> ExecuteQuery(string query, SqlConnection connection, string name)
        {
            try
            {
                using (var cmd = new SqlCommand(query, connection))
                {
                    cmd.CommandTimeout = 0;
                    connection.Open();
                    cmd.ExecuteNonQuery();
                    connection.Close();
                }

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                connection.Close();
                json.GuardarError(query);
                json.GuardarError(name + ":\n" + ex.Message);
                return Task.FromResult(false);
            }
        }
    }
}
