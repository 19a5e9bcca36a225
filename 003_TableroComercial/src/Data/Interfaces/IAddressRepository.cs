using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    /// <summary>
    /// Document addresses; AddressRepository implements it.
    /// </summary>
    interface IAddressRepository
    {
        /// <summary>
        /// Shipping addresses (address type 1) of the given documents.
        /// </summary>
        Task<List<Address>> GetAddress(List<int> IdAddress);
        /// <summary>
        /// Every address stored for one catalogue id.
        /// </summary>
        Task<List<Address>> GetAddressDoc(int id);
    }
}
