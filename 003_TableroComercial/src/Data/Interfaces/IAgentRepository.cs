using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    /// <summary>
    /// Agent lookups; AgentRepository implements it.
    /// </summary>
    interface IAgentRepository
    {
        /// <summary>
        /// Only agents of types 1 to 3 (CTIPOAGENTE) are returned; any other id gives an empty
        /// list.
        /// </summary>
        Task<List<Search>> GetAgentSearchById(int search);
    }
}
