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
        /// Ids of the selected values of each slot, in slot order; an empty slot gives null.
        /// </summary>
        public int[][] SelectedId => ArrayOfClassifier.Select(x => x?.ValuesSelect.Select(v => v.Id).ToArray()).ToArray();

        /// <summary>
        /// A null array returns null through the null-conditional operators instead of throwing.
        /// With addEmptyString each list that has values also gets the empty value (id 0), so
        /// records left without a value in that classification pass the filter too; the
        /// classifiers' own lists are not changed.
        /// </summary>
        public static List<ClassificationValue>[] ConvertToListArrayFromArrayClassfier(Classifier[] arrayOfClassifier, bool IsInValueSelect = true, bool addEmptyString = false) 
        {
            var result = IsInValueSelect
                ? arrayOfClassifier?.Select(x => x.ValuesSelect)?.ToArray()
                : arrayOfClassifier?.Select(x => x.ValuesNotSelect)?.ToArray();
            if (addEmptyString)
                result = result?.Select(x => x?.Count > 0 ? x.Concat(new[] { new ClassificationValue { Id = 0, Code = string.Empty, Description = string.Empty } }).ToList() : x).ToArray();
            return result;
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
