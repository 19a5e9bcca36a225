using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Microsoft.Office.Interop.Excel;
using System;

namespace ExportKitAddInMicrosoftOfficeInteropExcel
{
    /// <summary>
    /// Auxiliares para trabalhar com <see cref="Worksheet"/>, que contempla o gerenciamento de páginas do Excel.
    /// </summary>
    public static class WorksheetHelper
    {
        /// <summary>
        /// Formata para Congelamento da linha de separação entre cabeçalho e quando desce os registros na tela.
        /// Também, desativa as linhas de grade e realizar <c>AutoFit</c> nas colunas, como boas práticas de exportação.
        /// </summary>
        /// <param name="worksheet">Página do Excel</param>
        /// <param name="splitRow">Linha que será bloqueada</param>
        /// <param name="incrementProgressValue">Ação opcional para incrementar o progresso do processamento</param>
        /// <remarks>Geralmente, congela em linha 7 a posição pela referência <see cref="Headers.HeaderExportWorksheetBy(ParamsHeaderExportWorksheet)"/></remarks>
        public static void WorksheetAutoFitNoLineSplitRow(this Worksheet worksheet, uint splitRow, Action incrementProgressValue = null)
        {
            // This lock uses a new object on each call, so it never excludes another caller.
            lock (new object())
            {
                worksheet.Activate();
                incrementProgressValue?.Invoke();
                // These properties act on ActiveWindow, so they only affect this worksheet because
                // of the Activate call just before them.
                worksheet.Application.ActiveWindow.DisplayGridlines = false;
                incrementProgressValue?.Invoke();
                // With SplitRow 7 rows 1 to 7 stay visible, and FreezePanes then locks them in
                // place.
                worksheet.Application.ActiveWindow.SplitRow = (int)splitRow;
                incrementProgressValue?.Invoke();
                worksheet.Application.ActiveWindow.FreezePanes = true;
                incrementProgressValue?.Invoke();
            }
            // AutoFit runs after the header rows are written, so merged header cells must already
            // exist when column widths are computed.
            worksheet.Columns.AutoFit();
            incrementProgressValue?.Invoke();
        }
    }
}
