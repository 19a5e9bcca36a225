/*
 * Loads the unit-of-measure rows ordered by CIDUNIDAD and converts each one to a Search item. On
 * any error, including the null list GetList returns when the table is empty, it logs the query
 * and the message and returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Repositories
{
    class UnitsMeasureWeightRepository : RepositoryBase, IUnitsMeasureWeightRepository
    {
        public Task<List<Search>> GetUnits()
        {
            List<Search> result = new List<Search>();

            sql = "select CIDUNIDAD, CABREVIATURA, CNOMBREUNIDAD \r\n                    from admUnidadesMedidaPeso \r\n                    order by CIDUNIDAD";

            var connection = GetConnection();

            try
            {
                result = GetList<AdmUnidadesMedidaPeso>(sql, connection).ConvertAll(x => x.ToSearch());
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetUnits" + '\n' + ex.Message);
            }

            // The work has already run synchronously, so the returned task is complete.
            return Task.FromResult(result);
        }
    }
}
