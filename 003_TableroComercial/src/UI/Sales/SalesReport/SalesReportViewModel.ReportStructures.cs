/*
 * Builds the pieces used to export sales reports to Excel. It produces total-row cell values as
 * SUM or SUMIF formula strings and comma-joined cell addresses for styling a total row. It also
 * defines holder classes for worksheet state and report layouts. GenerateTotalBar walks the
 * columns in order and yields exactly one value per column, so its output lines up with the
 * columns by position. The worksheet holders track the current sheet and row counters and release
 * the COM worksheet on Dispose. The InfoCase classes bundle the delegates and column definitions
 * that describe one detailed or summarized report layout.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept;

using Tablero_Comercial.Domain.Utilities;
using static Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept.ContentConceptView;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    #region Estructura de clases
    partial class SalesReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// Se genera una cadena general para los totales
        /// </summary>
        /// <param name="InitialRowData"></param>
        /// <param name="FinalRowData"></param>
        /// <returns></returns>
        IEnumerable<object> GenerateTotalBar(int InitialRowData, int FinalRowData, IEnumerable<ColumnInfoExportExcel> columns, uint indexLabel, string LabelTotal, string paramCondition = null, uint columnCondition = 0)
        {
            // A null column list yields an empty sequence, not null; because this is an iterator,
            // the check only runs when the result is first enumerated.
            if (columns == null) yield break;

            // Column positions are counted from 1, matching Excel's first column, so each column's
            // place in the list maps straight to a column letter; indexLabel is compared against
            // this same 1-based count.
            uint indexControl = 1;

            // Worked out once before the loop; when columnCondition is 0 it stays empty and only
            // plain SUM formulas are produced.
            string columnConditionString = columnCondition > 0 ? UtilitiesForExcel.GetExcelColumnName((int)columnCondition) : string.Empty;

            foreach (var report in columns)
            {
                // A total column wins over the label: if the column at indexLabel also requires a
                // total, it gets a formula and LabelTotal is never emitted.
                if (report.RequireTotal)
                {
                    var excelName = UtilitiesForExcel.GetExcelColumnName((int)indexControl);

                    if (paramCondition == null || columnCondition == 0)
                    {
                        // For the third column with data rows 5 to 20, and with GetExcelColumnName
                        // giving C for 3, this yields =SUM(C5:C20).
                        yield return $"=SUM({excelName}{InitialRowData}:{excelName}{FinalRowData})";
                    }
                    else
                    {
                        // The condition column is written with a leading $ while the summed column
                        // is not; with columnCondition 2 (B), paramCondition X, the third column
                        // and rows 5 to 20 this yields =SUMIF($B5:$B20,"X",C5:C20).
                        yield return $"=SUMIF(${columnConditionString}{InitialRowData}:${columnConditionString}{FinalRowData},\"{paramCondition}\",{excelName}{InitialRowData}:{excelName}{FinalRowData})";
                    }
                }

                else if (indexControl == indexLabel)
                {
                    // Only the non-total column whose 1-based position equals indexLabel gets the
                    // label; an indexLabel of 0 or past the last column means no label at all.
                    yield return LabelTotal;
                }
                else
                {
                    // Blank entries keep every later value aligned with its column.
                    yield return string.Empty;
                }

                // Advanced for every column, totalled or not, so the column letter always reflects
                // the column's position.
                indexControl++;
            }

        }

        /// <summary>
        /// Se obtiene el rango sengún los datos 
        /// </summary>
        /// <param name="indexsInRangeColumnsTotal"></param>
        /// <returns></returns>
        IEnumerable<string> GetRangesInStringForStyleTotalBar(IEnumerable<RangeConsecutiveNumber> indexsInRangeColumnsTotal, int rowTotal)
        {
            // Unlike GenerateTotalBar, a null input gives back null rather than an empty sequence,
            // so callers must check for it.
            if (indexsInRangeColumnsTotal == null) return null;

            // SplitInSegments groups the ranges into chunks sized by MaxRangesByExcelRange; each
            // chunk becomes one comma-separated address string.
            var consecutives = indexsInRangeColumnsTotal.SplitInSegments(MaxRangesByExcelRange);

            // A one-column segment becomes a single cell, a wider one a span on the same row;
            // segments (2,2) and (4,6) on row 30 give B30,D30:F30. The Select is lazy, so the
            // strings are built only when enumerated.
            return consecutives?.Select(consecutiveSplit => 
            string.Join(",", consecutiveSplit?.Select(segment =>
                segment.Left == segment.Right
                    ? $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}"
                    : $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}:{UtilitiesForExcel.GetExcelColumnName(segment.Right)}{rowTotal}")));

        }

        /// <summary>
        /// Running sums of units, net, discount, tax and total for sales rows. GetSeedZero builds a
        /// new all-zero instance on every call, so separate accumulations never share a seed
        /// object.
        /// </summary>
        class AccumulateValuesSales
        {
            public double AcuUnits { get; set; }
            public double AcuNet { get; set; }
            public double AcuDiscount { get; set; } 
            public double AcuTax { get; set; } 
            public double AcuTotal { get; set; }

            public static AccumulateValuesSales GetSeedZero() => new AccumulateValuesSales()
            {
                AcuUnits = 0,
                AcuNet = 0,
                AcuDiscount = 0,
                AcuTax = 0,
                AcuTotal = 0
            };
        }

        /// <summary>
        /// Holds one output worksheet together with the row where data starts and the row currently
        /// being written. Dispose releases the COM reference but leaves the Worksheet property set,
        /// so the instance should not be used after disposal.
        /// </summary>
        class WorksheetPropertiesSales : IDisposable
        {
            public Worksheet Worksheet { get; set; }

            public int RowInitialValues { get; set; } = 0;

            public int RowIteration { get; set; } = 0;

            public void Dispose()
            {
                if (Worksheet != null)
                { 
                    // Drops the .NET wrapper's reference to the COM worksheet; without it the
                    // Excel object stays referenced until the wrapper is garbage-collected.
                    Marshal.ReleaseComObject(Worksheet);
                }
                
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Detailed-report variant. Besides the sheet and row counters, it records the sheet number
        /// and the first and last rows of data segments and entity titles. It also holds flags for
        /// which extra detail rows (characteristics, lots, series, pedimentos) the layout needs.
        /// The lists are get-only and created with the object, so callers add to them rather than
        /// replace them.
        /// </summary>
        class WorksheetPropertiesSalesDetailed : IDisposable
        {
            public int NumberSheet { get; set; } = 0;
            public Worksheet Worksheet { get; set; }

            public List<(int rowIni, int rowFin)> SegmentsData { get; } = new List<(int rowIni, int rowFin)>();

            public List<(int LowerValue, int HighValue)> TitlesEntity { get; } = new List<(int LowerValue, int HighValue)>();

            public int RowInitialValues { get; set; } = 0;

            public int RowIteration { get; set; } = 0;

            public bool RequireCharacteristic { get; set; }

            public bool RequireLotes { get; set; }
            public bool RequireSeries { get; set; }

            public bool RequirePedimentos { get; set; }

            public void Dispose()
            {
                if (Worksheet != null)
                {
                    Marshal.ReleaseComObject(Worksheet);
                }

                // Clearing the lists and setting Worksheet to null means a disposed instance
                // reports null instead of handing out a released COM object.
                SegmentsData?.Clear();

                TitlesEntity?.Clear();

                Worksheet = null;

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Informacion de columnas para la exportacion a excel
        /// </summary>
        partial class ColumnInfoExportExcel
        {
            /// <summary>
            /// Value written into the column's title cell. RequireTotal is the flag
            /// GenerateTotalBar reads to choose between a formula, the label or a blank.
            /// </summary>
            public object CellTitleData { get; set; }
            public bool RequireTotal { get; set; }
            /// <summary>
            /// Formatting actions applied to the column's Range; as a HashSet, the same delegate
            /// instance is kept only once.
            /// </summary>
            public HashSet<Action<Range>> ActionsOnColumn { get; set; }

            /// <summary>
            /// Si esta llave no es nula, se indica que la propiedad debe ser formateada según el contexto del OwnerData.
            /// </summary>
            public string KeyContextGroup { get; set; }
        }

        /// <summary>
        /// Describes one detailed-report layout. It covers how movements are grouped and ordered,
        /// and how titles are inserted, returning the first data row and the number of worksheets
        /// to create. It also holds the column definitions and mappers that turn movements,
        /// characteristics and layers into row values. Builders for the per-entity and general
        /// total bars and for style ranges complete it. Everything is set once in the constructor
        /// and is read-only afterwards.
        /// </summary>
        class InfoCaseSalesDetailed
        {
            public InfoCaseSalesDetailed
            (
                Func<MovementDetail, object> groupBySelector,

                Func<HeaderEnumerable<MovementDetail>, object> orderBySelector,

                Func<Workbook, Worksheet, FilterReport, List<object>, (int IndexInitialForData, int NumberRequireWsCreate)> insertTitles,

                List<ColumnInfoExportExcel> columns,

                Func<MovementDetail, List<List<object>>> mapperHeaderGroup,

                Func<MovementDetail, List<object>> mapperRow_MovementOwner,

                Func<MovementCharacteristic, List<object>> mapperRow_MovementCharacteristics,

                Func<MovementLayer, List<object>> mapperRow_MovementLote,

                Func<(int rowInitialData, int rowFinalData), List<object>> generateTotalBarEntity,

                Func<(int rowInitialData, int rowFinalData), List<object>> generateTotalBarGeneral,

                Func<int, IEnumerable<string>> getRangesSubSplitForStyleTotalBar, 

                List<(Action<Range>, List<RangeConsecutiveNumber>)> combineStyles
            )
            {
                GroupBySelector = groupBySelector;

                OrderBySelector = orderBySelector;

                InsertTitles = insertTitles;

                Columns = columns;

                MapperHeaderGroup = mapperHeaderGroup;

                MapperRow_MovementOwner = mapperRow_MovementOwner;

                MapperRow_MovementCharacteristics = mapperRow_MovementCharacteristics;

                MapperRow_MovementLote = mapperRow_MovementLote;

                GenerateTotalBarEntity = generateTotalBarEntity;

                GenerateTotalBarGeneral = generateTotalBarGeneral;

                GetRangesSubSplitForStyleTotalBar = getRangesSubSplitForStyleTotalBar;
                
                CombineStyles = combineStyles;
                    
            }
            
            #region Propiedades Basicas

            public Func<MovementDetail, object> GroupBySelector { get; }

            public Func<HeaderEnumerable<MovementDetail>, object> OrderBySelector { get; }

            public Func<Workbook, Worksheet, FilterReport, List<object>, (int IndexInitialForData, int NumberRequireWsCreate)> InsertTitles { get; }

            public List<ColumnInfoExportExcel> Columns { get; }

            #endregion


            #region Mappers
            
            /// <summary>
            /// Returns a list of lists, so one movement can yield several header rows, while each
            /// row mapper below yields a single row.
            /// </summary>
            public Func<MovementDetail, List<List<object>>> MapperHeaderGroup { get; }

            public Func<MovementDetail, List<object>> MapperRow_MovementOwner { get; }

            public Func<MovementCharacteristic, List<object>> MapperRow_MovementCharacteristics { get; }

            public Func<MovementLayer, List<object>> MapperRow_MovementLote { get; }

            #endregion

            #region Columnas de totales

            public Func<(int rowInitialData, int rowFinalData), List<object>> GenerateTotalBarEntity { get; }

            public Func<(int rowInitialData, int rowFinalData), List<object>> GenerateTotalBarGeneral { get; }

            /// <summary>
            /// Takes a row number and returns style address strings, the same shape
            /// GetRangesInStringForStyleTotalBar produces for a given row.
            /// </summary>
            public Func<int, IEnumerable<string>> GetRangesSubSplitForStyleTotalBar { get; }

            #endregion

            /// <summary>
            /// Se combinan los estilos indicados en la tupla, pero los indices son el desplazamiento de los indices indicados en el code
            /// </summary>
            public List<( Action<Range>, List<RangeConsecutiveNumber>)> CombineStyles { get; }

        }

        /// <summary>
        /// Describes one summarized-report layout: each group of movements becomes a single mapped
        /// row, and there is one total bar instead of separate entity and general ones. Deconstruct
        /// hands back all eight members in constructor order, so a caller can unpack the layout
        /// with one tuple assignment.
        /// </summary>
        class InfoCaseSalesSummarized
        {
            public InfoCaseSalesSummarized
            (
                Func<MovementDetail, object> groupBySelector,
                Func<HeaderValue<MovementDetail, IEnumerable<object>>, object> orderBySelector,
                Func<Workbook, Worksheet, FilterReport, List<object>, (int IndexInitialForData, int NumberRequireWsCreate)> insertTitles,
                List<ColumnInfoExportExcel> columns,
                Func<IGrouping<object, MovementDetail>, HeaderValue<MovementDetail, IEnumerable<object>>> selectMapperGroupRow,
                Func<(int rowInitialData, int rowFinalData), List<object>> generateTotalBar,
                Func<int, IEnumerable<string>> getRangesSubSplitForStyleTotalBar, 
                List<(Action<Range>, List<RangeConsecutiveNumber>)> combineStyles
            )
            {
                GroupBySelector = groupBySelector;

                OrderBySelector = orderBySelector;

                InsertTitles = insertTitles;

                Columns = columns;

                SelectMapperGroupRow = selectMapperGroupRow;

                GenerateTotalBar = generateTotalBar;

                GetRangesSubSplitForStyleTotalBar = getRangesSubSplitForStyleTotalBar;
                CombineStyles = combineStyles;
            }

            #region Propiedades Basicas
            public Func<MovementDetail, object> GroupBySelector { get; }

            public Func<HeaderValue<MovementDetail, IEnumerable<object>>, object> OrderBySelector { get; }

            public Func<Workbook, Worksheet, FilterReport, List<object>, (int IndexInitialForData, int NumberRequireWsCreate)> InsertTitles { get; }

            public List<ColumnInfoExportExcel> Columns { get; }

            #endregion

            #region Mappers
            /// <summary>
            /// Turns each IGrouping made by GroupBySelector into one HeaderValue. Because
            /// OrderBySelector takes a HeaderValue, ordering applies to the mapped rows and
            /// therefore comes after this mapping.
            /// </summary>
            public Func<IGrouping<object, MovementDetail>, HeaderValue<MovementDetail, IEnumerable<object>>> SelectMapperGroupRow { get; }

            #endregion


            #region Columnas de totales

            public Func<(int rowInitialData, int rowFinalData), List<object>> GenerateTotalBar { get; }

            #endregion

            public Func<int, IEnumerable<string>> GetRangesSubSplitForStyleTotalBar { get; }

            /// <summary>
            /// Se combinan los estilos indicados en la tupla, pero los indices son el desplazamiento de los indices indicados en el code
            /// </summary>
            public List<(Action<Range>, List<RangeConsecutiveNumber>)> CombineStyles { get; }

            /// <summary>
            /// The parts of the layout in constructor order.
            /// </summary>
            public void Deconstruct(out Func<MovementDetail, object> groupBySelector, out Func<HeaderValue<MovementDetail, IEnumerable<object>>, object> orderBySelector,
                out Func<Workbook, Worksheet, FilterReport, List<object>, (int IndexInitialForData, int NumberRequireWsCreate)> insertTitles, out List<ColumnInfoExportExcel> columns,
                out Func<IGrouping<object, MovementDetail>, HeaderValue<MovementDetail, IEnumerable<object>>> selectMapperGroupRow, out Func<(int rowInitialData, int rowFinalData), List<object>> generateTotalBar,
                out Func<int, IEnumerable<string>> getRangesSubSplitForStyleTotalBar, out List<(Action<Range>, List<RangeConsecutiveNumber>)> combineStyles)
            {
                (groupBySelector, orderBySelector, insertTitles, columns) = (GroupBySelector, OrderBySelector, InsertTitles, Columns);
                (selectMapperGroupRow, generateTotalBar, getRangesSubSplitForStyleTotalBar, combineStyles) = (SelectMapperGroupRow, GenerateTotalBar, GetRangesSubSplitForStyleTotalBar, CombineStyles);
            }
        }
        #endregion
    }
}
