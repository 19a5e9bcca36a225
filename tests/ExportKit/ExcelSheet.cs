using System;
using System.IO;
using ClosedXML.Excel;
using Microsoft.Office.Interop.Excel;

namespace TableroComercial.Tests.ExportKit
{
    /// <summary>A new Excel (the stand-in) with one workbook and its first sheet; Saved() reads the .xlsx it writes.</summary>
    public abstract class ExcelSheet : IDisposable
    {
        protected readonly Application Application = new Application();
        protected readonly Workbook Workbook;
        protected readonly Worksheet Worksheet;
        protected readonly string FilePath = Path.Combine(Path.GetTempPath(), $"exportkit-{Guid.NewGuid():N}.xlsx");

        protected ExcelSheet()
        {
            Workbook = Application.Workbooks.Add();
            Worksheet = (Worksheet)Workbook.Worksheets[1];
        }

        protected IXLWorksheet Saved()
        {
            Workbook.SaveAs(FilePath);
            return new XLWorkbook(FilePath).Worksheet(1);
        }

        public void Dispose() => File.Delete(FilePath);
    }
}
