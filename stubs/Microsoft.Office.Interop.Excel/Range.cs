// Stand-in for Microsoft Excel (the host program behind Microsoft.Office.Interop.Excel): ranges
// of cells on a worksheet, with Excel's rules that callers rely on: 1-based rows and columns,
// "A1:C3" addresses, a value that starts with "=" being a formula, a merge keeping only its
// top-left value. Formulas are kept as text and not computed here: Value reads null for them,
// and the saved .xlsx carries them for Excel to compute. Row heights are not kept. As in the
// interop assembly, COM indexed properties (Range[...], End[...]) are properties returning an
// object with an indexer, and object-typed members are dynamic.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    internal enum RangeKind { Cells, Rows, Columns }

    public class _Range
    {
        internal readonly Worksheet Sheet;
        internal readonly int Row1, Column1, Row2, Column2;
        internal readonly RangeKind Kind;

        internal _Range(Worksheet sheet, int row1, int column1, int row2, int column2, RangeKind kind)
        {
            (Sheet, Row1, Column1, Row2, Column2, Kind) = (sheet, row1, column1, row2, column2, kind);
        }

        /// <summary>Range["A1"] counted from this range's top-left cell.</summary>
        public IndexedRange Range => new IndexedRange((Range)this);
    }

    public class Range : _Range
    {
        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2, RangeKind kind)
            : base(sheet, row1, column1, row2, column2, kind)
        {
        }

        /// <summary>
        /// [row, column] counted from the top-left cell; [i] is the i-th column of Columns, the
        /// i-th row of Rows, or else the i-th cell row by row. Setting it sets the cell's Value.
        /// </summary>
        public dynamic this[object RowIndex, [Optional] object ColumnIndex]
        {
            get => At(RowIndex, ColumnIndex);
            set => At(RowIndex, ColumnIndex).Value = value;
        }

        /// <summary>The cells of this range.</summary>
        public Range Cells => Sheet.Area(Row1, Column1, Row2, Column2, RangeKind.Cells);

        public dynamic Value
        {
            get => Read(cell => cell.Formula == null ? cell.Value : null);
            set => Write(value);
        }

        public void set_Value(object RangeValueDataType, object value) => Value = value;

        /// <summary>As Value, with dates read as serial numbers.</summary>
        public dynamic Value2
        {
            get => Read(cell => cell.Formula != null ? null : cell.Value is DateTime date ? date.ToOADate() : cell.Value);
            set => Write(value);
        }

        public dynamic Formula
        {
            get => Read(cell => cell.Formula ?? Convert.ToString(cell.Value, CultureInfo.InvariantCulture));
            set => Write(value);
        }

        /// <summary>This Excel's language is English, so local formulas are the same as Formula.</summary>
        public dynamic FormulaLocal { get => Formula; set => Formula = value; }

        public dynamic NumberFormat
        {
            // Only the top-left cell is read, so a range with mixed formats gives that cell's
            // format, where Excel gives null.
            get => First()?.NumberFormat ?? "General";
            set => Format(cell => cell.NumberFormat = Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public dynamic NumberFormatLocal { get => NumberFormat; set => NumberFormat = value; }

        public dynamic HorizontalAlignment
        {
            get => First()?.HorizontalAlignment ?? 1;
            set => Format(cell => cell.HorizontalAlignment = Convert.ToInt32(value));
        }

        public dynamic Style
        {
            get => First()?.Style ?? "Normal";
            set => Format(cell => cell.Style = value);
        }

        public dynamic ColumnWidth
        {
            // Only the first column's width is read; Excel gives null when the columns of the
            // range differ in width.
            get => Sheet.Widths.TryGetValue(Column1, out var width) ? width : _Worksheet.StandardWidth;
            set
            {
                for (var column = Column1; column <= Bounds().LastColumn; column++)
                    Sheet.Widths[column] = Convert.ToDouble(value);
            }
        }

        public Font Font => new Font(this);
        public Interior Interior => new Interior(this);
        public Borders Borders => new Borders(this);

        /// <summary>Rows counts rows, Columns counts columns, any other range counts cells.</summary>
        public int Count => Kind == RangeKind.Rows ? Row2 - Row1 + 1
            : Kind == RangeKind.Columns ? Column2 - Column1 + 1
            : checked((Row2 - Row1 + 1) * (Column2 - Column1 + 1));

        public int Row => Row1;
        public int Column => Column1;
        public Range Rows => Sheet.Area(Row1, Column1, Row2, Column2, RangeKind.Rows);
        public Range Columns => Sheet.Area(Row1, Column1, Row2, Column2, RangeKind.Columns);
        public Range EntireColumn => Sheet.Area(1, Column1, _Worksheet.MaxRows, Column2, RangeKind.Columns);

        /// <summary>End[direction]: the edge of the filled block, as Ctrl+arrow moves.</summary>
        public IndexedEnd End => new IndexedEnd(this);

        /// <summary>Merges the range (each row apart with Across true); only the top-left value stays.</summary>
        public void Merge([Optional] object Across)
        {
            var across = Across is not Missing && Convert.ToBoolean(Across);
            for (var row = Row1; row <= (across ? Row2 : Row1); row++)
            {
                var (bottom, last) = (across ? row : Row2, Bounds().LastColumn);
                if (bottom == row && last == Column1)
                    continue;
                Sheet.Merges.RemoveAll(m => m.Row1 <= bottom && row <= m.Row2 && m.Column1 <= last && Column1 <= m.Column2);
                foreach (var key in Sheet.CellMap.Keys.Where(k => k.Row >= row && k.Row <= bottom && k.Column >= Column1 && k.Column <= last && k != (row, Column1)).ToList())
                    Sheet.CellMap[key].Value = Sheet.CellMap[key].Formula = null;
                Sheet.Merges.Add((row, Column1, bottom, last));
            }
        }

        /// <summary>
        /// Column widths fit the longest text of each column (bold text a tenth wider); cells merged
        /// across columns are left out, as Excel leaves them out. Row heights are not kept.
        /// </summary>
        public dynamic AutoFit()
        {
            var (lastRow, lastColumn) = Bounds();
            if (Kind == RangeKind.Rows)
                return true;
            foreach (var column in Sheet.CellMap
                .Where(p => p.Key.Row >= Row1 && p.Key.Row <= lastRow && p.Key.Column >= Column1 && p.Key.Column <= lastColumn && Text(p.Value).Length > 0
                    && (Sheet.MergeAt(p.Key.Row, p.Key.Column) is not { } merge || merge.Column1 == merge.Column2))
                .GroupBy(p => p.Key.Column))
                Sheet.Widths[column.Key] = Math.Round(column.Max(p => Text(p.Value).Split('\n').Max(line => line.Length) * (p.Value.Bold ? 1.1 : 1.0)), 2);
            return true;
        }

        /// <summary>With no Field, turns the sheet's auto-filter on or off; with a Field, filters this range on it.</summary>
        public dynamic AutoFilter([Optional] object Field, [Optional] object Criteria1, [Optional, DefaultParameterValue(XlAutoFilterOperator.xlAnd)] XlAutoFilterOperator Operator,
            [Optional] object Criteria2, [Optional] object VisibleDropDown)
        {
            // Operator, Criteria2 and VisibleDropDown are ignored, and only one field's criterion
            // is kept, so filtering on a second field replaces the first, where Excel applies each
            // argument and keeps a criterion for each field.
            Sheet.Filter = Field is Missing
                ? Sheet.Filter == null ? (this, 0, null) : null
                : (this, Convert.ToInt32(Field), Criteria1 is Missing ? null : Criteria1);
            return true;
        }

        /// <summary>Removes the cells; the ones to the right move left, or the ones below move up.</summary>
        public dynamic Delete([Optional] object Shift)
        {
            var (lastRow, lastColumn) = Bounds();
            var left = Shift is Missing
                ? Row1 == 1 && Row2 == _Worksheet.MaxRows || !(Column1 == 1 && Column2 == _Worksheet.MaxColumns) && Row2 - Row1 >= Column2 - Column1
                : Convert.ToInt32(Shift) == (int)XlDeleteShiftDirection.xlShiftToLeft;
            (int Row, int Column) Moved((int Row, int Column) key) =>
                left && key.Row >= Row1 && key.Row <= Row2 && key.Column > Column2 ? (key.Row, key.Column - (Column2 - Column1 + 1))
                : !left && key.Column >= Column1 && key.Column <= Column2 && key.Row > Row2 ? (key.Row - (Row2 - Row1 + 1), key.Column)
                : key;
            bool Inside(int row, int column) => row >= Row1 && row <= Row2 && column >= Column1 && column <= Column2;
            Sheet.CellMap = Sheet.CellMap.Where(p => !Inside(p.Key.Row, p.Key.Column)).ToDictionary(p => Moved(p.Key), p => p.Value);
            Sheet.Merges = Sheet.Merges.Where(m => !(m.Row1 <= Row2 && Row1 <= m.Row2 && m.Column1 <= Column2 && Column1 <= m.Column2))
                .Select(m => (Moved((m.Row1, m.Column1)), Moved((m.Row2, m.Column2)))).Select(m => (m.Item1.Row, m.Item1.Column, m.Item2.Row, m.Item2.Column)).ToList();
            if (left && Row1 == 1 && Row2 == _Worksheet.MaxRows)
                Sheet.Widths = Sheet.Widths.Where(w => w.Key < Column1 || w.Key > Column2).ToDictionary(w => w.Key > Column2 ? w.Key - (Column2 - Column1 + 1) : w.Key, w => w.Value);
            return true;
        }

        public dynamic ClearContents()
        {
            foreach (var cell in CellsWithContent())
                cell.Value = cell.Formula = null;
            return true;
        }

        /// <summary>Puts this range on the clipboard for PasteSpecial.</summary>
        public dynamic Copy()
        {
            Sheet.Book.App.Clipboard = this;
            return true;
        }

        /// <summary>Pastes the formats of the copied range, keeping this range's values.</summary>
        public dynamic PasteSpecial(XlPasteType Paste)
        {
            // Paste is ignored: formats are pasted whatever type is passed, where Excel pastes
            // values, formulas or the rest as asked.
            var source = Sheet.Book.App.Clipboard;
            var (lastRow, lastColumn) = source.Bounds();
            for (var row = source.Row1; row <= lastRow; row++)
                for (var column = source.Column1; column <= lastColumn; column++)
                {
                    var target = Sheet.Cell(Row1 + row - source.Row1, Column1 + column - source.Column1, true);
                    var format = source.Sheet.Cell(row, column, false)?.Copy() ?? new Cell();
                    (format.Value, format.Formula) = (target.Value, target.Formula);
                    Sheet.CellMap[(Row1 + row - source.Row1, Column1 + column - source.Column1)] = format;
                }
            return true;
        }

        public dynamic Activate()
        {
            Sheet.Activate();
            return true;
        }

        /// <summary>
        /// Only the sheet is activated and no selection is kept, where Excel's Select selects this
        /// range.
        /// </summary>
        public dynamic Select() => Activate();

        /// <summary>The first cell whose text (or formula) holds What, where * and ? are wildcards; null if none.</summary>
        public Range Find(object What, [Optional] object After, [Optional] object LookIn, [Optional] object LookAt, [Optional] object SearchOrder,
            [Optional, DefaultParameterValue(XlSearchDirection.xlNext)] XlSearchDirection SearchDirection, [Optional] object MatchCase, [Optional] object MatchByte, [Optional] object SearchFormat)
        {
            var (lastRow, lastColumn) = Bounds();
            // After, LookIn, LookAt, MatchByte and SearchFormat are ignored, so a match may be any
            // part of the text and the search starts at the range's first cell; Excel starts after
            // After and honours the other settings.
            var pattern = new Regex(Regex.Escape(What.ToString()).Replace(@"\*", ".*").Replace(@"\?", "."),
                MatchCase is bool exact && exact ? RegexOptions.None : RegexOptions.IgnoreCase);
            var found = Sheet.CellMap
                .Where(p => p.Key.Row >= Row1 && p.Key.Row <= lastRow && p.Key.Column >= Column1 && p.Key.Column <= lastColumn)
                .Select(p => (p.Key, Text: p.Value.Formula ?? Text(p.Value)))
                .Where(p => p.Text.Length > 0 && pattern.IsMatch(p.Text))
                .Select(p => p.Key)
                .OrderBy(k => SearchOrder is XlSearchOrder order && order == XlSearchOrder.xlByColumns ? (k.Column, k.Row) : k)
                .ToList();
            if (found.Count == 0)
                return null;
            var key = SearchDirection == XlSearchDirection.xlPrevious ? found.Last() : found.First();
            return Sheet.Area(key.Row, key.Column, key.Row, key.Column, RangeKind.Cells);
        }

        /// <summary>Sorts the rows of the range by the columns of Key1 and then Key2; blanks go last.</summary>
        public dynamic Sort(object Key1, [Optional, DefaultParameterValue(XlSortOrder.xlAscending)] XlSortOrder Order1, [Optional] object Key2, [Optional] object Type,
            [Optional, DefaultParameterValue(XlSortOrder.xlAscending)] XlSortOrder Order2)
        {
            var (lastRow, lastColumn) = Bounds();
            var rows = Enumerable.Range(Row1, lastRow - Row1 + 1)
                .Select(row => Enumerable.Range(Column1, lastColumn - Column1 + 1).Select(column => Sheet.Cell(row, column, false)).ToArray()).ToList();
            IComparable SortKey(Cell[] row, object key) =>
                key is Range keyCell && row[keyCell.Column1 - Column1]?.Value is { } value
                    ? value is string text ? (IComparable)(1, text.ToUpperInvariant(), 0.0) : (0, "", Convert.ToDouble(value is DateTime date ? date.ToOADate() : value))
                    : (2, "", 0.0);
            IOrderedEnumerable<Cell[]> By(IOrderedEnumerable<Cell[]> sorted, object key, XlSortOrder order) =>
                order == XlSortOrder.xlDescending ? sorted.ThenByDescending(row => SortKey(row, key)) : sorted.ThenBy(row => SortKey(row, key));
            var ordered = rows.OrderBy(row => SortKey(row, Key1).CompareTo((2, "", 0.0)) == 0);
            ordered = By(ordered, Key1, Order1);
            if (Key2 is Range)
                ordered = By(ordered, Key2, Order2);
            foreach (var (row, index) in ordered.ToList().Select((row, index) => (row, index)))
                for (var column = 0; column < row.Length; column++)
                    if (row[column] == null)
                        Sheet.CellMap.Remove((Row1 + index, Column1 + column));
                    else
                        Sheet.CellMap[(Row1 + index, Column1 + column)] = row[column];
            return true;
        }

        /// <summary>Draws a continuous thin border around the outside of the range.</summary>
        public dynamic BorderAround([Optional] object LineStyle, [Optional, DefaultParameterValue(XlBorderWeight.xlThin)] XlBorderWeight Weight,
            [Optional, DefaultParameterValue(XlColorIndex.xlColorIndexAutomatic)] XlColorIndex ColorIndex, [Optional] object Color)
        {
            // LineStyle, Weight, ColorIndex and Color are ignored, where Excel draws the style,
            // weight and colour passed.
            var (lastRow, lastColumn) = Bounds();
            for (var row = Row1; row <= lastRow; row++)
                for (var column = Column1; column <= lastColumn; column++)
                    if (row == Row1 || row == lastRow || column == Column1 || column == lastColumn)
                        Sheet.Cell(row, column, true).Edges |= (column == Column1 ? 1 : 0) | (row == Row1 ? 2 : 0) | (column == lastColumn ? 4 : 0) | (row == lastRow ? 8 : 0);
            return true;
        }

        private Range At(object rowIndex, object columnIndex)
        {
            if (columnIndex is not Missing)
            {
                var column = columnIndex is string letters ? IndexedRange.ColumnNumber(letters) : Convert.ToInt32(columnIndex);
                var row = Row1 + Convert.ToInt32(rowIndex) - 1;
                return Sheet.Area(row, Column1 + column - 1, row, Column1 + column - 1, RangeKind.Cells);
            }
            if (rowIndex is string address)
            {
                Range area = Range[address];
                return Sheet.Area(area.Row1, area.Column1, area.Row2, area.Column2, Kind);
            }
            var i = Convert.ToInt32(rowIndex) - 1;
            var width = Column2 - Column1 + 1;
            return Kind == RangeKind.Columns ? Sheet.Area(Row1, Column1 + i, Row2, Column1 + i, Kind)
                : Kind == RangeKind.Rows ? Sheet.Area(Row1 + i, Column1, Row1 + i, Column2, Kind)
                : Sheet.Area(Row1 + i / width, Column1 + i % width, Row1 + i / width, Column1 + i % width, Kind);
        }

        /// <summary>The last row and column to visit: whole rows and columns stop at the used cells.</summary>
        internal (int LastRow, int LastColumn) Bounds() =>
            (Row2 < _Worksheet.MaxRows ? Row2 : Math.Max(Row1, Sheet.CellMap.Keys.Select(k => k.Row).DefaultIfEmpty(Row1).Max()),
             Column2 < _Worksheet.MaxColumns ? Column2 : Math.Max(Column1, Sheet.CellMap.Keys.Select(k => k.Column).DefaultIfEmpty(Column1).Max()));

        internal Cell First() => Sheet.Cell(Row1, Column1, false);

        /// <summary>Applies a format to every cell of the range.</summary>
        internal void Format(Action<Cell> format)
        {
            var (lastRow, lastColumn) = Bounds();
            for (var row = Row1; row <= lastRow; row++)
                for (var column = Column1; column <= lastColumn; column++)
                    format(Sheet.Cell(row, column, true));
        }

        private IEnumerable<Cell> CellsWithContent()
        {
            var (lastRow, lastColumn) = Bounds();
            return Sheet.CellMap.Where(p => p.Key.Row >= Row1 && p.Key.Row <= lastRow && p.Key.Column >= Column1 && p.Key.Column <= lastColumn)
                .Select(p => p.Value).ToList();
        }

        /// <summary>One cell reads its content; more cells read a 1-based [rows, columns] array.</summary>
        private object Read(Func<Cell, object> content)
        {
            var (lastRow, lastColumn) = Bounds();
            object Of(int row, int column) => Sheet.Cell(row, column, false) is { } cell ? content(cell) : null;
            if (lastRow == Row1 && lastColumn == Column1)
                return Of(Row1, Column1);
            var values = Array.CreateInstance(typeof(object), new[] { lastRow - Row1 + 1, lastColumn - Column1 + 1 }, new[] { 1, 1 });
            for (var row = Row1; row <= lastRow; row++)
                for (var column = Column1; column <= lastColumn; column++)
                    values.SetValue(Of(row, column), row - Row1 + 1, column - Column1 + 1);
            return values;
        }

        /// <summary>A [rows, columns] array fills cell by cell, a one-dimensional array fills each row, one value fills every cell.</summary>
        private void Write(object value)
        {
            var (lastRow, lastColumn) = Bounds();
            for (var row = Row1; row <= lastRow; row++)
                for (var column = Column1; column <= lastColumn; column++)
                {
                    var (i, j) = (row - Row1, column - Column1);
                    if (value is Array { Rank: 2 } table)
                    {
                        // Cells beyond the array's size keep their content here, where Excel fills
                        // them with #N/A.
                        if (i < table.GetLength(0) && j < table.GetLength(1))
                            Put(row, column, table.GetValue(table.GetLowerBound(0) + i, table.GetLowerBound(1) + j));
                    }
                    else if (value is Array list)
                    {
                        if (j < list.Length)
                            Put(row, column, list.GetValue(list.GetLowerBound(0) + j));
                    }
                    else
                        Put(row, column, value);
                }
        }

        /// <summary>Cells covered by a merge, other than its top-left one, keep no value.</summary>
        private void Put(int row, int column, object value)
        {
            if (Sheet.MergeAt(row, column) is { } merge && (merge.Row1, merge.Column1) != (row, column))
                return;
            var cell = Sheet.Cell(row, column, true);
            (cell.Value, cell.Formula) = value is string text && text.StartsWith("=") ? ((object)null, text) : (value, (string)null);
        }

        internal static string Text(Cell cell) => Convert.ToString(cell.Value, CultureInfo.CurrentCulture) ?? "";

        internal static int Bgr(object color) => color is Color drawing ? ColorTranslator.ToWin32(drawing) : Convert.ToInt32(color);
    }

    /// <summary>Range[Cell1, Cell2]: an address ("A1", "A1:C3", "A:C", "3:5") or two cells giving the corners.</summary>
    public class IndexedRange
    {
        private readonly Range origin;

        internal IndexedRange(Range origin) => this.origin = origin;

        public Range this[object Cell1, [Optional] object Cell2]
        {
            get
            {
                var first = Resolve(Cell1);
                if (Cell2 is Missing)
                    return first;
                var second = Resolve(Cell2);
                return origin.Sheet.Area(Math.Min(first.Row1, second.Row1), Math.Min(first.Column1, second.Column1),
                    Math.Max(first.Row2, second.Row2), Math.Max(first.Column2, second.Column2), RangeKind.Cells);
            }
        }

        private Range Resolve(object cell)
        {
            if (cell is Range range)
                return range;
            var parts = ((string)cell).ToUpperInvariant().Split(':')
                .Select(part => Regex.Match(part.Trim(), @"^\$?([A-Z]{0,3})\$?(\d{0,7})$")).ToList();
            // Defined names and sheet-qualified addresses such as Sheet1!A1 fail to match and
            // throw here; Excel resolves both.
            if (parts.Count > 2 || parts.Any(m => !m.Success || m.Length == 0))
                throw new COMException($"Exception from HRESULT: 0x800A03EC ('{cell}' is not a range address)", unchecked((int)0x800A03EC));
            int Column(Match m, int whole) => m.Groups[1].Length == 0 ? whole : origin.Column1 - 1 + ColumnNumber(m.Groups[1].Value);
            int Row(Match m, int whole) => m.Groups[2].Length == 0 ? whole : origin.Row1 - 1 + int.Parse(m.Groups[2].Value);
            return origin.Sheet.Area(Row(parts[0], 1), Column(parts[0], 1),
                Row(parts.Last(), _Worksheet.MaxRows), Column(parts.Last(), _Worksheet.MaxColumns), RangeKind.Cells);
        }

        internal static int ColumnNumber(string letters) => letters.ToUpperInvariant().Aggregate(0, (number, letter) => number * 26 + letter - 'A' + 1);
    }

    public class IndexedEnd
    {
        private readonly Range from;

        internal IndexedEnd(Range from) => this.from = from;

        public Range this[XlDirection Direction]
        {
            get
            {
                var (dr, dc) = Direction == XlDirection.xlUp ? (-1, 0) : Direction == XlDirection.xlDown ? (1, 0) : Direction == XlDirection.xlToLeft ? (0, -1) : (0, 1);
                var (row, column) = (from.Row1, from.Column1);
                bool Inside(int r, int c) => r >= 1 && r <= _Worksheet.MaxRows && c >= 1 && c <= _Worksheet.MaxColumns;
                bool Filled(int r, int c) => from.Sheet.Cell(r, c, false) is { } cell && (cell.Value != null || cell.Formula != null);
                if (Filled(row, column) && Inside(row + dr, column + dc) && Filled(row + dr, column + dc))
                    while (Inside(row + dr, column + dc) && Filled(row + dr, column + dc))
                        (row, column) = (row + dr, column + dc);
                else
                    while (Inside(row + dr, column + dc) && ((row, column) == (from.Row1, from.Column1) || !Filled(row, column)))
                        (row, column) = (row + dr, column + dc);
                return from.Sheet.Area(row, column, row, column, RangeKind.Cells);
            }
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range) => this.range = range;

        public dynamic Bold { get => range.First()?.Bold ?? false; set => range.Format(cell => cell.Bold = Convert.ToBoolean(value)); }
        public dynamic Italic { get => range.First()?.Italic ?? false; set => range.Format(cell => cell.Italic = Convert.ToBoolean(value)); }
        public dynamic Color { get => range.First()?.FontColor ?? 0; set => range.Format(cell => cell.FontColor = Range.Bgr(value)); }
        public dynamic Name { get => range.First()?.FontName ?? "Calibri"; set => range.Format(cell => cell.FontName = Convert.ToString(value)); }
        public dynamic Size { get => range.First()?.FontSize ?? 11.0; set => range.Format(cell => cell.FontSize = Convert.ToDouble(value)); }
    }

    public class Interior
    {
        private readonly Range range;

        internal Interior(Range range) => this.range = range;

        /// <summary>An Excel colour number (BGR); 16777215, white, where no fill is set.</summary>
        public dynamic Color { get => range.First()?.Interior ?? 16777215; set => range.Format(cell => cell.Interior = Range.Bgr(value)); }
    }

    public class Borders
    {
        private readonly Range range;

        internal Borders(Range range) => this.range = range;

        /// <summary>xlContinuous puts a thin border on every side of every cell; any other style removes them.</summary>
        public dynamic LineStyle
        {
            // Only a first cell with all four edges reads as continuous; a range of mixed cells
            // reads its first cell, where Excel gives null for mixed borders.
            get => range.First()?.Edges == 15 ? XlLineStyle.xlContinuous : XlLineStyle.xlLineStyleNone;
            set => range.Format(cell => cell.Edges = Convert.ToInt32(value) == (int)XlLineStyle.xlContinuous ? 15 : 0);
        }
    }
}
