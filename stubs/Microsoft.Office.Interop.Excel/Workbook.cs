// Stand-in for Microsoft Excel (the host program behind Microsoft.Office.Interop.Excel):
// workbooks and their sheet collections, kept in memory. SaveAs writes a real .xlsx.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Vbe.Interop;

namespace Microsoft.Office.Interop.Excel
{
    public class _Workbook
    {
        internal readonly ApplicationClass App;
        internal readonly List<Worksheet> List = new List<Worksheet>();
        internal Worksheet ActiveSheet;
        internal string FullName;
        internal int SheetsCreated;

        internal _Workbook(ApplicationClass application)
        {
            App = application;
            Sheets = new Sheets((Workbook)this);
        }

        public Sheets Worksheets => Sheets;
        public Sheets Sheets { get; }
        public Application Application => App;

        /// <summary>
        /// "Trust access to the VBA project object model" is off in this Excel, so reaching the
        /// project fails as Excel fails then (HRESULT 0x800A03EC).
        /// </summary>
        public VBProject VBProject =>
            throw new COMException("Programmatic access to Visual Basic Project is not trusted", unchecked((int)0x800A03EC));

        public void Activate() => App.ActiveWorkbook = (Workbook)this;

        /// <summary>Always writes the Open XML workbook format (.xlsx), whatever FileFormat says.</summary>
        public void SaveAs([Optional] object Filename, [Optional] object FileFormat, [Optional] object Password,
            [Optional] object WriteResPassword, [Optional] object ReadOnlyRecommended, [Optional] object CreateBackup,
            [Optional, DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode, [Optional] object ConflictResolution,
            [Optional] object AddToMru, [Optional] object TextCodepage, [Optional] object TextVisualLayout, [Optional] object Local)
        {
            FullName = System.IO.Path.GetFullPath((string)Filename);
            XlsxFile.Save((Workbook)this, FullName);
        }

        public void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook)
        {
            if (SaveChanges is not Missing && Convert.ToBoolean(SaveChanges) && (Filename is string || FullName != null))
                SaveAs(Filename as string ?? FullName);
            App.Workbooks.List.Remove((Workbook)this);
            if (App.ActiveWorkbook == this)
                App.ActiveWorkbook = App.Workbooks.List.LastOrDefault();
        }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(ApplicationClass application) : base(application)
        {
        }
    }

    /// <summary>The interop's Worksheets collection type; the stand-in's workbooks hand out Sheets.</summary>
    public interface Worksheets
    {
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook) => this.workbook = workbook;

        /// <summary>A 1-based position or a sheet name.</summary>
        public dynamic this[object Index] => Index is string name
            ? workbook.List.First(sheet => string.Equals(sheet.Name, name, StringComparison.OrdinalIgnoreCase))
            : workbook.List[Convert.ToInt32(Index) - 1];

        public int Count => workbook.List.Count;

        /// <summary>Adds one sheet before Before, after After, or else before the active sheet, and activates it.</summary>
        public dynamic Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type)
        {
            var sheet = new Worksheet(workbook, $"Sheet{++workbook.SheetsCreated}");
            workbook.List.Insert(Position(Before, After, workbook.ActiveSheet), sheet);
            sheet.Activate();
            return sheet;
        }

        /// <summary>Copies every sheet of the workbook to the place given, each named "Name (2)".</summary>
        public void Copy([Optional] object Before, [Optional] object After)
        {
            var at = Position(Before, After, null);
            foreach (var sheet in workbook.List.ToList())
                workbook.List.Insert(at++, sheet.CopyAs(UniqueName(sheet.Name)));
        }

        public IEnumerator GetEnumerator() => workbook.List.ToList().GetEnumerator();

        internal int Position(object before, object after, Worksheet otherwiseBefore) =>
            before is Worksheet b ? workbook.List.IndexOf(b)
            : after is Worksheet a ? workbook.List.IndexOf(a) + 1
            : otherwiseBefore == null ? workbook.List.Count : workbook.List.IndexOf(otherwiseBefore);

        internal string UniqueName(string name)
        {
            var n = 2;
            while (workbook.List.Any(sheet => sheet.Name == $"{name} ({n})"))
                n++;
            return $"{name} ({n})";
        }
    }
}
