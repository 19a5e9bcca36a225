/*
 * Extension methods that turn two enums into SQL fragments through fixed lookup tables. A product
 * classification becomes an extra selected column, and a credit option becomes an id list for an
 * IN clause.
 */
using System.Collections.Generic;
using Tablero_Comercial.Entities.Database;

namespace Tablero_Comercial.Domain.Converters
{
    static class MyEnumExtensions
    {
        /// <summary>
        /// Classification maps to "" so no column is added. Each other entry starts with a comma so
        /// it can follow an existing select list.
        /// </summary>
        private static readonly Dictionary<ClassificatioProduct, string> EnumToStringClass = new Dictionary<ClassificatioProduct, string>
            {
                { ClassificatioProduct.Classification, "" } ,
                { ClassificatioProduct.Classification1, ", p.CIDVALORCLASIFICACION1" },
                { ClassificatioProduct.Classification2, ", p.CIDVALORCLASIFICACION2" },
                { ClassificatioProduct.Classification3, ", p.CIDVALORCLASIFICACION3" },
                { ClassificatioProduct.Classification4, ", p.CIDVALORCLASIFICACION4" },
                { ClassificatioProduct.Classification5, ", p.CIDVALORCLASIFICACION5" },
                { ClassificatioProduct.Classification6, ", p.CIDVALORCLASIFICACION6" }
            };

        /// <summary>
        /// AllConcept yields "0,1" so an IN clause matches both cash and credit documents.
        /// </summary>
        private static readonly Dictionary<DocCredito, string> EnumToStrinConcept = new Dictionary<DocCredito, string>()
            {
                { DocCredito.AllConcept, "0,1" },
                { DocCredito.Credito,    "1"   },
                { DocCredito.Contado,    "0"   }
            };

        public static string ToFriendlyString(this ClassificatioProduct enumValue)
        {
            // The dictionary indexer throws KeyNotFoundException for a value not in the table,
            // such as an integer cast to the enum.
            return EnumToStringClass[enumValue];
        }

        public static string ToFriendlyString(this DocCredito enumValue)
        {
            return EnumToStrinConcept[enumValue];
        }
    }
}
