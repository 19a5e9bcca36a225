using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.Data.Repositories
{
    /// <summary>
    /// Keeps how long each process of a report took, in the table BI_LogActivitiesTime_CSI of the
    /// company database, created on first use like the other BI_*_CSI tables.
    /// </summary>
    internal class LogActivitiesTimeRepository : RepositoryBase
    {
        /// <summary>
        /// Adds one row with the process, the activity and the elapsed milliseconds.
        /// Like ExecuteQuery, a failure is logged and reported as false, so the report goes on.
        /// </summary>
        public static async Task<bool> SaveLogActivitiesTime(string process, string activity, TimeSpan elapsed)
        {
            var repository = new LogActivitiesTimeRepository();
            string query = @"IF NOT EXISTS (select * from sysobjects where name='BI_LogActivitiesTime_CSI' and xtype='U')
                    begin
                        CREATE TABLE BI_LogActivitiesTime_CSI
                        (IdLog int PRIMARY KEY IDENTITY(1,1) NOT NULL,
                        Process varchar(100) not null,
                        Activity varchar(100) not null,
                        ElapsedMilliseconds bigint not null,
                        Fecha datetime not null default getDate()
                        )
                    end;
                    insert into BI_LogActivitiesTime_CSI (Process, Activity, ElapsedMilliseconds)
                    values (@Process, @Activity, @Elapsed);";

            try
            {
                using (var connection = repository.GetConnection())
                using (var cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@Process", process ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Activity", activity ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Elapsed", (long)elapsed.TotalMilliseconds);

                    await connection.OpenAsync();
                    await cmd.ExecuteNonQueryAsync();
                }
                return true;
            }
            catch (Exception ex)
            {
                repository.json.GuardarError(query);
                repository.json.GuardarError("SaveLogActivitiesTime:\n" + ex.Message);
                return false;
            }
        }
    }
}
