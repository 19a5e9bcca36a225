/*
 * Declares asynchronous lookups that map a CFDI use code or a tax regime code to a Search entry.
 */
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Data.Interfaces
{
    interface ICatalogueRepository
    {
        Task<Search> GetUseCFDIByCode(string codeCFDI);
        Task<Search> GetTaxRegimeByCode(string codeTaxRegime);
    }
}
