using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.Domain.Utilities
{
    /// <summary>
    /// Colours of the data blocks of a report sheet.
    /// </summary>
    class ControlFormatSheet
    {
        /// <summary>
        /// Totals rows take the colours of the column headers chosen in the preferences.
        /// </summary>
        public static Color ColorsExcelStandar_Data_Totals => RuntimeEnvironment.InteriorColorHeaders;
        public static Color ColorsExcelStandar_Font_Data_Totals => RuntimeEnvironment.FontColorHeaders;

        /// <summary>
        /// Fills rows iniRow to finRow, from column A to the column given, with the colours given.
        /// </summary>
        public static void ColorFormatSheetToData(Excel._Worksheet worksheet, Color interior, Color font, int iniRow, int finRow, int columns)
        {
            Excel.Range range = worksheet.Range[$"A{iniRow}:{UtilitiesForExcel.GetExcelColumnName(columns)}{finRow}"];
            range.Interior.Color = ColorTranslator.ToOle(interior);
            range.Font.Color = ColorTranslator.ToOle(font);
        }

        private Task<List<int>> _batchTitleRows;

        /// <summary>
        /// Starts finding, in the background, the rows of a block whose cells from indexColumnIni
        /// on are all empty: the title rows of the block's groups.
        /// </summary>
        public void BeginInvokeBatchProcesingSheet(List<object[]> rows, int indexColumnIni) =>
            _batchTitleRows = Task.Run(() => rows
                .Select((row, index) => (row, index))
                .Where(x => x.row.Skip(indexColumnIni - 1).All(cell => string.IsNullOrEmpty(cell?.ToString())))
                .Select(x => x.index)
                .ToList());

        /// <summary>
        /// Waits for the rows found by BeginInvokeBatchProcesingSheet (none when it was not
        /// started).
        /// </summary>
        public List<int> GetResultBatchProcesingSheet() => _batchTitleRows?.Result ?? new List<int>();
    }
}
