/*
 * Declares one asynchronous read of a DigitalFolio by integer id.
 */
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IDigitalFolioRepository
    {
        Task<DigitalFolio> GetDigitalFolioById(int id);
    }
}
