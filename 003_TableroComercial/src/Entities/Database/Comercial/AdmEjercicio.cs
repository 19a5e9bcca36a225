using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database.Comercial
{
    /// <summary>
    /// Fiscal year record of admEjercicios.
    /// </summary>
    class AdmEjercicio
    {
        public int CIDEJERCICIO { get; set; }
        /// <summary>
        /// The year number as an int, separate from the row id CIDEJERCICIO.
        /// </summary>
        public int CEJERCICIO { get; set; }

        public AnnualExercise ToDomain()
        {
            return new AnnualExercise()
            {
                Id = CIDEJERCICIO,
                Year = CEJERCICIO
            };
        }
    }
}
