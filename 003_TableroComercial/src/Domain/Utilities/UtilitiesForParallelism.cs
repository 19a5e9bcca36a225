using System;
using System.Threading.Tasks;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.Domain.Utilities
{
    internal class UtilitiesForParallelism
    {
        public static ParallelOptions GetParallelOptionsFromPercentProcessor ()
        {
            return new ParallelOptions()
            {
                MaxDegreeOfParallelism = GetDegreeOfParallelismFromPercentProcessor()
            };
        }

        public static int GetDegreeOfParallelismFromPercentProcessor()
        {
            double percent = Settings.Default.Preference_Global_PercentageOfDegreeOfParallelismInProcessor;

            //Obteniendo el grado aproximado de paralelismo correspondiente según el porcentaje especificado.
            int degreeOfParallelism = (int)Math.Ceiling(Environment.ProcessorCount * percent / 100.0);

            //Si el grado es mayor al total de procesadores, se limita sólo a un paralelismo menos.
            if (degreeOfParallelism >= Environment.ProcessorCount)
                degreeOfParallelism = Environment.ProcessorCount - 1;

            // Zero or negative percentages, or a single-core machine, would give 0 or less, which
            // ParallelOptions rejects; the floor is 1.
            if (degreeOfParallelism <= 0)
                degreeOfParallelism = 1;

            return degreeOfParallelism;
        }
    }
}
