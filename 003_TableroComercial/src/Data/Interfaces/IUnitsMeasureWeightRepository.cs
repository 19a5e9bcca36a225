/*
 * Declares one asynchronous query that returns units as a list of Search entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IUnitsMeasureWeightRepository
    {
        Task<List<Search>> GetUnits();
    }
}
