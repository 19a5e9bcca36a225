using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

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
        /// <summary>
        /// Sales movements of the period, one group per document. The checked extra columns are
        /// filled and the rest come back empty; no warehouse selected means the profile's
        /// warehouses.
        /// </summary>
        Task<List<HeaderEnumerable<MovementDetail>>> GetMovements(DateTime initialDate, DateTime finalDate, List<SelectItem> listOfDocumentPlusChecked, List<SelectItem> listOfMovementPlusChecked, IEnumerable<Search> warehouseSelections, CancellationToken cancellationToken);
        /// <summary>
        /// Same movements, one group per customer, with the period moved by the user's date
        /// difference; an empty customer code takes every customer.
        /// </summary>
        Task<List<HeaderEnumerable<MovementDetail>>> GetSalesClientsWithUserConfig(DateTime initialDate, DateTime finalDate, string customerCode, List<SelectItem> listOfDocumentPlusChecked, List<SelectItem> listOfMovementPlusChecked, TimeSpan difference, IEnumerable<Search> warehouseSelections, CancellationToken cancellationToken);
    }
}
