using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tablero_Comercial.Entities.Structure.EntitySalesReport
{
    /// <summary>
    /// The parameters of a report as rows: one row per public property of each element, its name
    /// (underscores as spaces) and its value; a list of values goes in one cell, joined by commas.
    /// </summary>
    internal class EnumerableDynamicModelParameters : EnumerableSheetModel
    {
        private static readonly IReadOnlyList<SheetColumn> ColumnsOfParameters = new[] { new SheetColumn("Parámetro"), new SheetColumn("Valores") };

        private readonly IEnumerable<object> validElements;

        public EnumerableDynamicModelParameters(Func<DateTime, DateTime, int, DateTime> dateIterator, IEnumerable<object> validElements) : base(dateIterator)
        {
            this.validElements = validElements;
        }

        public override IReadOnlyList<SheetColumn> Columns => ColumnsOfParameters;

        public override IEnumerator<object[]> GetEnumerator() => validElements
            .SelectMany(element => element.GetType().GetProperties().Select(property => (property.Name, Value: property.GetValue(element))))
            .Select(parameter => new object[]
            {
                parameter.Name.Replace('_', ' '),
                parameter.Value is IEnumerable values && !(parameter.Value is string) ? string.Join(", ", values.Cast<object>()) : parameter.Value
            })
            .GetEnumerator();
    }
}
