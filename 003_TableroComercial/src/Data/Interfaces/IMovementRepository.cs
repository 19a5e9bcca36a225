using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    /// <summary>
    /// Reads movements of a document plus their characteristics and cost layers.
    /// </summary>
    interface IMovementRepository
    {
        Task<List<Movement>> GetMovementsByIdDocument(int id, List<ClassificationValue>[] ClassificationProduct, int nivel);
        /// <summary>
        /// These two return lazy sequences, so the query may run only when they are enumerated.
        /// </summary>
        IEnumerable<MovementCharacteristic> GetMovementsCharacteristic(int idMovement, int IdWarehouses, CancellationToken cancellationToken);
        IEnumerable<MovementLayer> GetMovementsLayers(int idMovement, CancellationToken cancellationToken);
    }
}
