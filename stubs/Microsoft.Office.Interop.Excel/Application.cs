// Stand-in for Microsoft Excel (the host program behind Microsoft.Office.Interop.Excel):
// Application, its Workbooks and its window. Everything lives in memory; Workbook.SaveAs writes
// a real .xlsx through ClosedXML (XlsxFile.cs). As in the interop assembly, Application is an
// interface whose CoClass is ApplicationClass, so `new Application()` starts one.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Application Application { get; }
        Workbooks Workbooks { get; }
        Window ActiveWindow { get; }
        Range Cells { get; }
        IndexedRange Range { get; }
        object StatusBar { get; set; }
        bool DisplayAlerts { get; set; }
        bool ScreenUpdating { get; set; }
        bool EnableEvents { get; set; }
        XlCalculation Calculation { get; set; }
        object Run(object Macro);
        void Quit();
    }

    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application
    {
    }

    [Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass : Application
    {
        internal Workbook ActiveWorkbook;
        internal Range Clipboard;

        public ApplicationClass() => Workbooks = new Workbooks(this);

        public Application Application => this;
        public Workbooks Workbooks { get; }
        public Window ActiveWindow => ActiveWorkbook?.ActiveSheet.Window;
        /// <summary>The cells of the active sheet.</summary>
        public Range Cells => ActiveWorkbook.ActiveSheet.Cells;
        /// <summary>Range[...] of the active sheet.</summary>
        public IndexedRange Range => ActiveWorkbook.ActiveSheet.Range;
        public object StatusBar { get; set; } = false;
        public bool DisplayAlerts { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;

        // No workbook here holds VBA code, so every macro name is unknown, as Excel reports it.
        public object Run(object Macro) =>
            throw new COMException($"Cannot run the macro '{Macro}'. The macro may not be available in this workbook or all macros may be disabled.", unchecked((int)0x800A03EC));

        public void Quit()
        {
            Workbooks.List.Clear();
            ActiveWorkbook = null;
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> List = new List<Workbook>();
        private readonly ApplicationClass application;

        internal Workbooks(ApplicationClass application) => this.application = application;

        /// <summary>A new workbook has one empty sheet, "Sheet1"; the template is not used.</summary>
        public Workbook Add([Optional] object Template)
        {
            var workbook = new Workbook(application);
            workbook.Sheets.Add();
            return Opened(workbook);
        }

        public Workbook Open(string Filename)
        {
            var workbook = new Workbook(application) { FullName = Filename };
            XlsxFile.Load(workbook, Filename);
            return Opened(workbook);
        }

        private Workbook Opened(Workbook workbook)
        {
            List.Add(workbook);
            application.ActiveWorkbook = workbook;
            return workbook;
        }
    }

    /// <summary>The view settings of one sheet: its split, frozen panes and gridlines.</summary>
    public class Window
    {
        private readonly Worksheet sheet;

        internal Window(Worksheet sheet) => this.sheet = sheet;

        public int SplitRow { get; set; }
        public bool FreezePanes { get; set; }
        public bool DisplayGridlines { get; set; } = true;

        public object Activate()
        {
            sheet.Activate();
            return true;
        }
    }
}
