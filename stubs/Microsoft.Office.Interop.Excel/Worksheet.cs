// Stand-in for Microsoft Excel (the host program behind Microsoft.Office.Interop.Excel): a
// worksheet keeps its cells (values, formulas, formats), merges, column widths, auto-filter and
// window settings in memory, with Excel's 1-based rows and columns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class _Worksheet
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal const double StandardWidth = 8.43;

        internal readonly Workbook Book;
        internal Dictionary<(int Row, int Column), Cell> CellMap = new Dictionary<(int Row, int Column), Cell>();
        internal List<(int Row1, int Column1, int Row2, int Column2)> Merges = new List<(int, int, int, int)>();
        internal Dictionary<int, double> Widths = new Dictionary<int, double>();
        internal (Range Range, int Field, object Criteria1)? Filter;
        internal readonly Window Window;

        internal _Worksheet(Workbook workbook, string name)
        {
            Book = workbook;
            Name = name;
            Window = new Window((Worksheet)this);
        }

        public string Name { get; set; }
        public Application Application => Book.App;
        public Tab Tab { get; } = new Tab();

        public Range Cells => Area(1, 1, MaxRows, MaxColumns, RangeKind.Cells);
        public Range Columns => Area(1, 1, MaxRows, MaxColumns, RangeKind.Columns);
        public Range Rows => Area(1, 1, MaxRows, MaxColumns, RangeKind.Rows);

        /// <summary>Range["A1:C3"], Range["A1", "C3"] or Range[cell, cell].</summary>
        public IndexedRange Range => new IndexedRange(Cells);

        /// <summary>The smallest block holding every cell that has a value, a formula or a format.</summary>
        public Range UsedRange => CellMap.Count == 0
            ? Area(1, 1, 1, 1, RangeKind.Cells)
            : Area(CellMap.Keys.Min(k => k.Row), CellMap.Keys.Min(k => k.Column), CellMap.Keys.Max(k => k.Row), CellMap.Keys.Max(k => k.Column), RangeKind.Cells);

        public void Activate()
        {
            Book.ActiveSheet = (Worksheet)this;
            Book.Activate();
        }

        /// <summary>Puts this sheet before Before or after After.</summary>
        public void Move([Optional] object Before, [Optional] object After)
        {
            Book.List.Remove((Worksheet)this);
            Book.List.Insert(new Sheets(Book).Position(Before, After, null), (Worksheet)this);
        }

        /// <summary>Takes this sheet out of its workbook.</summary>
        public void Delete() => Book.List.Remove((Worksheet)this);

        /// <summary>Puts a copy of this sheet, named "Name (2)", before Before or after After.</summary>
        public void Copy([Optional] object Before, [Optional] object After)
        {
            var sheets = new Sheets(Book);
            Book.List.Insert(sheets.Position(Before, After, null), CopyAs(sheets.UniqueName(Name)));
        }

        /// <summary>Saves the whole workbook, as Excel does.</summary>
        public void SaveAs(string Filename) => Book.SaveAs(Filename);

        internal Range Area(int row1, int column1, int row2, int column2, RangeKind kind) =>
            new Range((Worksheet)this, Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2), kind);

        internal Cell Cell(int row, int column, bool create)
        {
            if (!CellMap.TryGetValue((row, column), out var cell) && create)
                CellMap[(row, column)] = cell = new Cell();
            return cell;
        }

        internal (int Row1, int Column1, int Row2, int Column2)? MergeAt(int row, int column) =>
            Merges.Cast<(int Row1, int Column1, int Row2, int Column2)?>()
                .FirstOrDefault(m => m.Value.Row1 <= row && row <= m.Value.Row2 && m.Value.Column1 <= column && column <= m.Value.Column2);

        internal Worksheet CopyAs(string name) => new Worksheet(Book, name)
        {
            CellMap = CellMap.ToDictionary(pair => pair.Key, pair => pair.Value.Copy()),
            Merges = Merges.ToList(),
            Widths = Widths.ToDictionary(pair => pair.Key, pair => pair.Value),
        };
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook workbook, string name) : base(workbook, name)
        {
        }
    }

    public class Tab
    {
        /// <summary>An Excel colour number (BGR) or a System.Drawing.Color.</summary>
        public object Color { get; set; }
    }

    /// <summary>An Excel table; DataBodyRange is its rows without the header row.</summary>
    public class ListObject
    {
        internal ListObject(Range dataBodyRange) => DataBodyRange = dataBodyRange;

        public Range DataBodyRange { get; }
    }

    /// <summary>One cell's contents and formats; a null format is Excel's default.</summary>
    internal class Cell
    {
        public object Value;
        public string Formula;
        public string NumberFormat;
        public object Style;
        public bool Bold, Italic;
        public string FontName;
        public double? FontSize;
        public int? FontColor, Interior, HorizontalAlignment;
        public int Edges; // 1 left, 2 top, 4 right, 8 bottom: continuous thin borders

        public Cell Copy() => (Cell)MemberwiseClone();
    }
}
