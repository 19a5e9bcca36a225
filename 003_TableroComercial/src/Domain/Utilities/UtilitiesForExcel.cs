using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Entities.Domain;
using XCEL = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.Domain.Utilities
{
    internal class UtilitiesForExcel
    {
        public const int VBACodeErrorConfidence = -2146827284;
        public const int DateColumnWidthLimit = 13;
        public const int NamesColumnWidthLimit = 25;

        private object lockErrorSave = new object();

        /// <summary>
        /// The lock is static, so every worksheet shares it: only one thread at a time can activate
        /// a sheet and change the shared active window.
        /// </summary>
        private static readonly object _lockWorksheetAutoFitNoLineSplitRow = new object();//Referencia para controlar el acceso a los hilos que modifican el worksheet

        /// <summary>
        /// Diccionario con los tipos de calculo guardado en las configuraciones de el programa
        /// </summary>
        private static readonly Dictionary<int, string> MethodsOfCost = new Dictionary<int, string>()
        {
            {1,"Costo Promedio Global" },
            {2,"Costo Promedio por Almacén" },
            {3,"Último Costo por Almacén" },
            {4,"UEPS" },
            {5,"PEPS" },
            {6,"Costo Específico" },
            {7,"Costo Estándar" },
        };

        #region Propiedades Globales de la Hoja Inicio
        /// <summary>
        /// Setea los datos de configuración para las filas del titulo
        /// </summary>
        /// <param name="workBook">Libro de trabajo que contiene al objeto Excel</param>
        /// <param name="worksheet">Hoja de Excel en la que se insertarán los datos de configuración para las filas del titulo</param>
        /// <param name="Titles">Lista de objetos que contendra el titulo de las columnas</param>
        /// <param name="TitleReport">Cadena de carácteres que contiene el titulo de el reporte</param>
        /// <param name="DescriptionLevel1">Descripción general del reporte uso de la fecha en que se generó el reporte sin observaciones</param>
        /// <param name="DescriptionLevel2">Descripción general del reporte para uso de observaciones opcionales</param>
        /// <param name="isWithAutoFilter">activador opcional de filtro para el titulo. determina si el titulo llevará filtrado automatico. Opción por defecto TRUE</param>
        public static (int dr, int p) TitlesStandardTryVBAOrRegular(XCEL.Workbook workBook, XCEL.Worksheet worksheet, List<object> Titles, string TitleReport,
                                                                string DescriptionLevel1, string DescriptionLevel2, bool isWithAutoFilter = true)
        {
            try
            {
                // The VBA path runs first and builds the whole title block inside Excel in one
                // macro call. Only a COM error with code VBACodeErrorConfidence falls back to
                // writing cells one by one through interop; any other COM error is rethrown.
                return TitlesMainVBA(workBook, worksheet, Titles, TitleReport, DescriptionLevel1, DescriptionLevel2, isWithAutoFilter);
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == VBACodeErrorConfidence)
                {
                    // The regular path turns off screen updating, events and automatic calculation
                    // before many single-cell calls. SaveWorkbookAndQuitApplication turns them
                    // back on.
                    workBook.Application.ScreenUpdating = false;
                    workBook.Application.EnableEvents = false;
                    workBook.Application.Calculation = XCEL.XlCalculation.xlCalculationManual;
                    return TitlesMain(worksheet, Titles, TitleReport, DescriptionLevel1, DescriptionLevel2, isWithAutoFilter);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Aplica los elementos necesarios para estilizar y guardar el archivo de Excel
        /// </summary>
        /// <param name="application">Referencia a la aplicación de Excel</param>
        /// <param name="workbook">Libro de Excel que se guardara y cerrara</param>
        /// <param name="filepath">Ubicación de donde se encontrara el archivo</param>
        public static void SaveWorkbookAndQuitApplication(XCEL.Application application, XCEL.Workbook workbook, string filepath)
        {
            //Estos dos comandos se usaron ya que se trabajo con parallel foreach anteriormente y son necesarios para que la aplicación vuelva a su estado normal
            workbook.Application.ScreenUpdating = true;
            workbook.Application.EnableEvents = true;
            //importante puestoq que se evalucion masiamente cambiará a calculo automatico, por ahora se cambiara a normal
            workbook.Application.Calculation = XCEL.XlCalculation.xlCalculationAutomatic;

            // Alerts are turned off so SaveAs overwrites an existing file without a prompt that
            // would block an unattended Excel process.
            application.DisplayAlerts = false;
            workbook.SaveAs(filepath, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                             Type.Missing, XCEL.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            // The workbook has already been saved, so Close with true saves it once more to the
            // same path before Quit closes the Excel process.
            workbook.Close(true, filepath, Type.Missing);
            application.Quit();
        }

        public static void WorksheetAutoFitNoLineSplitRow(XCEL.Worksheet worksheet, Action<double, double> setProgressValue, ref int countProgressStyle, int maxProgressStyle, int splitRow)
        {
            //Este monitor es necesario para que solo un hilo a la vez acceda al worksheet evitando errores
            lock (_lockWorksheetAutoFitNoLineSplitRow)
            {
                // ActiveWindow settings apply to the sheet that is active, so the sheet is
                // activated first; otherwise gridlines and frozen panes would change on another
                // sheet.
                worksheet.Activate();//activa la hoja que se está trabajando
                setProgressValue(countProgressStyle++, maxProgressStyle);

                worksheet.Application.ActiveWindow.DisplayGridlines = false;//esta linea desaparece todas las lineas de los relizadas
                setProgressValue(countProgressStyle++, maxProgressStyle);

                // SplitRow has to be set before FreezePanes, because freezing is applied at the
                // current split position; the rows above splitRow stay visible while scrolling.
                worksheet.Application.ActiveWindow.SplitRow = splitRow;//Este comando es importante para que siempre se vea la linea de el titulo
                setProgressValue(countProgressStyle++, maxProgressStyle);
                worksheet.Application.ActiveWindow.FreezePanes = true;

                setProgressValue(countProgressStyle++, maxProgressStyle);
            }

            //Esta linea hara el autosize de todas las columnas de la hoja
            worksheet.Columns.AutoFit();
            setProgressValue(countProgressStyle++, maxProgressStyle);
        }

        /// <summary>
        /// Aumenta el ancho de las columnas del rango pasado por parametro
        /// </summary>
        /// <param name="worksheet">Hoja de excel en la que se realizará la acción</param>
        /// <param name="maxColumn">Ultima columna a modificar</param>
        /// <param name="minColumn">Primera columna a modificar</param>
        /// <param name="increment">Incremento del ancho de cada columna</param>
        public static void IncrementColumnWidth(XCEL.Worksheet worksheet, int maxColumn, int minColumn = 2, int increment = 2)
        {
            for (int i = minColumn; i <= maxColumn; i++)
            {
                // Widths are read and written back column by column, so each column grows by the
                // same increment from its own width.
                worksheet.Columns[i].ColumnWidth = worksheet.Columns[i].ColumnWidth + increment;
            }
        }

        #endregion

        #region Propiedades Globales de Estilo
        /// <summary>
        /// Pone en negrita el area especificada
        /// </summary>
        /// <param name="pRange">rango seleccionado para ser modificado</param>
        public static void RangeFontBold(XCEL.Range pRange)
        {
            pRange.Font.Bold = true;
        }
        /// <summary>
        ///  Reemplaza el formato del area especificada a formato de Unidades
        /// </summary>
        /// <param name="pRange">rango seleccionado para ser modificado</param>
        public static void RangeNumberFormatUnits(XCEL.Range pRange)
        {
            pRange.NumberFormat = "#,##0.00_);[Red](#,##0.00)";
        }
        /// <summary>
        /// Reemplaza el formato del area especificada a formato de Moneda
        /// </summary>
        /// <param name="pRange">rango seleccionado para ser modificado</param>
        public static void RangeNumberFormatCurrency(XCEL.Range pRange)
        {
            pRange.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
        }
        /// <summary>
        /// Coloca una linea continua como borde de el area especificada
        /// </summary>
        /// <param name="pRange">rango seleccionado para ser modificado</param>
        public static void RangeLineBorder(XCEL.Range pRange)
        {
            pRange.Borders.LineStyle = XCEL.XlLineStyle.xlContinuous;
        }

        #endregion

        #region Transformación de el nombre de columna a los indices que usa Excel a los numericos convencionales y viceversa
        public static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = string.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                // Converts a 1-based column number to its letter name. Subtracting 1 before the
                // modulo makes the digits run A..Z with no zero, so 26 gives "Z" and 27 gives
                // "AA": (27-1)%26=0 gives "A", then (27-0)/26=1 gives another "A". Zero or
                // negative input returns an empty string.
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                // Removing the remainder before dividing keeps the division exact, so the next
                // step sees only the higher digits.
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }
        #endregion

        #region Propiedades específicas de Codigos del Tablero comercial
        /// <summary>
        /// Devuelve el formato del codigo en excel, por ejemplo "00000*@" para codigos menores a 6 decimales
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string GetNumberFormatForCodesOrInvoices(string code)
        {
            // A null code returns an empty format, while an empty code gets a fixed format;
            // callers must handle both cases apart.
            if (code == null) //si el codigo es nulo se devuelve una cadena vacia como la del caso default
            {
                return string.Empty;
            }
            //--------------------------------------------------------
            if (code.Length == 0)
            {
                return "\"#*@\"";
            }
            // The zero count is measured after trimming, so surrounding spaces do not add digits
            // to the format.
            code = code.Trim(); //la cadena se recorta desde sus extremos 

            string customcode = "";

            for (int i = 0; i < code.Length; i++)
            {
                customcode += "0";
            }
            // One zero is written for each character, so "A12" yields "000*@" in quotes. The
            // quotes become part of the returned format text.
            return $"\"{customcode}*@\"";
        }
        /// <summary>
        /// Devuelve la hilera de escritura de excel para textos de formatos de codigo
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string NormaliceTextCodesForExcel(string code)
        {
            if (code == null) //si el valor es nulo no se le aplica ningun formato
            {
                return string.Empty;
            }
            //------------------------------------------------
            if (code.Length == 0) //si el código es vacio o nulo no se le aplica ningun formato
            {
                return string.Empty;
            }
            code = code.Trim(); //la cadena se recorta desde sus extremos 

            // Line breaks are removed before the code is placed in a formula, because a TEXT
            // formula literal cannot contain raw line breaks. Blank pieces from "\r\n" pairs are
            // dropped.
            string[] CodeSplittedInRows = code.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            code = string.Join(" ", CodeSplittedInRows);

            // Text that already has quote or apostrophe marks is returned as plain text, because
            // wrapping it inside a formula string could break the formula.
            if (code.Contains("\"") || //si la cadena ya incluye comillas 
                code.Contains("'") || // o apostrofe
                code.Contains("´") ||
                code.Contains("`"))
            {
                // devolvemos la cadena tal cual por que no necesitamos el tratamiento que normalmente aplicamos     
                return code;
            }

            string customcode = "";

            for (int i = 0; i < code.Length; i++)
            {
                customcode += "0";
            }
            // The value is written as a TEXT formula so Excel keeps it as text and does not turn
            // numeric-looking codes into numbers. For example "0042" becomes
            // =TEXT("0042","0000*@").
            return $"=TEXT(\"{code}\",\"{customcode}*@\")";
        }

        public static string NormaliceTextNamesForExcel(string name)
        {
            // Newlines become spaces so names stay on one line in a cell. The name must not be
            // null.
            return name.Normalize().Replace("\n", " ").Trim();
        }

        /// <summary>
        /// Same text with its first letter in upper case: "cliente" gives "Cliente".
        /// </summary>
        public static string UCaseFirstLetter(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
        }

        public static string FormatInTextFormForCodeError(int CodeInNumber)
        {
            // Zero is treated as no code and gives an empty cell.
            if (CodeInNumber == 0) { return string.Empty; }

            string customcode = "";

            // The count of zeros is the number of digits in the number; for negative numbers the
            // minus sign also adds one.
            for (int i = 0; i < CodeInNumber.ToString().Length; i++)
            {
                customcode += "0";
            }

            // The format places the code in parentheses, so 123 is written as
            // =TEXT("123","(000*@)").
            return "=TEXT(\"" + CodeInNumber + $"\",\"({customcode}*@)\")";
        }

        #endregion

        public static string GetDescriptionMethodCost(int NumberMethodCost)
        {
            // An unknown method number leaves value null, which leads to the error label instead
            // of an exception.
            MethodsOfCost.TryGetValue(NumberMethodCost, out var value);

            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            else
            {
                return "----ERROR: METODO NO ENCONTRADO----";
            }
        }


        #region Estilos para hojas de entidades

        /// <summary>
        /// Aumenta el ancho de las columnas del rango pasado por parametro
        /// </summary>
        /// <param name="worksheet">Hoja de excel en la que se realizará la acción</param>
        /// <param name="maxColumn">Ultima columna a modificar</param>
        /// <param name="minColumn">Primera columna a modificar</param>
        /// <param name="increment">Incremento del ancho de cada columna</param>
        public static void IncrementColumnWidth(ref XCEL.Worksheet worksheet, int maxColumn, int minColumn = 1, int increment = 1)
        {
            for (int i = minColumn; i <= maxColumn; i++)
            {
                worksheet.Columns[i].ColumnWidth = worksheet.Columns[i].ColumnWidth + increment;
            }
        }

        /// <summary>
        /// Pone en negrita el area especificada
        /// </summary>
        /// <param name="ws">Hoja de excel en el que se realizará la acción</param>
        /// <param name="MinRow">Fila inicial del area</param>
        /// <param name="MaxRow">Fila final del area</param>
        /// <param name="MinColumn">Columna inicial del area</param>
        /// <param name="MaxColumn">Columna final del area</param>
        public static Task TitlesEntityBold(ref XCEL.Worksheet ws, int MinRow, int MaxRow, int MinColumn, int MaxColumn)
        {
            // The method works synchronously and returns a completed task only so it can be used
            // where a Task is expected.
            ws.Range[ws.Cells[MinRow, MinColumn], ws.Cells[MaxRow, MaxColumn]].Font.Bold = true;
            return Task.CompletedTask;
        }
        /// <summary>
        ///  Coloca una linea continua como borde del area especificada
        /// </summary>
        /// <param name="ws">Hoja de excel en el que se realizará la acción</param>
        /// <param name="MinRow">Fila inicial del area</param>
        /// <param name="MaxRow">Fila final del area</param>
        /// <param name="MinColumn">Columna inicial del area</param>
        /// <param name="MaxColumn">Columna final del area</param>
        public static Task RangeData(ref XCEL.Worksheet ws, int MinRow, int MaxRow, int MinColumn, int MaxColumn)
        {
            ws.Range[ws.Cells[MinRow, MinColumn], ws.Cells[MaxRow, MaxColumn]].Borders.LineStyle = XCEL.XlLineStyle.xlContinuous;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Coloca bordes continuos en las filas de acumulados de la tabla de Inventarios
        /// </summary>
        /// <param name="ws"> Hoja de excel en el que se realizará la acción </param>
        /// <param name="Row">Fila a la que se le aplican los cambios</param>
        /// <param name="MinColumn1">Primera Columna 1 de Aplicación de estilo</param>
        /// <param name="MaxColumn1">Ultima de la Columna 1 de Aplicación de estilo</param>
        /// <param name="MinColumn2">Primera Columna 2 de Aplicación de estilo</param>
        /// <param name="MaxColumn2">Ultima Columna 2 de Aplicación de estilo</param>
        /// <returns></returns>
        public static Task InitialTable(ref XCEL.Worksheet ws, int Row, int MinColumn1, int MaxColumn1, int MinColumn2, int MaxColumn2)
        {
            ws.Range[ws.Cells[Row, MinColumn1], ws.Cells[Row, MaxColumn1]].Borders.LineStyle = XCEL.XlLineStyle.xlContinuous;
            ws.Range[ws.Cells[Row, MinColumn2], ws.Cells[Row, MaxColumn2]].Borders.LineStyle = XCEL.XlLineStyle.xlContinuous;
            return Task.CompletedTask;
        }
        /// <summary>
        /// Coloca bordes y negritas en la fila de totales de importes de la entidad
        /// </summary>
        /// <param name="ws"> Hoja de excel en el que se realizará la acción </param>
        /// <param name="RowTotal"> Fila en el que se realizará la acción</param>
        /// <param name="ColumnInvInitialUnit">Columna de unidades del inventario inicial; el estilo inicia una columna antes</param>
        /// <param name="ColumnInvInitialImport">Columna de importes del inventario inicial; el estilo termina tres columnas después</param>
        /// <returns></returns>
        public static Task SetStyleImportsTotEntity(ref XCEL.Worksheet ws, int RowTotal, int ColumnInvInitialUnit, int ColumnInvInitialImport)
        {
            // The styled range starts one column before the unit column and ends three columns
            // after the import column; for 5 and 6 that is columns 4 through 9.
            ws.Range[ws.Cells[RowTotal, ColumnInvInitialUnit - 1], ws.Cells[RowTotal, ColumnInvInitialImport + 3]].Borders.LineStyle = XCEL.XlLineStyle.xlContinuous;
            ws.Range[ws.Cells[RowTotal, ColumnInvInitialUnit - 1], ws.Cells[RowTotal, ColumnInvInitialImport + 3]].Font.Bold = true;
            return Task.CompletedTask;
        }
        /// <summary>
        /// Asigna el formato en negrita a las filas de titulo y subtitulo de la hoja de inventarios
        /// </summary>
        /// <param name="ws"> Hoja de excel en el que se realizará la acción </param>
        /// <param name="Row">Fila a la que se le aplican los cambios</param>
        /// <param name="MinColumn1">Primera Columna 1 de Aplicación de estilo</param>
        /// <param name="MaxColumn1">Ultima de la Columna 1 de Aplicación de estilo</param>
        /// <param name="MinColumn2">Primera Columna 2 de Aplicación de estilo</param>
        /// <param name="MaxColumn2">Ultima Columna 2 de Aplicación de estilo</param>
        /// <returns></returns>
        public static Task InitialTableBold(ref XCEL.Worksheet ws, int Row, int MinColumn1, int MaxColumn1, int MinColumn2, int MaxColumn2)
        {
            ws.Range[ws.Cells[Row, MinColumn1], ws.Cells[Row, MaxColumn1]].Borders.LineStyle = XCEL.XlLineStyle.xlContinuous;
            ws.Range[ws.Cells[Row, MinColumn1], ws.Cells[Row, MaxColumn1]].Font.Bold = true;
            ws.Range[ws.Cells[Row, MinColumn2], ws.Cells[Row, MaxColumn2]].Borders.LineStyle = XCEL.XlLineStyle.xlContinuous;
            ws.Range[ws.Cells[Row, MinColumn2], ws.Cells[Row, MaxColumn2]].Font.Bold = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Coloca en estilo itálica las filas de caracteristicas de la entidad
        /// </summary>
        /// <param name="ws">Hoja de excel en el que se realizará la acción</param>
        /// <param name="MinRow">Fila en el que se inicia la aplicación de estilo en la columna indicada </param>
        /// <param name="MaxRow">Fila en el que finaliza la aplicación de estilo en la columna indicada </param>
        /// <param name="MinColumn">Columna en el que se realizará la acción</param>
        /// <param name="MaxColumn"> Columna en el que se realizará la acción</param>
        /// <returns></returns>
        public static Task CharacteristicsRange(ref XCEL.Worksheet ws, int MinRow, int MaxRow, int MinColumn, int MaxColumn)
        {
            ws.Range[ws.Cells[MinRow, MinColumn], ws.Cells[MaxRow, MaxColumn]].Font.Italic = true;
            // A font size of 8 sets the characteristic rows apart from the regular data rows.
            ws.Range[ws.Cells[MinRow, MinColumn], ws.Cells[MaxRow, MaxColumn]].Font.Size = 8;
            return Task.CompletedTask;
        }

        #endregion

        #region Control del procesamiento

        /// <summary>
        /// Aplica el estilo dado al rango de celdas especificado en paralelo con hilos bloqueantes de excel para evitar excepciones en comandos concurrentes no puede ser una funcion estática debido al uso de variables de clase
        /// </summary>
        public int ApplicationStyleExcelByCoordinates<T>(Func<T, string> rangeInString, string messageForSaveError,
            ParallelOptions options, IEnumerable<T> coordinatesStyle, Action<XCEL.Range> ActionOfStyle, Action<double, double> SetValueProgres,
            int CurrentCount, int AllStyles, XCEL.Worksheet Worksheet, Func<T, int> OrderByForWeight = null, Func<T, int> ThenByGroupWeight = null)
        {

            ConcurrentBag<int> progress = new ConcurrentBag<int> { };
            try
            {
                // Items are wrapped in a ConcurrentBag, which does not promise enumeration order,
                // so the descending weight sort is a hint rather than a strict order in which
                // ranges are styled.
                Parallel.ForEach(OrderByForWeight == null ? new ConcurrentBag<T>(coordinatesStyle)
                                : ThenByGroupWeight == null ? new ConcurrentBag<T>(coordinatesStyle.OrderByDescending(OrderByForWeight))
                                : new ConcurrentBag<T>(coordinatesStyle.OrderByDescending(OrderByForWeight).ThenByDescending(ThenByGroupWeight)), options,
                     x =>
                     {
                         bool dorewrite = false;

                         // Each range is retried until its style is applied or cancellation is
                         // requested. A range whose COM call keeps failing is retried with no
                         // limit and logs an error on every attempt.
                         while (!options.CancellationToken.IsCancellationRequested && !dorewrite)
                         {
                             try
                             {
                                 // The range is freed right after styling so Excel does not keep a
                                 // COM reference alive for every styled range of a large report.
                                 XCEL.Range range = Worksheet.Range[rangeInString(x)];

                                 if (range is not null)
                                 {
                                     ActionOfStyle(range);

                                     dorewrite = true;

                                     _ = Marshal.ReleaseComObject(range);
                                 }
                                 else
                                 {
                                     throw new COMException("No fue posible generar rango");
                                 }
                             }
                             catch (COMException ex)
                             {
                                 // Error logging is serialized through an instance lock, which is
                                 // why this method is not static; parallel workers would otherwise
                                 // write to the error store at the same time.
                                 lock (lockErrorSave)
                                 {
                                     Properties.Configuracion conf = new Properties.Configuracion();
                                     conf.GuardarError($"{messageForSaveError} Message:{ex.Message} Source: {ex.Source} Range: {rangeInString(x)}");
                                 }

                                 // Setting the flag back to false makes the loop try the same
                                 // range again after a COM failure.
                                 dorewrite = false;
                             }
                         }
                         //sirve de contador para el valor de la barra de progreso para el exito o no de la operación por cada rango
                         progress.Add(Interlocked.Increment(ref CurrentCount));
                         // Progress updates run on the UI dispatcher, since the callback may touch
                         // WPF controls that belong to the UI thread. Invoke blocks the worker
                         // until the UI thread handles the call.
                         Application.Current.Dispatcher.Invoke(
                         //va incremetando el valor de la lista de filas una a una
                         () => SetValueProgres(CurrentCount, AllStyles));
                     });
            }
            catch (OperationCanceledException)
            {
            }

            // esta condición previene que se retorne el valor antes de que la tarea se ha terminado
            return CurrentCount;
        }

        /// <summary>
        /// Inserta en la hoja de trabajo los datos leídos en la DB.
        /// </summary>
        /// <param name="Rows">Fuente de datos de las celdas a escribir</param>
        /// <param name="worksheet">Hoja de Trabajo a la que se desea añadir filas</param> 
        /// <param name="RowInitialValues">Celda inicial en fila de donde comienza a escribir</param>
        public static void InsertData(List<List<object>> Rows, XCEL.Worksheet worksheet, int RowInitialValues)
        {
            //------------------------------
            if (Rows?.Any() != true) //Se usa el operador elvis ? porque la cadena puede estar vacía pasar sin problemas de nulos
            {
                return;
            }
            Stopwatch cronom = new Stopwatch();
            int ColumnInitialValues = 1;

            cronom.Start();

            // The matrix is as wide as the longest row; shorter rows leave their remaining cells
            // null, which Excel writes as empty.
            int widthMatrix = Rows.Max(x => x.Count);//obtenemos el maximo de columneas existentes en la matriz de datos de reporte

            // All rows are copied into one two-dimensional array so the sheet receives the data in
            // a single COM call instead of one call per cell.
            object[,] Matrix = new object[Rows.Count, widthMatrix];

            // Each parallel worker fills its own row of the matrix, so no locking is needed.
            Parallel.For(0, Matrix.GetLength(0), UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor(),
                R =>
                {
                    for (int C = 0; C < Rows[R].Count && C < widthMatrix; C++)
                    {
                        Matrix[R, C] = Rows[R][C];
                    }
                });

            string LetterInitialColumn = GetExcelColumnName(ColumnInitialValues);
            // Data always starts at column A; the last column letter comes from the matrix width,
            // for example width 28 gives "AB".
            string LetterFinalColumn = GetExcelColumnName((ColumnInitialValues + widthMatrix) - 1);

            try
            {
                // The target range has exactly as many rows and columns as the matrix, which Excel
                // needs to place the values cell by cell.
                XCEL.Range range = worksheet.Range[$"{LetterInitialColumn}{RowInitialValues}:{LetterFinalColumn}{RowInitialValues + Matrix.GetLength(0) - 1}"];

                if (range is not null)
                {
                    range.Value = Matrix;

                    _ = Marshal.ReleaseComObject(range);
                }
            }
            catch (COMException ex)
            {
                throw new COMException(ex.Message + "\nDescontrol en: Irregularidad en la inserción de la matriz de datos de la hoja 1", ex);
            }
            finally
            {
                // Dropping the matrix reference after writing lets the large array be collected
                // before the method returns.
                Matrix = null;
            }

            cronom.Stop();

            System.Diagnostics.Debug.Write("Duración Transformar Matrix e Insertar:" + cronom.ElapsedMilliseconds.ToString("N0"));
        }

        /// <summary>
        /// Método que Inserta en distintas hojas de trabajo los datos leídos en la DB.
        /// </summary>
        /// <param name="WSpList">Listado de WorksheetProperties: Hoja ,OPtimización de filas FIn y Propiedad con Fuentes de Datos RowSources </param>
        public static void MultisheetDataInserter(List<WorksheetProperties> WSpList)
        {
            #region Escritura de datos de reporte en Worksheet 1 

            foreach (WorksheetProperties WSpItem in WSpList)
            {
                if (WSpItem.ListOfArraysRows.Any())
                {
                    // The width comes from WSpItem.Columns, not from the rows; values past that
                    // width in a row are not written.
                    object[,] Matrix = new object[WSpItem.ListOfArraysRows.Count, WSpItem.Columns];

                    Parallel.For(0, Matrix.GetLength(0), UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor(),
                    R =>
                    {
                        for (int C = 0; C < WSpItem.ListOfArraysRows[R].Length && C < WSpItem.Columns; C++)
                        {
                            Matrix[R, C] = WSpItem.ListOfArraysRows[R][C];
                        }
                    });

                    var LetterFinalColumn = GetExcelColumnName(WSpItem.Columns);

                    // Data always starts at column A of each sheet, at the row given by
                    // RowInitialValues.
                    XCEL.Range range = WSpItem.Worksheet.Range[$"A{WSpItem.RowInitialValues}:{LetterFinalColumn}{WSpItem.RowInitialValues + Matrix.GetLength(0) - 1}"];

                    if (range is not null)
                    {
                        range.Value = Matrix;

                        _ = Marshal.ReleaseComObject(range);
                    }

                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Duplica las comillas y convierte los saltos de línea de un texto para que pueda escribirse dentro de una cadena de VBA
        /// </summary>
        private static string EscapeTextForVBA(string text)
        {
            // A null text stays null, each quote becomes two quotes, the way VBA writes a quote
            // inside a string, and each line break becomes Chr(10) joined to the string, since a
            // VBA string literal cannot span lines.
            return text?.Replace("\"", "\"\"").Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\" & Chr(10) & \"");
        }

        /// <summary>
        /// Setea los datos de configuración para las filas del titulo
        /// </summary>
        /// <param name="workBook">Libro de trabajo que contiene al objeto Excel</param>
        /// <param name="worksheet">Hoja de Excel en la que se insertarán los datos de configuración para las filas del titulo</param>
        /// <param name="Titles">Lista de objetos que contendra el titulo de las columnas</param>
        /// <param name="TitleReport">Cadena de carácteres que contiene el titulo de el reporte</param>
        /// <param name="DescriptionLevel1">Descripción general del reporte uso de la fecha en que se generó el reporte sin observaciones</param>
        /// <param name="DescriptionLevel2">Descripción general del reporte para uso de observaciones opcionales</param>
        /// <param name="isWithAutoFilter">activador opcional de filtro para el titulo. determina si el titulo llevará filtrado automatico. Opción por defecto TRUE</param>
        public static (int dr, int p) TitlesMainVBA(XCEL.Workbook workBook, XCEL.Worksheet worksheet, List<object> Titles, string TitleReport,
                                                            string DescriptionLevel1, string DescriptionLevel2, bool isWithAutoFilter = true)
        {
            //declaración de la longitud de la cadena a insertar
            int ForIndexLength = Titles.Count;
            int currentrow = 1;
            //declaración de la referencia a la columna a la que insertamos
            string headerColumn = GetExcelColumnName(ForIndexLength);
            // The sheet name may hold spaces, hyphens or other characters a VBA identifier cannot.
            string macroName = "InsertDataAndApplyStyles" + new string(worksheet.Name.Select(c => c < 128 && char.IsLetterOrDigit(c) ? c : '_').ToArray());

            //insertamos el título y la fecha de creación
            #region Título y Versión

            string VBACodeForCurrentWorksheet = $@"
                Sub {macroName}()
                ' Desactivar actualización de pantalla y cálculo para mejorar el rendimiento
                Application.ScreenUpdating = False
                Application.Calculation = xlCalculationManual
                Application.EnableEvents = False
                ' Generar referencia de hoja
                Set CurrentWS = ThisWorkbook.Sheets(""{EscapeTextForVBA(worksheet.Name)}"")

                ";

            VBACodeForCurrentWorksheet += $@"
                    Set r1 = CurrentWS.Range(""A{currentrow}"")
                    r1.Value = ""Tablero Comercial v{RuntimeEnvironment.Version}""
                    r1.HorizontalAlignment = xlHAlignLeft
                    r1.Font.Bold = True
                    ' Liberar rango
                    Set r1 = Nothing
                    
                    Set r2 = CurrentWS.Range(""{headerColumn}{currentrow}"")
                    r2.Value = ""=DATE({DateTime.Now:yyyy,MM,dd})""
                    r2.Font.Bold = True
                    ' Liberar rango
                    Set r2 = Nothing
                    ";

            //Aumentamos En 1 La fila
            currentrow++;

            VBACodeForCurrentWorksheet += $@"
                    Set r3 = CurrentWS.Range(""A{currentrow}:{headerColumn}{currentrow}"")
                    r3.Merge
                    r3.Value = ""{EscapeTextForVBA(Tablero_Comercial.Properties.Settings.Default.CompanyName)}""
                    Set r3 = Nothing
                    ";

            //Aumentamos En 1 La fila
            currentrow++;

            VBACodeForCurrentWorksheet += $@"
                    Set r4 = CurrentWS.Range(""A{currentrow}:{headerColumn}{currentrow}"")
                    r4.Merge
                    r4.Value = ""{EscapeTextForVBA(TitleReport)}""
                    Set r4 = Nothing
                    ";

            //Aumentamos En 1 La fila
            currentrow++;

            VBACodeForCurrentWorksheet += $@"
                    Set r5 = CurrentWS.Range(""A{currentrow}:{headerColumn}{currentrow}"")
                    r5.Merge
                    r5.Value = ""{EscapeTextForVBA(DescriptionLevel1)}""
                    Set r5 = Nothing
                    ";

            //Aumentamos En 1 La fila
            currentrow++;

            VBACodeForCurrentWorksheet += $@"
                    Set r6 = CurrentWS.Range(""A{currentrow}:{headerColumn}{currentrow}"")
                    r6.Merge
                    r6.Value = ""{EscapeTextForVBA(DescriptionLevel2)}""
                    Set r6 = Nothing
                    ";

            #region centrado y propiedades de aplicacion

            // Centering and bold cover from row 2 to the last description row, which leaves the
            // version and date row left-aligned.
            VBACodeForCurrentWorksheet += $@"
                    Set r7 = CurrentWS.Range(""A2:{headerColumn}{currentrow}"")
                    r7.HorizontalAlignment = xlHAlignCenter
                    r7.Font.Bold = True
                    Set r7 = Nothing
                    ";
            #endregion
            #endregion

            // Two rows are skipped so one blank row separates the description block from the
            // column headers.
            currentrow = currentrow + 2;

            #region Titulo principal
            // The counter is raised inside the Select lambda, so it numbers array slots 0..Count-1
            // only because string.Join enumerates the sequence exactly once.
            int indexArrayVBA = 0; //Este index se usara en VBA y se reincrementa con cada interación de la expresión lambda
            VBACodeForCurrentWorksheet += $@"
                    Set rangeTitlesTable = CurrentWS.Range(""A{currentrow}:{GetExcelColumnName(Titles.Count)}{currentrow}"")
                    Dim TitlesMatriz({ForIndexLength - 1}) As Variant
                    ' Definir el valor de TitlesMatriz
                    {string.Join("\r\n", Titles.Select(title => string.Format("TitlesMatriz({0}) = \"{1}\"", indexArrayVBA++, EscapeTextForVBA(title.ToString()))))}
                    ' Establecer el color de fondo del rango
                    rangeTitlesTable.Interior.Color = RGB(52, 58, 137) ' RGB equivalente a #343A89
                    ' Establecer el color de la fuente (blanco)
                    rangeTitlesTable.Font.Color = RGB(255, 255, 255) ' Blanco
                    ' Asignar los valores a las celdas
                    rangeTitlesTable.Value = TitlesMatriz
                    ' Establecer la fuente en negrita
                    rangeTitlesTable.Font.Bold = True
                    ' Alinear el texto al centro
                    rangeTitlesTable.HorizontalAlignment = xlCenter
                    ' Aplicar filtro automático en la primera columna
                    {(isWithAutoFilter ? "rangeTitlesTable.AutoFilter Field:=1, Criteria1:=\"*\", Operator:=xlAnd" : "")}
                    Set rangeTitlesTable = Nothing
                    ";
            #endregion

            //apuntamos a la fila siguiente
            currentrow++;

            //CurrentRow Posterior Al Titulo
            int CurrentRowLast = currentrow;

            //CurrentRow Actual
            int CurrentRowActual = currentrow;

            // The macro puts screen updating, calculation and events back to their normal state
            // when it ends, so the VBA path does not need the cleanup the fallback path needs.
            VBACodeForCurrentWorksheet += @"
                    Set CurrentWS = Nothing
                    ' Restaurar configuración de Excel después de terminar
                    Application.ScreenUpdating = True
                    Application.Calculation = xlCalculationAutomatic
                    Application.EnableEvents = True
                    End Sub";
            //Programa la hoja Visual Basic for Applications.
            workBook.VBProject.VBComponents
                .Add(Microsoft.Vbe.Interop.vbext_ComponentType.vbext_ct_StdModule).CodeModule
                .AddFromString(VBACodeForCurrentWorksheet);
            // The macro must run after its module has been added, and it is called by the same
            // name it was given in the generated code.
            worksheet.Application.Run(macroName);
            // Both returned values are the first row after the header row. With the standard
            // layout that is row 9: five title rows, one blank row, headers on row 8.
            return (CurrentRowActual, CurrentRowLast);
        }



        /// <summary>
        /// Setea los datos de configuración para las filas del titulo
        /// </summary>
        /// <param name="worksheet">Hoja de Excel en la que se insertarán los datos de configuración para las filas del titulo</param>
        /// <param name="Titles">Lista de objetos que contendra el titulo de las columnas</param>
        /// <param name="TitleReport">Cadena de carácteres que contiene el titulo de el reporte</param>
        /// <param name="DescriptionLevel1">Descripción general del reporte uso de la fecha en que se generó el reporte sin observaciones</param>
        /// <param name="DescriptionLevel2">Descripción general del reporte para uso de observaciones opcionales</param>
        /// <param name="isWithAutoFilter">activador opcional de filtro para el titulo. determina si el titulo llevará filtrado automatico. Opción por defecto TRUE</param>
        public static (int dr, int p) TitlesMain(XCEL.Worksheet worksheet, List<object> Titles, string TitleReport, string DescriptionLevel1, string DescriptionLevel2, bool isWithAutoFilter = true)
        {
            //declaración de la longitud de la cadena a insertar
            int ForIndexLength = Titles.Count;
            int currentrow = 1;
            //declaración de la referencia a la columna a la que insertamos
            string headerColumn = GetExcelColumnName(ForIndexLength);

            //insertamos el título y la fecha de creación
            #region Título y Versión

            //obtenemos la referencia de celda
            XCEL.Range r1 = worksheet.Range[$"A{currentrow}"];
            // The version written is the runtime version reported by RuntimeEnvironment.
            r1.Value = "Tablero Comercial v" + RuntimeEnvironment.Version;
            r1.HorizontalAlignment = XCEL.XlHAlign.xlHAlignLeft;
            r1.Font.Bold = true;
            _ = Marshal.ReleaseComObject(r1);

            XCEL.Range r2 = worksheet.Range[$"{headerColumn}{currentrow}"];
            r2.Value = $"=DATE({DateTime.Now:yyyy,MM,dd})";
            r2.Font.Bold = true;

            _ = Marshal.ReleaseComObject(r2);

            currentrow++;

            //obtenemos la referencia de celda
            XCEL.Range r3 = worksheet.Range[$"A{currentrow}:{headerColumn}{currentrow}"];
            r3.Merge();
            r3.Value = Tablero_Comercial.Properties.Settings.Default.CompanyName;
            _ = Marshal.ReleaseComObject(r3);

            currentrow++;

            XCEL.Range r4 = worksheet.Range[$"A{currentrow}:{headerColumn}{currentrow}"];
            r4.Merge();
            // Null titles and descriptions are written as empty cells.
            r4.Value = TitleReport ?? "";
            _ = Marshal.ReleaseComObject(r4);

            currentrow++;

            XCEL.Range r5 = worksheet.Range[$"A{currentrow}:{headerColumn}{currentrow}"];
            r5.Merge();
            r5.Value = DescriptionLevel1 ?? "";
            _ = Marshal.ReleaseComObject(r5);

            currentrow++;

            XCEL.Range r6 = worksheet.Range[$"A{currentrow}:{headerColumn}{currentrow}"];
            r6.Merge();
            r6.Value = DescriptionLevel2 ?? "";
            _ = Marshal.ReleaseComObject(r6);

            #region centrado y propiedades de aplicacion

            XCEL.Range r7 = worksheet.Range[$"A2:{headerColumn}{currentrow}"];
            r7.HorizontalAlignment = XCEL.XlHAlign.xlHAlignCenter;
            r7.Font.Bold = true;
            _ = Marshal.ReleaseComObject(r7);
            #endregion
            #endregion

            currentrow = currentrow + 2;

            #region Titulo principal
            //Obtenemos referencia de celda
            XCEL.Range rangeTitlesTable = worksheet.Range[$"A{currentrow}:{GetExcelColumnName(Titles.Count)}{currentrow}"];

            //Se ponen las propiedades de la celda
            rangeTitlesTable.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml("#343A89"));
            rangeTitlesTable.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.White);
            //Se ponen los titulos a las columnas
            rangeTitlesTable.set_Value(Type.Missing, Titles.ToArray());
            rangeTitlesTable.Font.Bold = true;
            rangeTitlesTable.HorizontalAlignment = XCEL.XlHAlign.xlHAlignCenter;
            if (isWithAutoFilter)
            {
                // The filter on field 1 is created with no criteria, so it only adds the filter
                // buttons to the header row.
                rangeTitlesTable.AutoFilter(1, Type.Missing, XCEL.XlAutoFilterOperator.xlAnd, Type.Missing, true);
            }

            //liberamos objeto sin order
            _ = Marshal.ReleaseComObject(rangeTitlesTable);
            #endregion

            //apuntamos a la fila siguiente
            currentrow++;

            //CurrentRow Posterior Al Titulo
            int CurrentRowLast = currentrow;

            //CurrentRow Actual
            int CurrentRowActual = currentrow;

            // Both values are the first row below the headers, matching what the VBA path returns.
            return (CurrentRowActual, CurrentRowLast);
        }

    }
}
