using System.Drawing;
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
    }
}
