/*
 * Declares asynchronous reads, by integer id, of a classification's name and of its list of
 * values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IClassificationRepository
    {
        Task<string> GetNameClassification(int Id);
        Task<List<ClassificationValue>> GetValuesClasification(int Id);
    }
}
