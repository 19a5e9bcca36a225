using System;
using System.Collections;
using System.Collections.Generic;
using OfficeOpenXml;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Structure.EntitySalesReport
{
    /// <summary>
    /// One column of a report sheet: its title, whether it closes with a total and the number
    /// format of its values (null keeps the general one).
    /// </summary>
    internal record SheetColumn(string Title, bool RequireTotal = false, string Format = null);

    /// <summary>
    /// Rows of one sheet of a FluentSheetRequest with their columns. The date the heading of the
    /// sheet shows comes from the date iterator, called with the filter's initial and final dates
    /// and the number of the sheet (1, and 2, 3… for the sheets that continue it).
    /// </summary>
    internal abstract class EnumerableSheetModel : IEnumerable<object[]>
    {
        protected EnumerableSheetModel(Func<DateTime, DateTime, int, DateTime> dateIterator)
        {
            DateIterator = dateIterator;
        }

        public Func<DateTime, DateTime, int, DateTime> DateIterator { get; }

        public abstract IReadOnlyList<SheetColumn> Columns { get; }

        public abstract IEnumerator<object[]> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A sheet the EPPlusExportModel adds: its name, the filter its heading describes, its rows,
    /// and the actions run on it once heading and header are written and before the rows are.
    /// </summary>
    internal class FluentSheetRequest
    {
        public FluentSheetRequest(string workSheetName, FilterReport filterReport)
        {
            WorkSheetName = workSheetName;
            FilterReport = filterReport;
        }

        public string WorkSheetName { get; }
        public FilterReport FilterReport { get; }
        public EnumerableSheetModel ProgresiveSalesContexts { get; private set; }

        /// <summary>
        /// Receives the share of rows written, from 0 to 1; null reports nothing.
        /// </summary>
        public IProgress<double> Progress { get; private set; }
        public Action<ExcelWorksheet> BeforeData { get; private set; }

        public FluentSheetRequest WithListProgresiveSalesContexts(EnumerableSheetModel progresiveSalesContexts, IProgress<double> progress)
        {
            ProgresiveSalesContexts = progresiveSalesContexts;
            Progress = progress;
            return this;
        }

        /// <summary>
        /// Each call adds its action after those already given.
        /// </summary>
        public FluentSheetRequest WithActionsOnThisSheetBeforeDataLoad(Action<ExcelWorksheet> beforeData)
        {
            BeforeData += beforeData;
            return this;
        }
    }
}
