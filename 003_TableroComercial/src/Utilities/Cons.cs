using Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.Utilities
{
    /// <summary>
    /// Constants of the reports.
    /// </summary>
    static class Cons
    {
        /// <summary>
        /// Kinds of detail row of a product in the inventory query (its TypeMovement column): lot
        /// (ASSEMBLE), serie (DECOMPOSE) and characteristic (CHANGE) rows.
        /// </summary>
        public static class ProductMovementDb
        {
            public const int ASSEMBLE = (int)TypeMovementForReport.ASSEMBLE;
            public const int DECOMPOSE = (int)TypeMovementForReport.DECOMPOSE;
            public const int CHANGE = (int)TypeMovementForReport.CHANGE;
        }
    }
}
