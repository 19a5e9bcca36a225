namespace Tablero_Comercial.Domain.Utilities
{
    /// <summary>
    /// The text helpers of UtilitiesForExcel as extension methods, for writing codes, names and
    /// column letters inline while filling export arrays.
    /// </summary>
    internal static class UtilitiesForExcelExtensions
    {
        /// <summary>
        /// Code as a TEXT formula that keeps it text in Excel, e.g. "0042" gives
        /// =TEXT("0042","0000*@"); see UtilitiesForExcel.NormaliceTextCodesForExcel.
        /// </summary>
        public static string NormaliceTextCodesForExcel(this string code) => UtilitiesForExcel.NormaliceTextCodesForExcel(code);

        public static string NormaliceTextNamesForExcel(this string name) => UtilitiesForExcel.NormaliceTextNamesForExcel(name);

        /// <summary>
        /// 1-based column number to its letters: 1 is A, 27 is AA.
        /// </summary>
        public static string GetExcelColumnName(this int columnNumber) => UtilitiesForExcel.GetExcelColumnName(columnNumber);
    }
}
