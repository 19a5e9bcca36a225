/*
 * Keeps six Classifier slots and makes deep copies of them. The static helper takes either the
 * selected or the not-selected list from each classifier in order, so result index i belongs to
 * slot i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.Entities.Domain
{
    internal class Classification : ViewModelBase, ICloneable
    {
        /// <summary>
        /// All six slots start null and must be set before Clone, which calls Clone on each slot.
        /// </summary>
        public Classifier[] ArrayOfClassifier { get; set; } = new Classifier[6];

        /// <summary>
        /// A null array returns null through the null-conditional operators instead of throwing.
        /// </summary>
        public static List<ClassificationValue>[] ConvertToListArrayFromArrayClassfier(Classifier[] arrayOfClassifier, bool IsInValueSelect) 
        {
            if (IsInValueSelect)
                return arrayOfClassifier?.Select(x => x.ValuesSelect)?.ToArray();
            else
                return arrayOfClassifier?.Select(x => x.ValuesNotSelect)?.ToArray();
        }

        public Object Clone()
        {
            return new Classification()
            { 
                ArrayOfClassifier = ArrayOfClassifier.Select(x=>(Classifier)x.Clone()).ToArray()
            };
        }
    }
}
