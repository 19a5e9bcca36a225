/*
 * Declares an Excel permission flag, a grid-empty check and an asynchronous Excel export for a
 * details view.
 */
using System.Threading.Tasks;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IDetailsViewModel
    {
        bool Permission_Excel { get; set; }

        bool DgvIsEmptyOrNull();
        Task ExecuteExportExcelAsync();
    }   
}
