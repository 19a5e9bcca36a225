using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Domain
{
    /// <summary>
    /// Columns of the plain movement-detail sheet, taken from the public properties of
    /// MovementDetail.
    /// </summary>
    static class TypeMovementDetail
    {
        public static IEnumerable<PropertyInfo> ElementsInProperties() => typeof(MovementDetail).GetProperties();

        /// <summary>
        /// (name, type name) of each property, in ordinal (ASCII) order of the name.
        /// </summary>
        public static IEnumerable<(string, string)> ElementsInPropertyAsAscii() =>
            ElementsInProperties().Select(p => (p.Name, p.PropertyType.Name)).OrderBy(p => p.Item1, System.StringComparer.Ordinal);
    }
}
