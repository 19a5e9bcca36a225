/*
 * Looks up a classification's name and its list of values in the admClasificaciones tables, using
 * the same build, query, log and default pattern as the other repositories. Failures are logged
 * and the method returns an empty name or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Repositories
{
    class ClassificationRepository : RepositoryBase, IClassificationRepository
    {
        public Task<string> GetNameClassification(int Id)
        {
            var name = string.Empty;

            sql = String.Format(@"select CNOMBRECLASIFICACION 
                    from admClasificaciones where CIDCLASIFICACION = {0}", Id);

            // Id 0 returns the text "No Aplica" without opening a connection. The SQL built above
            // is left unused.
            if(Id == 0)
                return Task.FromResult("No Aplica");

            SqlConnection conn = GetConnection();

            try
            {
                // Stays an empty string if the query throws.
                name = GetString(sql, conn);
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetNameClasification\n" + e.Message);
            }

            return Task.FromResult(name);
        }

        public Task<List<ClassificationValue>> GetValuesClasification(int Id)
        {
            var list = new List<ClassificationValue>();

            // Values are sorted by their display text, not by their code or id. An unknown Id
            // gives an empty list.
            sql = String.Format(@"select CIDVALORCLASIFICACION, CCODIGOVALORCLASIFICACION, CVALORCLASIFICACION 
                    from admClasificacionesValores where CIDCLASIFICACION = {0}
                    order by CVALORCLASIFICACION", Id);

            SqlConnection conn = GetConnection();

            try
            {
                var models = GetList<AdmClasificacionValor>(sql, conn);

                if(models != null)
                {
                    list = models.ConvertAll(x => x.ToDomain());
                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetValuesClasification\n" + e.Message);
            }

            return Task.FromResult(list);
        }
    }
}
