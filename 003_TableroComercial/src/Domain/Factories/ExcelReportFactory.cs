using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Entities.Reports;

namespace Tablero_Comercial.Domain.Factories
{
    static class ExcelReportFactory
    {
        /// <summary>
        /// Columns of a worksheet layout (Entities.Reports.Auxiliars), in column order: the
        /// HeaderPropertyBase held by each of its properties, in the order they are declared, so
        /// the index of a column plus one is its Excel column number.
        /// </summary>
        public static List<HeaderPropertyBase> CreateHeaderPropertyList<T>() where T : new()
        {
            T layout = new T();
            return typeof(T).GetProperties()
                            .Where(property => typeof(HeaderPropertyBase).IsAssignableFrom(property.PropertyType))
                            .OrderBy(property => property.MetadataToken)
                            .Select(property => (HeaderPropertyBase)property.GetValue(layout))
                            .ToList();
        }
    }
}
