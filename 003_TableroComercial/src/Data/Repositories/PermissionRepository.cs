/*
 * Manages user profiles and their access rights for the reports. Profiles are read from CAC30000
 * on the DB_REPOSITORIO_ADMINPAQ connection and exposed through the ISearchRepository members and
 * the GetPerfiles methods; report, permission and access rows live in BI_ tables on the
 * DB_SERVICIO_CSI connection, while warehouse access is read and written on the default connection
 * next to admAlmacenes. Each method writes its statement into the shared sql field, runs it
 * through a RepositoryBase helper and, on a caught error, logs the statement and message with
 * json.GuardarError. Text values reach the SQL through EscapeText.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Querys;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Database.BI;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Components.SearchAproximation;

namespace Tablero_Comercial.Data.Repositories
{
    class PermissionRepository : RepositoryBase, IPermissionRepository, ISearchRepository
    {
        /// <summary>
        /// Looks up one profile by IDPERFIL. A missing row gives an empty Search, while a caught
        /// error leaves the result null.
        /// </summary>
        Task<Search> ISearchRepository.GetElementById(int identifier)
        {
            Search list = null;

            sql = string.Format(@"SELECT TOP 1 IDPERFIL, PERFIL, DESCRIPCION FROM CAC30000 WHERE IDPERFIL = {0}", identifier);

            var conn = GetConnection(DB_REPOSITORIO_ADMINPAQ);

            try
            {
                list = Get<CAC30000>(sql, conn)?.ToSearch() ?? new Search();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetElementById\n" + ex.Message);
            }

            return Task.FromResult(list);
        }

        /// <summary>
        /// Returns the profile that sorts first by DESCRIPCION; an empty table gives an empty
        /// Search and a caught error gives null.
        /// </summary>
        Task<Search> ISearchRepository.GetFirstElement(params object[] modifiersData)
        {
            Search list = null;

            sql = @"SELECT TOP 1 IDPERFIL, PERFIL, DESCRIPCION FROM CAC30000 ORDER BY DESCRIPCION";

            var conn = GetConnection(DB_REPOSITORIO_ADMINPAQ);

            try
            {
                list = Get<CAC30000>(sql, conn)?.ToSearch() ?? new Search();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetFirstElement\n" + ex.Message);
            }

            return Task.FromResult(list);
        }

        /// <summary>
        /// Same as GetFirstElement with a descending sort, so it returns the profile that sorts
        /// last by DESCRIPCION.
        /// </summary>
        Task<Search> ISearchRepository.GetLastElement(params object[] modifiersData)
        {
            Search list = null;

            sql = @"SELECT TOP 1 IDPERFIL, PERFIL, DESCRIPCION FROM CAC30000 ORDER BY DESCRIPCION DESC";

            var conn = GetConnection(DB_REPOSITORIO_ADMINPAQ);

            try
            {
                list = Get<CAC30000>(sql, conn)?.ToSearch() ?? new Search();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetLastElement\n" + ex.Message);
            }

            return Task.FromResult(list);
        }

        /// <summary>
        /// The same escaped key fills both patterns, so a match in either the description or the
        /// profile text is enough; a null key becomes '' and matches every row whose description or
        /// profile text is not null. The Select is deferred until the caller enumerates.
        /// </summary>
        IEnumerable<Search> ISearchRepository.GetElementsSearch(string searchKeyString, CancellationToken cancellationToken, params object[] modifiersData)
        {
            sql = @"SELECT IDPERFIL, PERFIL, DESCRIPCION FROM CAC30000 where DESCRIPCION like '%" + EscapeText(searchKeyString) + "%' OR PERFIL like '%" + EscapeText(searchKeyString) + "%'";

            var conn = GetConnection(DB_REPOSITORIO_ADMINPAQ);

            try
            {
                return GetEnumerableFromList<CAC30000>(sql, conn, cancellationToken)?.Select(x => x.ToSearch()) ?? new List<Search>();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetElementsSearch\n" + ex.Message);
            }

            return new List<Search>();
        }

        /// <summary>
        /// Lists the access rows of one profile with permission description and type. The left join
        /// keeps rows whose report is missing, with '' as its description; the inner join drops
        /// rows whose permission is missing.
        /// </summary>
        public Task<List<PermissionRegistration>> GetPermisos(int nivel)
        {
            List<PermissionRegistration> list = new List<PermissionRegistration>();

            sql = string.Format(@"select a.IdReport, ISNULL(r.Description,'') DescriptionReport , a.IdPermission, p.Description DescriptionPermission, 
                    a.IdProfile, a.Access, p.Type
                    from BI_Access_CSI a
                    left join BI_Report_CSI r on a.IdReport = r.IdReport
                    inner join BI_Permission_CSI p on a.IdPermission = p.IdPermission
                    where a.IdProfile = {0}", nivel);

            var conn = GetConnection(DB_SERVICIO_CSI);

            try
            {
                List<PermissionRegistration> result = GetList<PermissionRegistration>(sql, conn);

                // A null result keeps the empty list.
                if (result != null)
                    list = result;
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetPermisos\n" + ex.Message);
            }

            return Task.FromResult(list);
        }

        /// <summary>
        /// Unlike GetElementsSearch, only DESCRIPCION is matched.
        /// </summary>
        public Task<List<Search>> GetPerfiles(string search)
        {
            List<Search> list = new List<Search>();

            sql = @"SELECT IDPERFIL, PERFIL, DESCRIPCION FROM CAC30000 where DESCRIPCION like '%" + EscapeText(search) + "%'";

            var conn = GetConnection(DB_REPOSITORIO_ADMINPAQ);

            try
            {
                List<CAC30000> result = GetList<CAC30000>(sql, conn);

                if (result != null)
                    list = result.ConvertAll(x => x.ToSearch());
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDecimalCompany\n" + ex.Message);
            }

            return Task.FromResult(list);
        }


        /// <summary>
        /// Same filter as GetPerfiles, returned as a deferred Select over the GetEnumerable result.
        /// </summary>
        public IEnumerable<Search> GetEnumerablePerfiles(string search)
        {
            sql = @"SELECT IDPERFIL, PERFIL, DESCRIPCION FROM CAC30000 where DESCRIPCION like '%" + EscapeText(search) + "%'";

            var conn = GetConnection(DB_REPOSITORIO_ADMINPAQ);

            try
            {
                return GetEnumerable<CAC30000>(sql, conn)?.Select(x => x.ToSearch()) ?? new List<Search>();
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDecimalCompany\n" + ex.Message);
            }
            return new List<Search>();
        }

        /// <summary>
        /// Sets the Access flag for one report, permission and profile, updating the row when it
        /// exists and inserting it otherwise.
        /// </summary>
        public async Task<bool> InsertAccess(BIAccess access)
        {
            // Each placeholder index is used once, so the keys are passed three times: {0} to {2}
            // for the existence test, {3} for the new value, {4} to {6} for the update key and {7}
            // to {10} for the insert. Access equal to true is written as 1, any other value as 0.
            bool resul = false;

            // Insertar si no existe
            sql = string.Format(@"if exists (select * from BI_Access_CSI where IdReport = {0} 
                     and IdPermission = {1} and IdProfile = {2})
	                    update BI_Access_CSI
	                    set Access = {3}
	                    where IdReport = {4} and IdPermission = {5} and IdProfile = {6}
                    else
	                    INSERT INTO BI_Access_CSI
	                    (IdReport, IdPermission, IdProfile, Access)
	                    VALUES ({7},{8},{9},{10})", access.IdReport, access.IdPermission, access.IdProfile, access.Access == true ? 1 : 0
                                        , access.IdReport, access.IdPermission, access.IdProfile
                                        , access.IdReport, access.IdPermission, access.IdProfile, access.Access == true ? 1 : 0);

            var conn = GetConnection(DB_SERVICIO_CSI);

            try
            {
                // The result is whatever ExecuteQuery reports; it stays false when an exception is
                // caught here.
                resul = await ExecuteQuery(sql, conn, "InsertAccess");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertAccess\n" + ex.Message);
            }

            return await Task.FromResult(resul);
        }

        /// <summary>
        /// Adds a permission only when its id is new; an existing row keeps its description and
        /// type. The insert lists no columns, so the values go by the table's column order, given
        /// here as id, description, type.
        /// </summary>
        public async Task<bool> InsertPermission(BIPermission permission)
        {
            sql = string.Format(@"if not exists (select * from BI_Permission_CSI where IdPermission = {0})
                    INSERT INTO BI_Permission_CSI
                    VALUES
                    ({1},'{2}','{3}')", permission.IdPermission, permission.IdPermission, EscapeText(permission.Description), EscapeText(permission.Type));

            bool resul = false;

            var conn = GetConnection(DB_SERVICIO_CSI);

            try
            {
                resul = await ExecuteQuery(sql, conn, "InsertPermission");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertPermission\n" + ex.Message);
            }

            return await Task.FromResult(resul);
        }

        /// <summary>
        /// Adds a report only when its id is new, leaving an existing description unchanged. Values
        /// go by the table's column order, given as id, then description.
        /// </summary>
        public async Task<bool> InsertReport(BIReport report)
        {
            sql = string.Format(@"if not exists (select * from BI_Report_CSI where IdReport = {0})
                    INSERT INTO BI_Report_CSI
                    VALUES
                    ({1},'{2}')", report.IdReport, report.IdReport, EscapeText(report.Description));

            var conn = GetConnection(DB_SERVICIO_CSI);

            try
            {
                await ExecuteQuery(sql, conn, "InsertReport");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertReport\n" + ex.Message);
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Reads the stored level; 0 is returned when the read fails.
        /// </summary>
        public Task<int> GetNivelDB()
        {
            int nivel = 0;

            sql = "select Nivel from BI_NivelDB_CSI";

            var conn = GetConnection(DB_SERVICIO_CSI);

            try
            {
                nivel = GetInt(sql, conn);
            }
            catch (Exception x)
            {
                json.GuardarError(sql);
                json.GuardarError("GetNivelDB\n" + x.Message);
            }

            return Task.FromResult(nivel);
        }

        /// <summary>
        /// The update has no where clause, so every row of BI_NivelDB_CSI gets the new level and
        /// the server's current time.
        /// </summary>
        public async Task<bool> UpdateNivelDB(int nivel)
        {
            sql = string.Format(@"update BI_NivelDB_CSI set Nivel = {0}, UltimaAct = GETDATE()", nivel);

            var conn = GetConnection(DB_SERVICIO_CSI);

            try
            {
                await ExecuteQuery(sql, conn, "UpdateNivelDB");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("UpdateNivelDB\n" + ex.Message);
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Updates or inserts the access of one profile to one warehouse, on the default connection
        /// that GetAccessWarehouse also uses. Access is formatted as it is, and the insert gives
        /// values in column order profile, warehouse, access.
        /// </summary>
        public async Task<bool> InsertUpdateAccessWarehouse(BIalmacenAcceso access)
        {
            // {0} and {1} test the key, {2} is the new value, {3} and {4} are the update key in
            // warehouse, profile order, and {5} to {7} fill the insert.
            bool resul = false;

            // Insertar si no existe
            sql = string.Format(@"if exists(select * from BI_Almacenes_CSI where IdProfile = {0} 
                     and IdWarehouse = {1})
                        update BI_Almacenes_CSI set Access = {2} 
                        where IdWarehouse = {3} and IdProfile = {4};
                    else
                      insert into BI_Almacenes_CSI values ({5},{6},{7})", access.IdProfile, access.IdWarehouse, access.Access
                        , access.IdWarehouse, access.IdProfile
                        , access.IdProfile, access.IdWarehouse, access.Access);

            var conn = GetConnection();

            try
            {
                resul = await ExecuteQuery(sql, conn, "InsertUpdateAccessWarehouse");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertUpdateAccessWarehouse\n" + ex.Message);
            }

            return await Task.FromResult(resul);
        }

        /// <summary>
        /// Inserts a profile's warehouse access only when no row exists, so an access already set
        /// is never overwritten by this method.
        /// </summary>
        public async Task<bool> InsertAccessWarehouse(BIalmacenAcceso access)
        {
            bool resul = false;

            // Insertar si no existe
            sql = string.Format(@"if not exists(select * from BI_Almacenes_CSI where IdProfile = {0} 
                     and IdWarehouse = {1})
                        insert into BI_Almacenes_CSI values ({2},{3},{4})", access.IdProfile, access.IdWarehouse
                        , access.IdProfile, access.IdWarehouse, access.Access);

            var conn = GetConnection();

            try
            {
                resul = await ExecuteQuery(sql, conn, "InsertAccessWarehouse");
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("InsertAccessWarehouse\n" + ex.Message);
            }

            return await Task.FromResult(resul);
        }

        /// <summary>
        /// Returns the warehouses that have a row for the given profile, sorted by name, leaving
        /// out warehouse id 0. With the inner join a warehouse without a row for the profile does
        /// not appear at all, and ISNULL turns a null Access into 1.
        /// </summary>
        public async Task<List<SelectItem>> GetAccessWarehouse(int nivel)
        {
            List<SelectItem> permissions = new List<SelectItem>();

            sql = string.Format(@"select a.CIDALMACEN, a.CCODIGOALMACEN, a.CNOMBREALMACEN, ISNULL(p.Access,1) Access
                    from admAlmacenes a
                    inner JOIN BI_Almacenes_CSI p on a.CIDALMACEN = p.idWarehouse
                    where a.CIDALMACEN <> 0 and p.IdProfile = {0}
                    order by a.CNOMBREALMACEN", nivel);

            var conn = GetConnection();

            try
            {
                List<AdmAlmacen> result = GetList<AdmAlmacen>(sql, conn);

                // A null result keeps the empty list.
                if (result != null)
                    permissions = result.ConvertAll(x => x.ToItemPermission());
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetAccessWarehouse\n" + ex.Message);
            }

            return await Task.FromResult(permissions);
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside its SQL literal, e.g. it's becomes
        /// it''s; Convert.ToString turns a null object into an empty string.
        /// </summary>
        private static string EscapeText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
