/*
 * A month of a period, as an id and its text.
 */
namespace Tablero_Comercial.Entities.Domain
{
    class PeriodMonth
    {
        #region Helpers
        public int Id { get; set; }

        public string Month { get; set; }
        #endregion
    }
}
