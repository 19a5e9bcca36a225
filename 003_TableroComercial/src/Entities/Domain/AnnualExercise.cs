/*
 * Pairs an identifier with a year number, both plain unvalidated integers.
 */
namespace Tablero_Comercial.Entities.Domain
{
    internal class AnnualExercise
    {
        public int Id { get; set; }
        public int Year { get; set; }
    }
}
