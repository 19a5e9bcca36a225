/*
 * Builds the view model behind the customer ABC screen. The constructor picks the rankings this
 * user may see: sales amount always, and profit only with utility access. It also starts loading
 * customer classifiers without waiting and wires the calculate, classifier, export and help
 * commands. The Can... methods enable those commands from report permissions, classifier state, a
 * finished calculation and the shared _isExecuting flags, and write every failed condition into
 * the disabled tooltip. CreateExcel runs on a thread-pool task, drives Excel through COM and
 * writes one sheet per ListOfRepresentation entry, re-ranking the same items by that entry's
 * stored ABC values. COM references are released in a finally block whether or not saving
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Tablero_Comercial.UI.Analysis.CustomerABC
{
    /// <summary>
    /// Clase que define el ViewModel del reporte ABC de cliente
    /// </summary>
    class CustomerABCViewModel : Domain.ViewModelsBase.ABCReportsViewModelBase
    {
        #region Asynchronous Methods
        /// <summary>
        /// Metodo asíncronico para cargar los clasificadores
        /// </summary>
        private async void LoadInitialResourcesAsync()
        {
            // Esperar por la carga asíncronica de clasificadores
            await UseClassifiersContext.InitialicedClassificationCustomer();
        }

        /// <summary>
        /// Metodo asíncronico para guardar la exportación a excel
        /// </summary>
        protected override Task<bool> CreateExcel(string filename, List<Entities.Domain.ABCEntity> list, CancellationTokenSource cancellationTokenSource)
        {
            // The lambda returns a Task<bool>, so Task.Run unwraps it: the returned task completes
            // with true after the save, or faults with whatever exception the catch block wraps.
            // The token goes to Task.Run; when the caller passes no source, a fresh,
            // never-cancelled token is used.
            return Task.Run(() =>
            {
                // Crear instancias de excel
                Microsoft.Office.Interop.Excel.Application excel = null;
                // Starting as null lets the finally block release only the COM objects that were
                // actually created before any failure.
                Microsoft.Office.Interop.Excel.Workbook workbook = null;
                // This holds the same list instance as worksheetListTmp once assigned, so sheets
                // added later are also released in finally.
                List<Microsoft.Office.Interop.Excel.Worksheet> worksheetList = null;

                // Crear la exportación en excel
                try
                {
                    // Modificar modo de visualizacion del mouse y de la descripción de la barra de progreso
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The export body runs on a thread-pool thread, and Mouse.OverrideCursor
                        // must be set on the UI thread, hence the Dispatcher call.
                        Mouse.OverrideCursor = Cursors.Wait;
                    });

                    // Modificar a modo indeterminado la barra de progreso
                    if (!this.ProgressBarContext.IsIndeterminate)
                        this.ProgressBarContext.IsIndeterminate = true;

                    // Modificar los indicadores de la barra de progreso
                    this.ProgressBarContext.ValueProgress = 0;
                    // Creating the Excel instance can take a while, so the bar is indeterminate
                    // and labelled before the COM calls below.
                    this.ProgressBarContext.DescriptionLabelProgress = "Iniciando instancia de Microsoft Excel";
                    this.ProgressBarContext.VisibilityProgress = Visibility.Visible;

                    // Starts a separate Excel process through COM. Every Excel object obtained
                    // from it must be released with Marshal.ReleaseComObject.
                    excel = new Microsoft.Office.Interop.Excel.Application();
                    // A new workbook comes with at least one sheet. Sheet 1 becomes the sheet for
                    // the first representation.
                    workbook = excel.Workbooks.Add();

                    // Definir nueva lista temporal de hojas y ubicar la hoja principal
                    var worksheetListTmp = new List<Microsoft.Office.Interop.Excel.Worksheet>();
                    // COM collections are 1-based, so index 1 is the workbook's first sheet.
                    worksheetListTmp.Add((Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[1]);
                    // Assigned right after the first sheet is added, so a failure while adding
                    // more sheets still releases what was collected so far.
                    worksheetList = worksheetListTmp;

                    // Recorrer cuantos datos en la representación se deseen pasar a documento de excel
                    for (int i = 1; i < ListOfRepresentation.Count; i++)
                        worksheetListTmp.Add((Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value));

                    // Iterar sobre cada uno de los enumerados asociados a los reportes
                    for (int i = 0; i < ListOfRepresentation.Count; i++)
                    {
                        // Obtener el enumerado en cierta iteración
                        var enumValueInIteration = (Domain.Enums.ABCPropertyValue)ListOfRepresentation[i].EnumItem;

                        // Obtener el nombre de la hoja de excel en el que se va procesar
                        string sheetName = Domain.Enums.ABCPropertyValueEnumClass.NamesSheetByEnum(enumValueInIteration);

                        // Crear las propiedades que se van a exportar en la tabla
                        var enumerator = new List<string>()
                        {
                            "",
                            "#",
                            "Código",
                            "Razón Social",
                            "Importe Ventas",
                            "Descuento",
                            "Costo",
                            "Utilidad",
                            "Margen",
                            $"Participación\r\nRelativa\r\n{sheetName}",
                            $"Participación\r\nAcumulada\r\n{sheetName}",
                            "Clasificación\r\nABC",
                            "Participación\r\nAcumulada\r\nCliente",
                            $"Porcentaje de\r\nRepresentación\r\nClasificación\r\n{sheetName}",
                            "Porcentaje de\r\nRepresentación\r\nClasificación\r\nCliente",
                            "Búsqueda de\r\nValor\r\nlimitante A"
                        };

                        // Rows 1 to 6 are left to the header helper. Column titles go on row
                        // startRow - 1 (row 7) and data starts at row 8.
                        this.ProgressBarContext.DescriptionLabelProgress = $"Insertando encabezado de exportación Hoja {sheetName}";

                        // Renglón en el que hay que empezar a colocar los campos de exportación
                        int startRow = 8,
                            startRowCell = startRow;

                        // Ingresar el encabezado en la hoja principal de exportación
                        ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet()
                        {
                            Workbook = workbook,
                            Worksheet = worksheetListTmp[i],
                            FirstColumn = 1,
                            LastColumn = (uint)11,
                            SystemName = Domain.RuntimeEnvironment.SystemName,
                            SystemVersion = Domain.RuntimeEnvironment.Version,
                            DTGeneration = DateTime.Now,
                            Company = Properties.Settings.Default.CompanyName,
                            ExportTitle = "Análisis ABC de Cliente",
                            DescriptionLabel1 = $"Fecha Inicial: {this._lastFilterAnalisisABC.InitialDate:dd/MM/yyyy} a  Fecha Final: {this._lastFilterAnalisisABC.FinalDate:dd/MM/yyyy}",
                            DescriptionLabel2 = this._lastFilterAnalisisABC.IsItIncludingInactive ? "Incluye Inactivos" : "No Incluye Inactivos"
                        });

                        // Guardar los names del header en la hoja de excel
                        ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet()
                        {
                            Workbook = workbook,
                            Worksheet = worksheetListTmp[i],
                            ColumnHeaders = enumerator.ToArray(),
                            Row = (uint)(startRow - 1),
                            LeftColumn = 1,
                            IsWithAutoFilter = true,
                            InteriorCellColor = Domain.RuntimeEnvironment.InteriorColorHeaders,
                            FontColor = Domain.RuntimeEnvironment.FontColorHeaders
                         });

                        // Crear el contenedor de objetos en el array bidimensional
                        object[,] matrix = new object[list.Count, enumerator.Count];

                        // Modificar barras de progreso de determinadas para la representación en grupo de filas de datos y la seleccion en array
                        this.ProgressBarContext.IsIndeterminate = false;
                        // From here the bar is determinate and advances once per data row in the
                        // loop below.
                        this.ProgressBarContext.DescriptionLabelProgress = $"Procesando filas Hoja {sheetName}";

                        // Modificar el nombre de la hoja
                        worksheetListTmp[i].Name = sheetName;

                        // Ordenar la lista por número
                        var orderedList = list.AsParallel().WithDegreeOfParallelism(Domain.Utilities.UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor())
                                              .Select((item) =>
                        {
                            // Each item carries per-ranking values keyed by the enum. Copying them
                            // onto the item's own properties makes Number, shares and
                            // Classification reflect the ranking being exported. The items in list
                            // are changed in place, so the second sheet overwrites what the first
                            // wrote.
                            if (item.DictionaryPropsABCValue.TryGetValue(enumValueInIteration, out var value))
                            {
                                // Number is the item's rank for this representation and drives
                                // both the sort order and the rank column B.
                                item.Number = value.Number;
                                item.RelativePartInv = value.RelativePartInv;
                                item.CumulativePartInv = value.CumulativePartInv;
                                item.CumulativePartItem = value.CumulativePartItem;
                                item.Classification = value.Classification;
                            }
                            else
                                item.Number = -1;

                            // The query is lazy. It runs again each time orderedList is enumerated
                            // (the limit-A search, both LastOrDefault calls and the foreach),
                            // writing the same values each time. Items with no entry for this enum
                            // get Number -1 and sort ahead of all ranked items.
                            return item;
                        }).OrderBy((x) => x.Number);

                        // Crear el string de aquella columna que contendrá el total de ventas o utilidad
                        string ventasColumnString = null;
                        // Only Net and Utility set these two values. For any other enum value the
                        // column stays null and the total stays 0.
                        double ventasTotal = 0;

                        // Obtener el identificador de la columna y la suma del valor del enumerativo
                        switch (enumValueInIteration)
                        {
                            // Column number 5 is where matrix index 4, the Net amount, lands. The
                            // total is over the whole list, giving the denominator of the relative
                            // share in column J.
                            case Domain.Enums.ABCPropertyValue.Net:
                                ventasColumnString = Domain.Utilities.UtilitiesForExcel.GetExcelColumnName(5);
                                ventasTotal = list.Sum((x) => x.Net);
                                break;
                            // Column number 8 is where matrix index 7, the Utility, lands. Profit
                            // rankings therefore divide by total utility instead of total sales.
                            case Domain.Enums.ABCPropertyValue.Utility:
                                ventasColumnString = Domain.Utilities.UtilitiesForExcel.GetExcelColumnName(8);
                                ventasTotal = list.Sum((x) => x.Utility);
                                break;
                        }

                        // Crear las variables que contendrán los rangos del estilo de la clasificación a
                        int matrixRow = 0,
                            fromClasificationA = startRow + (orderedList?.OrderBy((x) => Math.Abs(x.SearchValueLimitA))?.FirstOrDefault()?.Number ?? 0) - 1,
                            endRowCell = (startRow + list.Count) - 1;

                        // Obtener los últimos valores de las clasificaciones
                        // CumulativePartInv
                        var lastClasificationA = orderedList.LastOrDefault((x) => x.Classification.Equals("A"));
                        // The last A item holds the largest cumulative shares reached inside class
                        // A. `is double.NaN` catches NaN, which `==` would not, and replaces it
                        // with 0 so the value can go into a formula. With no A items both maxima
                        // are 0.
                        double maxCumulativePartInvA = lastClasificationA != null ? lastClasificationA.CumulativePartInv is double.NaN ? 0 : lastClasificationA.CumulativePartInv : 0,
                                maxCumulativePartItemA = lastClasificationA != null ? lastClasificationA.CumulativePartItem is double.NaN ? 0 : lastClasificationA.CumulativePartItem : 0;

                        // Same as for class A. These B maxima let columns N and O show how much
                        // each class represents. For example, A ending at 0.80 and B at 0.95 gives
                        // 0.80 for A, 0.15 for B and 0.05 for C.
                        var lastClasificationB = orderedList.LastOrDefault((x) => x.Classification.Equals("B"));
                        double maxCumulativePartInvB = lastClasificationB != null ? lastClasificationB.CumulativePartInv is double.NaN ? 0 : lastClasificationB.CumulativePartInv : 0,
                               maxCumulativePartItemB = lastClasificationB != null ? lastClasificationB.CumulativePartItem is double.NaN ? 0 : lastClasificationB.CumulativePartItem : 0;

                        // Acumular los datos en el arreglo
                        foreach (var doc in orderedList)
                        {
                            // Column A stays empty and is later narrowed to width 1 as a margin
                            // column.
                            matrix[matrixRow, 0] = "";
                            // Rank column B. Column M divides this rank by the item count.
                            matrix[matrixRow, 1] = doc.Number;
                            matrix[matrixRow, 2] = Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(doc.Code);
                            matrix[matrixRow, 3] = Domain.Utilities.UtilitiesForExcel.NormaliceTextNamesForExcel(doc.Name);
                            matrix[matrixRow, 4] = doc.Net;
                            matrix[matrixRow, 5] = doc.Discount;
                            // Without utility access, cost, utility and margin are written as 0.
                            // Their columns are removed after formatting.
                            matrix[matrixRow, 6] = Domain.RuntimeEnvironment.SalesUtilityAccess ? doc.Cost : 0;
                            matrix[matrixRow, 7] = Domain.RuntimeEnvironment.SalesUtilityAccess ? doc.Utility : 0;
                            matrix[matrixRow, 8] = Domain.RuntimeEnvironment.SalesUtilityAccess ? doc.Margin : 0;
                            // Column J, the relative share, holds a formula with the total baked
                            // in as a number. For example, E8 = 500 with a total of 2000 gives
                            // =E8/2000, which is 0.25.
                            matrix[matrixRow, 9] = $"={ventasColumnString}{startRowCell}/{ventasTotal.ToString(CultureInfo.InvariantCulture)}";
                            // Column K, the running sum of J. The first data row just copies J8,
                            // and each later row adds its J to the K above, so K9 = K8 + J9.
                            matrix[matrixRow, 10] = matrixRow > 0 ? $"=K{startRowCell - 1} + J{startRowCell}" : $"=J{startRow}";
                            // Column L, the ABC class. A row becomes C only past 0.95 cumulative
                            // and only if the row above is already B or C. It becomes B past 0.80
                            // if the row above is A or B; otherwise it is A. On the first data row
                            // the row above is the title row, so it is always A. Classes can only
                            // move forward A to B to C down the sheet.
                            matrix[matrixRow, 11] = $"=IF(AND(K{startRowCell}>0.95, OR(L{startRowCell - 1}=\"C\", L{startRowCell - 1}=\"B\")), \"C\", IF(AND(K{startRowCell}>0.80, OR(L{startRowCell - 1}=\"B\", L{startRowCell - 1}=\"A\")),\"B\",\"A\"))";
                            // Column M, the cumulative share of customers. Rank 25 of 100
                            // customers gives 0.25.
                            matrix[matrixRow, 12] = $"=B{startRowCell}/{list.Count}";
                            // Column N shows the share of the ranked value held by the row's
                            // class. A shows the A maximum, B shows B minus A, and C shows 1 minus
                            // the B maximum, written as 1 - (B - A) - A. Any other class text
                            // gives 0.
                            matrix[matrixRow, 13] =
                                                    // Asignar a lo que represente a la clase A()
                                                    $"=IF(L{startRowCell}=\"A\", {maxCumulativePartInvA.ToString(CultureInfo.InvariantCulture)}," +
                                                    // Asignar a lo que represente a la clase B()
                                                    $"IF(L{startRowCell}=\"B\", {maxCumulativePartInvB.ToString(CultureInfo.InvariantCulture)} - {maxCumulativePartInvA.ToString(CultureInfo.InvariantCulture)}," +
                                                    $"IF(L{startRowCell}=\"C\", 1 - ({maxCumulativePartInvB.ToString(CultureInfo.InvariantCulture)} - {maxCumulativePartInvA.ToString(CultureInfo.InvariantCulture)}) - {maxCumulativePartInvA.ToString(CultureInfo.InvariantCulture)}," +
                                                    // Asignar a lo que represente a la clase o (C)
                                                    "0)))";
                            // Column O applies the same rule as column N, using the cumulative
                            // customer shares, so each row shows what fraction of customers its
                            // class holds.
                            matrix[matrixRow, 14] =
                                                    // Asignar a lo que represente a la clase A()
                                                    $"=IF(L{startRowCell}=\"A\", {maxCumulativePartItemA.ToString(CultureInfo.InvariantCulture)}," +
                                                    // Asignar a lo que represente a la clase B()
                                                    $"IF(L{startRowCell}=\"B\", {maxCumulativePartItemB.ToString(CultureInfo.InvariantCulture)} - {maxCumulativePartItemA.ToString(CultureInfo.InvariantCulture)}," +
                                                    $"IF(L{startRowCell}=\"C\", 1 - ({maxCumulativePartItemB.ToString(CultureInfo.InvariantCulture)} - {maxCumulativePartItemA.ToString(CultureInfo.InvariantCulture)}) - {maxCumulativePartItemA.ToString(CultureInfo.InvariantCulture)}," +
                                                    // Asignar a lo que represente a la clase o (C)
                                                    "0)))";
                            // Column P, whose header names it the search value for the A limit, is
                            // 1 minus the row's cumulative value share minus its cumulative
                            // customer share.
                            matrix[matrixRow, 15] = $"=1-K{startRowCell}-M{startRowCell}";

                            // matrixRow indexes the array from 0, while startRowCell tracks the
                            // matching sheet row from 8. Both advance together.
                            matrixRow++;
                            startRowCell++;

                            // Reports progress as rows done out of list.Count.
                            this.ProgressBarContext.SetValueProgressNonConcurrent(matrixRow, list.Count);
                        }

                        // Actualizar descripción de la barra de progreso
                        this.ProgressBarContext.DescriptionLabelProgress = $"Aplicando formatos y estilos Hoja {Domain.Enums.ABCPropertyValueEnumClass.NamesSheetByEnum(enumValueInIteration)}";
                        // Activando modo indeterminado
                        this.ProgressBarContext.IsIndeterminate = true;

                        // Ingresar los datos que se tienen en el arreglo previo y aplicar el borde correspondiente
                        var dataRange = (Microsoft.Office.Interop.Excel.Range)worksheetListTmp[i].Range[$"A{startRow}:" +
                                            $"{Domain.Utilities.UtilitiesForExcel.GetExcelColumnName(matrix.GetLength(1))}" +
                                            $"{startRow + matrix.GetLength(0) - 1}", Type.Missing];
                        // Writes the whole array in one COM call, starting at A8 and spanning one
                        // column per header (16, up to P). Strings starting with "=" become
                        // formulas. Each range is released right after use, so no COM reference is
                        // left open.
                        if (dataRange != null)
                        {
                            dataRange.Value = matrix;
                            dataRange.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
                            Marshal.ReleaseComObject(dataRange);
                        }

                        // Amarrar el color la celda del renglon superior y ventastotal
                        var headerSalesRange = (Microsoft.Office.Interop.Excel.Range)worksheetListTmp[i].Range[$"{ventasColumnString}{startRow - 1}:{ventasColumnString}{startRow - 1}", Type.Missing];
                        // Colours only the column-title cell of the column that the relative share
                        // divides.
                        if (headerSalesRange != null)
                        {
                            headerSalesRange.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#7030a0");
                            Marshal.ReleaseComObject(headerSalesRange);
                        }

                        // Amarrar el color a la clasificación correspondiente
                        var salesRange = (Microsoft.Office.Interop.Excel.Range)worksheetListTmp[i].Range[$"{ventasColumnString}{startRow}:{ventasColumnString}{endRowCell}", Type.Missing];
                        // Colours that same column from the first data row to endRowCell, which is
                        // startRow + list.Count - 1. For 100 customers that is rows 8 to 107.
                        if (salesRange != null)
                        {
                            salesRange.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#cc99ff");
                            Marshal.ReleaseComObject(salesRange);
                        }

                        // Amarrar el color a la fila donde se sabe que cambia de clasificación A
                        var limitRowRange = (Microsoft.Office.Interop.Excel.Range)worksheetListTmp[i].Range[$"A{fromClasificationA}:{Domain.Utilities.UtilitiesForExcel.GetExcelColumnName(matrix.GetLength(1))}{fromClasificationA}", Type.Missing];
                        // fromClasificationA is the sheet row of the item whose SearchValueLimitA
                        // is closest to zero: startRow + Number - 1, so rank 3 lands on row 10.
                        // With no items the Number defaults to 0 and the row is 7, the title row.
                        // That whole row gets a highlight fill.
                        if (limitRowRange != null)
                        {
                            limitRowRange.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#FFC000");
                            Marshal.ReleaseComObject(limitRowRange);
                        }

                        // Aplicar formato a los rangos con monedas
                        var currencyRange = (Microsoft.Office.Interop.Excel.Range)worksheetListTmp[i].Range[$"E{startRow}:H{startRow + matrix.GetLength(0) - 1}", Type.Missing];
                        // Columns E to H hold amounts (net, discount, cost, utility). Negative
                        // values are shown red in parentheses.
                        if (currencyRange != null)
                        {
                            currencyRange.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                            Marshal.ReleaseComObject(currencyRange);
                        }

                        // Aplicar formato a los rangos con porcentajes
                        var percentRange = (Microsoft.Office.Interop.Excel.Range)worksheetListTmp[i].Range[$"I{startRow}:K{startRow + matrix.GetLength(0) - 1},M{startRow}:P{startRow + matrix.GetLength(0) - 1}", Type.Missing];
                        if (percentRange != null)
                        {
                            percentRange.NumberFormat = "0.00%_);[Red](0.00%)";
                            Marshal.ReleaseComObject(percentRange);
                        }

                        // Verificar a quién se le otorga acceso a la utilidad del sistema
                        if (!Domain.RuntimeEnvironment.SalesUtilityAccess)
                        {
                            // Removes columns G to I, from the title row down to the last data
                            // row, for users without utility access. Formatting is applied first
                            // so the remaining columns keep their formats.
                            var utilityRange = (Microsoft.Office.Interop.Excel.Range)worksheetListTmp[i]
                            .Range[$"G{startRow - 1}:I{endRowCell}",
                                   Type.Missing];
                            if (utilityRange != null)
                            {
                                utilityRange.Delete();
                                Marshal.ReleaseComObject(utilityRange);
                            }
                        }

                        #region Partitions Bloqued to catch exception demand excel
                        // Ajustar anchos de columnas en excel
                        try
                        {
                            // Identificar la hoja activa
                            Microsoft.Office.Interop.Excel.Worksheet worksheetActive = worksheetListTmp[i];

                            // Iterar sobre las columnas de las hojas de excel          
                            worksheetActive.Columns.AutoFit();
                            // ActiveWindow settings apply only to the active sheet, so each sheet
                            // is activated before its column width, gridlines and frozen panes are
                            // set.
                            worksheetActive.Activate();
                            // Modificar el ancho de la columna manejando excepciones de COM
                            dynamic column1 = worksheetActive.Columns[1, Type.Missing];
                            column1.ColumnWidth = 1;
                            worksheetActive.Application.ActiveWindow.DisplayGridlines = false;
                            // SplitRow at startRow - 1 freezes rows 1 to 7, the header block and
                            // column titles, while data rows scroll.
                            worksheetActive.Application.ActiveWindow.SplitRow = startRow - 1;
                            worksheetActive.Application.ActiveWindow.FreezePanes = true;

                            // Runs after AutoFit, so extra width is added on top of the fitted
                            // widths. Any COM error in this layout block is swallowed so a layout
                            // failure does not abort the export.
                            Domain.Utilities.UtilitiesForExcel.IncrementColumnWidth(ref worksheetActive, enumerator.Count, 5, 1);
                        }
                        catch (COMException) { }
                        #endregion
                    }

                    // Turns on screen updating, events and automatic calculation before saving, so
                    // the formulas are recalculated.
                    excel.Application.ScreenUpdating = true;
                    excel.Application.EnableEvents = true;
                    excel.Application.Calculation = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationAutomatic;

                    #region Save In Excel Threat
                    // Guardar Archivo, asignar valores
                    excel.DisplayAlerts = false;

                    // Si se cumplen todas las condiciones se guarda el documento si no hay exepción
                    ((Microsoft.Office.Interop.Excel._Workbook)workbook).SaveAs(filename, Type.Missing, Type.Missing,
                                                             Type.Missing, Type.Missing, Type.Missing,
                                                             Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                                                             Type.Missing, Type.Missing, Type.Missing,
                                                             Type.Missing, Type.Missing);
                    ((Microsoft.Office.Interop.Excel._Workbook)workbook).Close(true, Type.Missing, Type.Missing);
                    // With DisplayAlerts off, SaveAs overwrites an existing file without a prompt.
                    // Close(true) and Quit end the Excel instance on the success path.
                    excel.Quit();
                    #endregion

                    // The value unwrapped by Task.Run: true means the file was saved.
                    return Task.FromResult(true);
                }
                catch (Exception ex)
                {
                    // Any failure, including COM errors outside the layout block, faults the
                    // returned task instead of throwing on the worker thread. The workbook is
                    // closed without saving and Excel is quit so its process does not stay open.
                    try
                    {
                        if (workbook != null)
                            ((Microsoft.Office.Interop.Excel._Workbook)workbook).Close(false, Type.Missing, Type.Missing);
                        excel?.Quit();
                    }
                    catch (COMException) { }
                    return Task.FromException<bool>(ex);
                }
                finally
                {
                    // Libera recursos de memoria del manejo del objeto que contiene la hoja de excel
                    worksheetList?.ForEach((ws) => Marshal.ReleaseComObject(ws));
                    // Sheets are released first, then the workbook, then the application, so child
                    // objects go before their parents.
                    worksheetList = null;

                    // Libera el objeto de excel
                    if (workbook != null)
                        Marshal.ReleaseComObject(workbook);

                    // Libera el objeto de excel
                    if (excel != null)
                        Marshal.ReleaseComObject(excel);
                    workbook = null;
                    excel = null;

                    // Intermediate COM objects (collections, borders, interiors, windows) are
                    // released by running the finalizers of their wrappers.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token);
        }
        #endregion

        /// <summary>
        /// Constructor por defecto de la clase
        /// </summary>
        public CustomerABCViewModel()
        {
            // Establecer la entidad del reporte ABC
            this.EntityFromABC = Domain.ViewModelsBase.ByWay.Customer;

            // Modificar texto de información para CancelContext
            this.CalculateCancelContext.ToolTipContentEnabled = $"Consultara información a la base de datos y procesara en base a los filtros establecidos, si no se selecciona ningún clasificador no se filtra por este parámetro";

            // Inicializar el control de acciones
            this.ExportCancelContext = new Tablero_Comercial.UI.Components.ActionCancelButtons.ActionCancelButtonsViewModel()
            {
                CancelGlobalTokenSource = new System.Threading.CancellationTokenSource(),
                LeyendButtonAction = "Exportar Clientes",
                LeyendButtonCancel = "Cancelar",
                ToolTipContentEnabled = $"Exportara la información calculada a un libro de excel en todas las formas de representación disponibles, cada una en una hoja diferente"
            };

            // Cargar los datos disponibles para este reporte
            ListOfRepresentation = !Domain.RuntimeEnvironment.SalesUtilityAccess ? new List<Dashboard.SalesandTops.ItemComboEnum>()
            {
                new Dashboard.SalesandTops.ItemComboEnum() { Id = 1, Description = "Importe de ventas", EnumItem = Domain.Enums.ABCPropertyValue.Net }
            } :
            new List<Dashboard.SalesandTops.ItemComboEnum>()
            {
                 new Dashboard.SalesandTops.ItemComboEnum() { Id = 1, Description = "Importe de ventas", EnumItem = Domain.Enums.ABCPropertyValue.Net },
                 new Dashboard.SalesandTops.ItemComboEnum() { Id = 3, Description = "Utilidad", EnumItem = Domain.Enums.ABCPropertyValue.Utility }
             };

            // Asincronicamente cargar lo necesario para el módulo de clasificadores
            LoadInitialResourcesAsync();

            // Cargar los comandos de clase base
            this.CalculateCancelContext.ActionCommand = new Core.Commands.ViewModelCommand(ExecuteCalculateCommand, CanCalculateCommand);
            // The four base-class commands are bound to this class's Execute/Can pairs. CanExecute
            // runs the checks below, which also refresh the tooltips.
            this.ClassifiersCommand = new Core.Commands.ViewModelCommand(ExecuteClassifiersCommand, CanClassifiersCommand);
            // Export is enabled only when CanExportCommand's full list of conditions holds.
            this.ExportCancelContext.ActionCommand = new Core.Commands.ViewModelCommand(ExecuteExportCommand, CanExportCommand);
            // Help opens a modal window owned by the main window.
            this.HelpCommand = new Core.Commands.ViewModelCommand(ExecuteHelpCommand, CanHelpCommand);

            // Establecer el primero por defecto al iniciar el viewModel
            this.ItemOfRepresentation = this.ListOfRepresentation?.FirstOrDefault();

            // Invocar el nuevo comando
            this.SelChangeCommand = new Core.Commands.RelayCommand<Dashboard.SalesandTops.ItemComboEnum>(ExecuteSelChangeCommand, CanSelChangeCommand);
        }

        /// <summary>
        /// Help never depends on permissions or running work.
        /// </summary>
        protected override bool CanHelpCommand(object obj) => true;

        /// <summary>
        /// Metodo para ejecutar el comando de ayuda
        /// </summary>
        /// <param name="obj"></param>
        protected override void ExecuteHelpCommand(object obj)
        {
            // The owner is the first visible main window. If none is visible, owner stays null and
            // the help dialog opens unowned.
            Window owner = null;
            foreach (Window windowNow in System.Windows.Application.Current.Windows)
                if (windowNow is Main.MainView && windowNow.IsVisible)
                {
                    owner = windowNow;
                    break;
                }

            // Obtener la página de ayuda
            var helpView = new UI.Analysis.CustomerABC.HelpCustomerABC.HelpCustomerABCView(owner);

            // Mostrar el modal de ayuda
            helpView.ShowDialog();
        }

        /// <summary>
        /// Requires report access and a classifier array whose entries are all non-null. An empty
        /// array passes, because the fold starts at true. A missing array or context gives null,
        /// which is not true, so the command stays off until the async classifier load fills it.
        /// </summary>
        protected override bool CanClassifiersCommand(object obj)
          => (Domain.Authorization.A_CustomerABCReport?.Access ?? false) &&
              UseClassifiersContext?.ClassificationCustomer?.ArrayOfClassifier?.Select((x) => { return x != null; })?.Aggregate(true, (acc, x) => { return acc & x; }) == true;

        /// <summary>
        /// Metodo para ejecutar el comando de clasificadores en el reporte
        /// </summary>
        /// <param name="obj"></param>
        protected override void ExecuteClassifiersCommand(object obj)
        {
            // The dialog starts from the current classification. The result replaces it only when
            // the dialog returns true; cancelling keeps the old one.
            var selectClassifierSorterView = new UI.Dialogs.SelectSorter.SelectSorterView(Domain.RuntimeEnvironment.GetValidWindowForOwner<Main.MainView>(), this.UseClassifiersContext.ClassificationCustomer);

            // Verificar el resultado
            if (selectClassifierSorterView.ShowDialog() == true)
                UseClassifiersContext.ClassificationCustomer = selectClassifierSorterView.ClassificationResponse;
        }

        /// <summary>
        /// Every failed condition adds its own line to the tooltip, so a report not yet calculated
        /// and with no rows shows both reasons under one heading.
        /// </summary>
        protected override bool CanExportCommand(object obj)
        {
            // An empty text clears the disabled tooltip when nothing blocks the command.
            string tooltipText = "";

            // Access lets the user see the report; the Excel permission on the next check is
            // needed separately to export.
            if (!(Domain.Authorization.A_CustomerABCReport?.Access ?? false))
                tooltipText += "\nNo se cuenta con acceso a este reporte";
            if (!(Domain.Authorization.A_CustomerABCReport?.Excel ?? false))
                tooltipText += "\nNo se cuenta con permiso de exportación de este reporte";
            // Verificar si hay al menos una forma de representación
            if ((this.ListOfRepresentation?.Any() ?? false) == false)
                tooltipText += "\nNo se encontraron opciones de representación disponibles";
            // _lastFilterAnalisisABC is the filter of the last calculation and feeds the dates and
            // inactive-flag text in the Excel header, so export needs it set.
            if (this._lastFilterAnalisisABC is null)
                tooltipText += "\nNo se ha calculado este reporte";
            // Rows shown in the grid are required, so an empty result cannot be exported.
            if ((this.DgvList?.Any() ?? false) == false)
                tooltipText += "\nNo hay datos para exportar";
            // The three flags are shared with calculate and selection change, so only one
            // operation runs at a time.
            if (this._isExecutingCalculate || this._isExecutingExport || this._isExecutingSelChange)
                tooltipText += "\nUn procedimiento en ejecución";

            // Concentrar toda la información en el help context
            if (!string.IsNullOrEmpty(tooltipText))
                this.ExportCancelContext.ToolTipContentNotEnabled = $"Algunas condiciones no permiten:{tooltipText}";
            else
                this.ExportCancelContext.ToolTipContentNotEnabled = "";

            // Verificar que no haya procedimientos en ejecución
            if ((Domain.Authorization.A_CustomerABCReport?.Access ?? false) &&
                (Domain.Authorization.A_CustomerABCReport?.Excel ?? false) &&
                 (this.ListOfRepresentation?.Any() ?? false) &&
                  (this._lastFilterAnalisisABC is not null) && (this.DgvList?.Any() ?? false))
                return !(this._isExecutingCalculate || this._isExecutingExport || this._isExecutingSelChange);

            // Reached when any permission, representation, calculation or data condition fails,
            // even if nothing is running.
            return false;
        }

        /// <summary>
        /// Calculation needs access, a selected representation and a fully loaded classifier array,
        /// and no operation running.
        /// </summary>
        protected override bool CanCalculateCommand(object obj)
        {
            // Built like the export tooltip, with one line per failed condition.
            string tooltipText = "";

            // Only report access is checked here; the Excel permission is needed for export alone.
            if (!(Domain.Authorization.A_CustomerABCReport?.Access ?? false))
                tooltipText += "\nNo se cuenta con acceso a este reporte";
            // The constructor selects the first representation, so this normally fails only if the
            // list is empty.
            if (this.ItemOfRepresentation is null)
                tooltipText += "\nNo se ha seleccionado ninguna forma de representación";
            // Verificar los clasificadores
            if (this.UseClassifiersContext?.ClassificationCustomer?.ArrayOfClassifier?.Aggregate(true, (acc, x) => { return acc && x != null; }) != true)
                tooltipText += "\nProblemas con los clasificadores";
            // Shares the running flags with export, so a running export also blocks recalculation.
            if (this._isExecutingCalculate || this._isExecutingExport || this._isExecutingSelChange)
                tooltipText += "\nUn procedimiento en ejecución";

            // Concentrar toda la información en el help context
            if (!string.IsNullOrEmpty(tooltipText))
                this.CalculateCancelContext.ToolTipContentNotEnabled = $"Algunas condiciones no permiten:{tooltipText}";
            else
                this.CalculateCancelContext.ToolTipContentNotEnabled = "";

            // Verificar que no haya procedimientos en ejecución
            if ((Domain.Authorization.A_CustomerABCReport?.Access ?? false) && this.ItemOfRepresentation is not null &&
                  this.UseClassifiersContext?.ClassificationCustomer?.ArrayOfClassifier?.Aggregate(true, (acc, x) => { return acc && x != null; }) == true)
                return !(this._isExecutingCalculate || this._isExecutingExport || this._isExecutingSelChange);

            // Reached when access, a representation or the classifier array is missing.
            return false;
        }
    }
}
