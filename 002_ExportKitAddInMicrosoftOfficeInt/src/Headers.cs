/*
 * Writes report headers into an Excel worksheet: a title block in rows 1 to 6, one row of column
 * captions, and merged special header cells. Each public method first works out the column names
 * it needs. It then adds a temporary VBA standard module with a generated Sub, runs that Sub
 * through Application.Run, and removes the module. If that path throws a COMException whose
 * ErrorCode equals ReferenceConstants.VBACodeErrorConfidence, it does the same formatting directly
 * through interop Range objects; any other COM error is rethrown. EscapeVBAText prepares text for
 * VBA string literals, and ToVBAIdentifier builds the per-sheet Sub name suffix.
 */
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Microsoft.Office.Interop.Excel;
using Microsoft.Vbe.Interop;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ExportKitAddInMicrosoftOfficeInteropExcel
{
    /// <summary>
    /// Contém métodos auxiliares padrão para criação dos cabeçalhos de exportação para o Excel.
    /// </summary>
    public static class Headers
    {
        /// <summary>
        /// Gera na planilha informada parâmetros, um cabeçalho que contém as seguintes informações:
        /// Nome do sistema, Data de geração, Empresa, Título do relatório.
        /// </summary>
        /// <param name="parameters">Parâmetros de configuração do cabeçalho</param>
        /// <remarks>Use como base o tamanho da faixa de colunas para criação do cabeçalho, por exemplo, para o intervalo
        /// <see cref="ParamsHeaderExportWorksheet.FirstColumn"/> é <c>2</c> e <see cref="ParamsHeaderExportWorksheet.LastColumn"/> é <c>29</c> .</remarks>
        public static void HeaderExportWorksheetBy(this ParamsHeaderExportWorksheet parameters)
        {
            //Processamentos necessários para montar cabeçalho
            var QuantityColumn = parameters.LastColumn - parameters.FirstColumn;

            //A "meio" da planilha, utilizado para referencia coluna de lado esquerdo e direito
            var MiddleColumn = parameters.FirstColumn + (QuantityColumn / 2) + (QuantityColumn % 2);

            // These names are computed once and captured by both local functions, so the VBA and
            // interop paths address the same cells. Example: FirstColumn 2 and LastColumn 29 give
            // QuantityColumn 27 and MiddleColumn 2 + 13 + 1 = 16, so the left block ends at column
            // 16 and the date block starts at column 17. LastColumn must not be below FirstColumn,
            // because the uint difference would wrap around.
            var sFirstColumn = ColumnsHelper.GetExcelColumnName(parameters.FirstColumn);//inicio primeira célula
            var sMiddleLeft = ColumnsHelper.GetExcelColumnName(MiddleColumn);//centro até a primeira coluna das informações a direita
            var sMiddleRight = ColumnsHelper.GetExcelColumnName(MiddleColumn + 1);//inicio da coluna até ao centro direito
            var sLastColumn = ColumnsHelper.GetExcelColumnName(parameters.LastColumn);//coluna final

            try
            {
                MainProcessAboveVBA();
            }
            catch (COMException ex)
            {
                // Only this error code selects the interop fallback. ReferenceConstants documents
                // it as the failure raised when VBA project access is not trusted.
                if (ex.ErrorCode == ReferenceConstants.VBACodeErrorConfidence)
                {
                    MainProcessBackupVBA();
                }
                else
                {
                    // Every other COM error propagates to the caller, and no header is written.
                    throw ex;
                }
            }

            // The macro runs inside Excel in a single Run call. The module is removed afterwards,
            // whether Run returns or throws.
            void MainProcessAboveVBA()
            {
                // Adds a new standard module to the workbook's VBProject, and the generated Sub is
                // placed in it.
                using(var vbaModule = new ComWrapper<VBComponent>(
                    parameters.Workbook.VBProject.VBComponents.Add(vbext_ComponentType.vbext_ct_StdModule)))
                {
                    // The Sub's lines are joined with CRLF. Every user text goes through
                    // EscapeVBAText so it stays inside its VBA string literal. The DATE formula
                    // uses the custom format yyyy,MM,dd, which produces zero-padded year, month
                    // and day arguments, so the cell holds an Excel date value rather than text.
                    vbaModule.ObjectCOM.CodeModule.AddFromString(String.Join(ReferenceConstants.LineBreakRegular,
                    [$"Sub InsertHeaderExportWorksheet{ToVBAIdentifier(parameters.Worksheet.Name)}()",
                    $" Set currentWS = ThisWorkbook.Worksheets(\"{parameters.Worksheet.Name}\")",

                    $" Set rangeSystemDescription = currentWS.Range(\"{sFirstColumn}1:{sMiddleLeft}1\")",
                    "  rangeSystemDescription.Merge",
                    $"  rangeSystemDescription.Value = \"{EscapeVBAText(parameters.SystemName)} v{EscapeVBAText(parameters.SystemVersion)}\"",
                    "  rangeSystemDescription.HorizontalAlignment = XlHAlign.xlHAlignLeft",
                    " Set rangeSystemDescription = Nothing",

                    $" Set rangeDateGeneration = currentWS.Range(\"{sMiddleRight}1:{sLastColumn}1\")",
                    "  rangeDateGeneration.Merge",
                    $"  rangeDateGeneration.Formula = \"=DATE({parameters.DTGeneration:yyyy,MM,dd})\"",
                    "  rangeDateGeneration.HorizontalAlignment = XlHAlign.xlHAlignRight",
                    " Set rangeDateGeneration = Nothing",

                    $" Set rangeCompany = currentWS.Range(\"{sFirstColumn}2:{sLastColumn}2\")",
                    "  rangeCompany.Merge",
                    $"  rangeCompany.Value = \"{EscapeVBAText(parameters.Company)}\"",
                    " Set rangeCompany = Nothing",

                    $" Set rangeTitleExport = currentWS.Range(\"{sFirstColumn}3:{sLastColumn}3\")",
                    "  rangeTitleExport.Merge",
                    $"  rangeTitleExport.Value = \"{EscapeVBAText(parameters.ExportTitle)}\"",
                    " Set rangeTitleExport = Nothing",

                    $" Set rangeDescription1 = currentWS.Range(\"{sFirstColumn}4:{sLastColumn}4\")",
                    "  rangeDescription1.Merge",
                    $"  rangeDescription1.Value = \"{EscapeVBAText(parameters.DescriptionLabel1)}\"",
                    " Set rangeDescription1 = Nothing",

                    $" Set rangeDescription2 = currentWS.Range(\"{sFirstColumn}5:{sLastColumn}5\")",
                    "  rangeDescription2.Merge",
                    $"  rangeDescription2.Value = \"{EscapeVBAText(parameters.DescriptionLabel2)}\"",
                    " Set rangeDescription2 = Nothing",

                    $" Set rangeAllHeader = currentWS.Range(\"{sFirstColumn}1:{sLastColumn}6\")",
                    "  rangeAllHeader.Font.Bold = True",
                    " Set rangeAllHeader = Nothing",

                    $" Set rangeHeaderCenters = currentWS.Range(\"{sFirstColumn}2:{sLastColumn}5\")",
                    "  rangeHeaderCenters.HorizontalAlignment = XlHAlign.xlHAlignCenter",
                    " Set rangeHeaderCenters = Nothing",

                    " Set currentWS = Nothing",
                    "End Sub"
                    ]));
                    try
                    {
                        // The macro name passed to Run must match the generated Sub header
                        // exactly, so it is built with the same ToVBAIdentifier call.
                        parameters.Worksheet.Application.Run($"InsertHeaderExportWorksheet{ToVBAIdentifier(parameters.Worksheet.Name)}");
                    }
                    finally
                    {
                        // The finally block removes the temporary module from the VBProject
                        // whether Run succeeds or throws.
                        parameters.Workbook.VBProject.VBComponents.Remove(vbaModule.ObjectCOM);
                    }
                }
            }

            // The same steps as the macro above, through the interop objects.
            void MainProcessBackupVBA()
            {
                var currentWS = parameters.Worksheet;

                // Row 1 is split at MiddleColumn: the system name and version are left-aligned on
                // the left side, and the generation date is right-aligned on the right side.
                Range rangeSystemDescription = currentWS.Range[$"{sFirstColumn}1:{sMiddleLeft}1"];
                rangeSystemDescription.Merge();
                // No escaping is needed here, because the value is assigned directly and is not
                // embedded in VBA source.
                rangeSystemDescription.Value = $"{parameters.SystemName} v{parameters.SystemVersion}";
                rangeSystemDescription.HorizontalAlignment = XlHAlign.xlHAlignLeft;

                Range rangeDateGeneration = currentWS.Range[$"{sMiddleRight}1:{sLastColumn}1"];
                rangeDateGeneration.Merge();
                rangeDateGeneration.Formula = $"=DATE({parameters.DTGeneration:yyyy,MM,dd})";
                rangeDateGeneration.HorizontalAlignment = XlHAlign.xlHAlignRight;

                // The array index is row - 2, so rows 2 to 5 receive Company, ExportTitle,
                // DescriptionLabel1 and DescriptionLabel2 in that order.
                string[] rowValues = [parameters.Company, parameters.ExportTitle, parameters.DescriptionLabel1, parameters.DescriptionLabel2];
                for (var row = 2; row <= 5; row++)
                {
                    Range rangeRow = currentWS.Range[$"{sFirstColumn}{row}:{sLastColumn}{row}"];
                    rangeRow.Merge();
                    rangeRow.Value = rowValues[row - 2];
                }

                // Bold covers rows 1 to 6. Centering is limited to rows 2 to 5, so row 1 keeps its
                // left and right alignment.
                currentWS.Range[$"{sFirstColumn}1:{sLastColumn}6"].Font.Bold = true;
                currentWS.Range[$"{sFirstColumn}2:{sLastColumn}5"].HorizontalAlignment = XlHAlign.xlHAlignCenter;
            }
        }

        /// <summary>
        /// Gera as colunas do cabeçalho por VBA.
        /// </summary>
        /// <param name="parameters">Parâmetros de configuração do cabeçalho</param>
        /// <remarks>Cada objeto na propriedade <see cref="ParamsHeaderColumnsWorksheet.ColumnHeaders"/> corresponde a respectiva coluna em index
        /// na ordem que foi adicionada e o final será definido pela quantidade de objetos informados.</remarks>
        public static void HeaderColumnsWorksheetBy(this ParamsHeaderColumnsWorksheet parameters)
        {
            // The captions fill one row starting at LeftColumn. Example: LeftColumn 1 with 5
            // headers ends at column 1 + 5 - 1 = 5. With an empty array the end falls one column
            // left of LeftColumn.
            var sFirstColumn = ColumnsHelper.GetExcelColumnName(parameters.LeftColumn);
            var sLastColumn = ColumnsHelper.GetExcelColumnName(
                parameters.LeftColumn + (uint)parameters.ColumnHeaders.Length - 1);
            try
            {
                MainProcessAboveVBA();
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == ReferenceConstants.VBACodeErrorConfidence)
                {
                    MainProcessBackupVBA();
                }
                else
                {
                    throw ex;
                }
            }

            void MainProcessAboveVBA()
            {
                using(var vbaModule = new ComWrapper<VBComponent>(
                    parameters.Workbook.VBProject.VBComponents.Add(vbext_ComponentType.vbext_ct_StdModule)))
                {
                    // The counter increments once per header as the collection expression
                    // enumerates the Select. This gives HeadersArray indices 0 to n-1, matching
                    // the Dim upper bound of Length - 1.
                    var indexArrayVBA = 0;
                    // The captions are written as a VBA array and assigned to the row range in one
                    // statement. A CRLF inside a caption becomes a quoted Chr(10) concatenation.
                    // Colors are emitted as hex literals in blue-green-red order, which matches
                    // Excel's Color value; for example, pure red (255, 0, 0) becomes &H0000FF,
                    // which is 255. When IsWithAutoFilter is false, the AutoFilter line is left
                    // blank.
                    vbaModule.ObjectCOM.CodeModule.AddFromString(String.Join(ReferenceConstants.LineBreakRegular,
                    [$"Sub InsertHeaderColumnWorksheet{ToVBAIdentifier(parameters.Worksheet.Name)}()",
                    $" Set currentWS = ThisWorkbook.Worksheets(\"{parameters.Worksheet.Name}\")",

                    $" Dim{string.Format(" HeadersArray({0}) As Variant", parameters.ColumnHeaders.Length - 1)}",
                    .. parameters.ColumnHeaders.Select(headerContent => 
                    $"  HeadersArray({indexArrayVBA++}) = \"{EscapeVBAText(headerContent.ToString().Normalize())
                        .Replace(ReferenceConstants.LineBreakRegular, ReferenceConstants.LineBreakReplacementCharacter)}\""),

                    $" Set rangeHeadersColumns = currentWS.Range(\"{sFirstColumn}{parameters.Row}:{sLastColumn}{parameters.Row}\")",

                    "  rangeHeadersColumns.Value = HeadersArray",
                    $"  rangeHeadersColumns.Interior.Color = &H{ parameters.InteriorCellColor.B:X2}{parameters.InteriorCellColor.G:X2}{parameters.InteriorCellColor.R:X2}",
                    $"  rangeHeadersColumns.Font.Color = &H{ parameters.FontColor.B:X2}{parameters.FontColor.G:X2}{parameters.FontColor.R:X2}",
                    "  rangeHeadersColumns.Font.Bold = True",
                    "  rangeHeadersColumns.HorizontalAlignment = XlHAlign.xlHAlignCenter",
                    $"  {(parameters.IsWithAutoFilter? "rangeHeadersColumns.AutoFilter Field:=1, Criteria1:=\"*\", Operator:=xlAnd" : "")}",
                    
                    " Set rangeHeadersColumns = Nothing",
                    " Set currentWS = Nothing",
                    "End Sub"
                    ]));

                    try
                    {
                        // The name passed to Run must match the generated Sub header, so it is
                        // built the same way.
                        parameters.Worksheet.Application.Run($"InsertHeaderColumnWorksheet{ToVBAIdentifier(parameters.Worksheet.Name)}");
                    }
                    finally
                    {
                        // The finally block removes the temporary module whether or not Run
                        // throws.
                        parameters.Workbook.VBProject.VBComponents.Remove(vbaModule.ObjectCOM);
                    }
                }
            }

            // The same steps as the macro above, through the interop objects.
            void MainProcessBackupVBA()
            {
                // The interop fallback reads the same row range as the VBA path.
                Range rangeHeadersColumns = parameters.Worksheet.Range[$"{sFirstColumn}{parameters.Row}:{sLastColumn}{parameters.Row}"];

                // A one-dimensional object array is assigned across a single row, one element per
                // column. CRLF becomes a bare line feed, which Excel treats as a line break inside
                // the cell.
                rangeHeadersColumns.Value = parameters.ColumnHeaders.Select(headerContent => (object)headerContent.ToString().Normalize()
                    .Replace(ReferenceConstants.LineBreakRegular, "\n")).ToArray();
                // ColorTranslator.ToWin32 packs the color as R + G*256 + B*65536, the same value
                // as the BGR hex literal in the macro.
                rangeHeadersColumns.Interior.Color = System.Drawing.ColorTranslator.ToWin32(parameters.InteriorCellColor);
                rangeHeadersColumns.Font.Color = System.Drawing.ColorTranslator.ToWin32(parameters.FontColor);
                rangeHeadersColumns.Font.Bold = true;
                rangeHeadersColumns.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                if (parameters.IsWithAutoFilter)
                {
                    // Adds an AutoFilter on field 1 with the criterion "*" and the xlAnd operator,
                    // the same call the macro makes.
                    rangeHeadersColumns.AutoFilter(1, "*", XlAutoFilterOperator.xlAnd);
                }
            }
        }

        /// <summary>
        /// Merges and styles a cell range for each SpecialHeaderDefinition on the given row, each
        /// with its own value and colors. It uses the same VBA-first, interop-fallback scheme as
        /// the other methods.
        /// </summary>
        public static void SpecialExtraColumnsHeadersBy(Workbook Workbook,
            Worksheet Worksheet, uint Row,  params SpecialHeaderDefinition[] specialHeaders)
        {
            //Primeiro realiza o processamento C#
            var firstProcess = specialHeaders.Select(specialHeader =>
            {
                var sLeftColumn = ColumnsHelper.GetExcelColumnName(specialHeader.LeftColumn);
                // A span above 1 gives a range from LeftColumn to LeftColumn + ColumnSpan - 1; for
                // example, LeftColumn 2 with span 3 ends at column 4. A span of 0 or 1 gives a
                // single cell.
                var rangeCoordinate = specialHeader.ColumnSpan > 1? 
                    $"{sLeftColumn}{Row}:{ColumnsHelper.GetExcelColumnName(
                        specialHeader.LeftColumn + specialHeader.ColumnSpan - 1)}{Row}" : $"{sLeftColumn}{Row}";
                // The query is lazy, so the coordinates are recomputed each time a path enumerates
                // it.
                return (specialHeader, rangeCoordinate);
            });
            try
            {
                MainProcessAboveVBA();
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == ReferenceConstants.VBACodeErrorConfidence)
                {
                    MainProcessBackupVBA();
                }
                else
                {
                    throw ex;
                }
            }

            void MainProcessAboveVBA()
            {
                using (var vbaModule = new ComWrapper<VBComponent>(
                    Workbook.VBProject.VBComponents.Add(vbext_ComponentType.vbext_ct_StdModule)))
                {
                    // Each definition gets its own variable suffix. The counter increments only in
                    // the final Nothing statement, so all lines for one header share one index.
                    var indexArrayVBA = 0;
                    vbaModule.ObjectCOM.CodeModule.AddFromString(String.Join(ReferenceConstants.LineBreakRegular,
                    [$"Sub InsertSpecialHeadersColumnWorksheet{ToVBAIdentifier(Worksheet.Name)}()",
                    $" Set currentWS = ThisWorkbook.Worksheets(\"{Worksheet.Name}\")",
                    .. firstProcess.Select(param =>
                    {
                        var (specialHeader, rangeCoordinate) = param;
                        // Each definition expands to one multi-line block joined with CRLF, the
                        // same break used to join the other lines. Its value goes through
                        // EscapeVBAText, and its colors use the same blue-green-red hex form.
                        return $" Set rangeHeadersColumns{indexArrayVBA} = currentWS.Range(\"{rangeCoordinate}\")" +
                        $"\r\n  rangeHeadersColumns{indexArrayVBA}.Merge" +
                        $"\r\n  rangeHeadersColumns{indexArrayVBA}.Value = \"{EscapeVBAText(specialHeader.Value.ToString().Normalize())
                        .Replace(ReferenceConstants.LineBreakRegular,
                        ReferenceConstants.LineBreakReplacementCharacter)}\"" +
                        $"\r\n  rangeHeadersColumns{indexArrayVBA}.Interior.Color = &H{specialHeader.InteriorCellColor.B:X2}{specialHeader.InteriorCellColor.G:X2}{specialHeader.InteriorCellColor.R:X2}" +
                        $"\r\n  rangeHeadersColumns{indexArrayVBA}.Font.Color = &H{specialHeader.FontColor.B:X2}{specialHeader.FontColor.G:X2}{specialHeader.FontColor.R:X2}" +
                        $"\r\n  rangeHeadersColumns{indexArrayVBA}.Font.Bold = True" +
                        $"\r\n  rangeHeadersColumns{indexArrayVBA}.HorizontalAlignment = XlHAlign.xlHAlignCenter" +
                        $"\r\n Set rangeHeadersColumns{indexArrayVBA++} = Nothing";
                    }),
                    
                    " Set currentWS = Nothing",
                    "End Sub"
                    ]));

                    try
                    {
                        // The name passed to Run must match the generated Sub header, so it uses
                        // the same ToVBAIdentifier result.
                        Worksheet.Application.Run($"InsertSpecialHeadersColumnWorksheet{ToVBAIdentifier(Worksheet.Name)}");
                    }
                    finally
                    {
                        // The finally block removes the temporary module even if the macro fails.
                        Workbook.VBProject.VBComponents.Remove(vbaModule.ObjectCOM);
                    }
                }
            }

            // The same steps as the macro above, through the interop objects.
            void MainProcessBackupVBA()
            {
                // The fallback enumerates the same query, so ranges, merges and formats follow the
                // order of specialHeaders.
                foreach (var (specialHeader, rangeCoordinate) in firstProcess)
                {
                    Range rangeHeadersColumns = Worksheet.Range[rangeCoordinate];
                    rangeHeadersColumns.Merge();
                    // CRLF becomes a line feed for the in-cell line break; the VBA path produces
                    // the same result with Chr(10).
                    rangeHeadersColumns.Value = specialHeader.Value.ToString().Normalize()
                        .Replace(ReferenceConstants.LineBreakRegular, "\n");
                    // ToWin32 produces the same numeric color that the macro writes as a hex
                    // literal.
                    rangeHeadersColumns.Interior.Color = System.Drawing.ColorTranslator.ToWin32(specialHeader.InteriorCellColor);
                    rangeHeadersColumns.Font.Color = System.Drawing.ColorTranslator.ToWin32(specialHeader.FontColor);
                    rangeHeadersColumns.Font.Bold = true;
                    rangeHeadersColumns.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                }
            }
        }

        /// <summary>
        /// Prepara o texto para ser inserido em uma string literal de código VBA, duplicando as aspas.
        /// </summary>
        /// <param name="text">Texto a ser inserido no código VBA</param>
        /// <returns>Texto com as aspas duplicadas</returns>
        private static string EscapeVBAText(string text)
        {
            // Quotes are doubled first, because the replacement text itself contains quotes that
            // must not be doubled. CRLF is replaced before lone CR or LF, so one Windows break
            // becomes one Chr(10) instead of two. Example: A"B followed by CRLF and C becomes
            // A""B" & Chr(10) & "C. A null input returns null, which interpolation writes as empty
            // text.
            return text?.Replace("\"", "\"\"")
                .Replace(ReferenceConstants.LineBreakRegular, ReferenceConstants.LineBreakReplacementCharacter)
                .Replace("\r", ReferenceConstants.LineBreakReplacementCharacter)
                .Replace("\n", ReferenceConstants.LineBreakReplacementCharacter);
        }

        private static string ToVBAIdentifier(string name)
        {
            // Keeps only ASCII letters and digits and turns every other character into an
            // underscore, so the result is valid in a Sub name. Example: "Plan 1" becomes
            // "Plan_1". An accented letter such as ç is also replaced, because
            // char.IsLetterOrDigit alone would have accepted it.
            return new string(name.Select(c => c < 128 && char.IsLetterOrDigit(c) ? c : '_').ToArray());
        }
    }
}
