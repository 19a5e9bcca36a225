using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.BdHelpers
{
    /// <summary>
    /// Helpers of the inventory report around its database and its Excel instance: whether a
    /// table of a database has a field, values of a catalog table and its settings columns, and
    /// the end of the Excel processes a report leaves behind. A failing query is logged and reads
    /// as no field and no value.
    /// </summary>
    internal class Support : RepositoryBase
    {
        private readonly string DataBase;

        public Support(string dataBase)
        {
            DataBase = dataBase;
        }

        #region Process
        /// <summary>
        /// Ends the processes of that name that have no window, as an Excel driven by a report is
        /// once its application has quit; the instances the user sees keep running.
        /// </summary>
        public static void KillProcess(string processName, object application)
        {
            foreach (var process in Process.GetProcessesByName(processName).Where(x => x.MainWindowHandle == IntPtr.Zero))
                process.Kill();
        }
        #endregion

        #region Database
        /// <summary>
        /// Whether the table of the database has the field, read from its INFORMATION_SCHEMA
        /// through a connection to connectionDataBase (e.g. master).
        /// </summary>
        public static bool IsInstalledFieldInTable(string connectionDataBase, string dataBase, string table, string field)
        {
            var support = new Support(dataBase);
            support.sql = $"select count(*) from [{dataBase?.Replace("]", "]]")}].INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Tabla and COLUMN_NAME = @Campo";
            try
            {
                using (var connection = support.GetConnection(connectionDataBase))
                using (var cmd = new SqlCommand(support.sql, connection))
                {
                    cmd.Parameters.AddWithValue("@Tabla", table);
                    cmd.Parameters.AddWithValue("@Campo", field);
                    connection.Open();
                    return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            }
            catch (Exception ex)
            {
                support.json.GuardarError(support.sql);
                support.json.GuardarError("Support.IsInstalledFieldInTable\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// First value of the field in the table of the database (condition is an optional WHERE
        /// clause); null when the table holds none.
        /// </summary>
        public object GetValue(string table, string field, string condition)
        {
            sql = $"select top 1 [{field.Replace("]", "]]")}] from [{table.Replace("]", "]]")}] {condition}";
            try
            {
                using (var connection = GetConnection(DataBase))
                using (var cmd = new SqlCommand(sql, connection))
                {
                    connection.Open();
                    var value = cmd.ExecuteScalar();
                    return value == DBNull.Value ? null : value;
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("Support.GetValue\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Whether the setting (a column of the table Serie named by SearchKey, in the database
        /// Code names or else this one) holds the value.
        /// </summary>
        public Task<bool> ItExistValue(Search setting, string value)
        {
            var support = string.IsNullOrEmpty(setting.Code) ? this : new Support(setting.Code);
            return Task.FromResult(IsInstalledFieldInTable("master", support.DataBase, "Serie", setting.SearchKey)
                && Convert.ToString(support.GetValue("Serie", setting.SearchKey, string.Empty)) == value);
        }
        #endregion
    }
}
