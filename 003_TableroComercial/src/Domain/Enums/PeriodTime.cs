/*
 * Time granularity from Day to Year; the default value is Day.
 */
namespace Tablero_Comercial.Domain.Enums
{
    enum PeriodTime
    {
        Day,
        Week,
        Month,
        Year
    }
}
