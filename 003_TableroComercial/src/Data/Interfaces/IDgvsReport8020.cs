/*
 * Declares an Excel permission flag, an 8020 export and an empty check; the generic form adds
 * loading a typed source list together with a sales total.
 */
using System.Collections.Generic;

namespace Tablero_Comercial.Data.Interfaces
{
    interface IDgvsReport8020
    {
        bool Permission_Excel { get; set; }

        void ExportExcel8020();
        bool DgvIsEmptyOrNull();

    }

    interface IDgvsReport8020<T> : IDgvsReport8020
    {
        void LoadData8020(List<T> listOrgin, double SalesAmountTotal);
    }

}
