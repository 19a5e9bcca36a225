/*
 * Builds a Classification for a range of classifier numbers, with one Classifier per number,
 * reading each name and its value list from the classification repository. The constants give the
 * four six-number ranges used for agents, customers, suppliers and products.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Domain.Utilities
{
    internal class UtilitiesForClassifiers
    {
        internal const int MIN_CLA_PRODUCT = 25;
        internal const int MAX_CLA_PRODUCT = 30;
        internal const int MIN_CLA_CUSTOMER = 7;
        internal const int MAX_CLA_CUSTOMER = 12;
        internal const int MIN_CLA_SUPPLIER = 13;
        internal const int MAX_CLA_SUPPLIER = 18;
        internal const int MIN_CLA_AGENT = 1;
        internal const int MAX_CLA_AGENT = 6;

        /// <summary>
        /// Fills array slots from 0 upward in order. For min 25 and max 30, numbers 25..30 land in
        /// slots 0..5, so the array needs max - min + 1 slots. Every selection starts empty.
        /// </summary>
        internal static async Task<Classification> GetClassificationAsync(int min, int max)
        {
            IClassificationRepository ClassificationRepository = new ClassificationRepository();
            Classification classification = new Classification();
            int index = 0;
            for (int i = min; i <= max; i++)
            {
                classification.ArrayOfClassifier[(index)] = new Classifier { Name = await ClassificationRepository.GetNameClassification(i), ValuesNotSelect = await ClassificationRepository.GetValuesClasification(i), ValuesSelect = new List<ClassificationValue>() };
                index++;
            }
            return classification;
        }
    }
}
