#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Application = System.Windows.Application;

#endregion

namespace Tablero_Comercial.UI.Inventory.KardexProducts;

internal partial class KardexProductsViewModel : ProductViewModelBase
{
    /// <summary>
    /// Palette of the highlighted returns: light fills on a light workbook, dark fills otherwise.
    /// </summary>
    public bool LightTheme { get; set; } = true;

    /// <summary>
    /// Writes the summary block of one product (its rows, all with the same IdProducto), one
    /// section per warehouse, on the last sheet of WSpList.
    /// </summary>
    private Task SaveDataOfDataSource(List<Kardex> GroupEntity) => PrintSummaryAsync(GroupEntity);

    private async Task ProcessKardex()
    {
        // The stopwatch is created again on the dispatcher thread. From then on it is started,
        // stopped and read from different threads.
        var stopwatch = new Stopwatch();
        await Application.Current.Dispatcher.InvokeAsync(() => stopwatch = new Stopwatch());

        // Valores de Ventana indeterminado

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            stopwatch.Start();
        });

        var nListKardex = new List<Kardex>();

        // Recorrido de datos del Kardex

        var p = 0;
        // Grouping only joins rows that sit next to each other, so ListKardex must already be
        // ordered by IdProducto. A product that shows up in two separate runs is saved as two
        // groups. The -1 start means the first row always takes the else branch.
        var previousProductKey = -1;

        // Rows with ExistenceControl 2 or 3 and TransferType 3 are skipped by the condition below;
        // every other row is kept. Skipped rows return before the progress update, so the bar can
        // finish below ListKardex.Count.
        foreach (var i in ListKardex)
        {
            if (CancelTokenGlobal.Token.IsCancellationRequested) break;

            // De principio a fin suma entradas y salidas
            // Entradas 1 y 3, Salidas 2 y 3, Partidas internas del traspaso 3
            if ((i.ExistenceControl != 2 && i.ExistenceControl != 3 || i.TransferType == 3) &&
                (i.ExistenceControl == 2 || i.ExistenceControl == 3)) continue;
            // Entradas, Salidas, Partidas internas del traspaso 3
                
            // Reagrupado de Productos
            if (i.IdProducto == previousProductKey)
            {
                // Guardar Producto Reagrupado
                nListKardex.Add(i);
            }
            else
            {
                // Guardar los siguientes datos en el método
                await SaveDataOfDataSource(nListKardex);

                // The key changes before the new list is built, so the next rows of the same
                // product go into this list.
                previousProductKey = i.IdProducto;
                nListKardex = new List<Kardex>
                {
                    i
                };
            }

            // p counts only the rows that passed the filter, while ListKardex.Count counts them
            // all.
            await SetValueProgress(p += 1, ListKardex.Count);
        }

        // Guardar los últimos datos en el método
        await SaveDataOfDataSource(nListKardex);

        // Culminás todos los registros de datos
        stopwatch.Stop();
        Console.WriteLine($@"Duración Procesamiento:{stopwatch.ElapsedMilliseconds:N0}");

        // Valores de Ventana indeterminado
        IsIndeterminate = true;
    }

    private void SaveFormatInformation()
    {
        // Proceso 5 / 10 Evaluando Columnas Requeridas
        DescriptionLabelProgress = "Proceso 5 / 10 Evaluando Columnas Requeridas";

        foreach (var wSp in WSpList)
        {
            if (wSp.RequirePedimentos == false)
            {
                var colExchange = GetExcelColumnName(wSp.ColumnPetition);
                // The block is 6 columns wide, starting at ColumnPetition, so the last column is
                // ColumnPetition + 5.
                var colEnd = GetExcelColumnName(wSp.ColumnPetition + 6 - 1);

                // The range runs from one row above RowInitialValues (the header row) to
                // RowIteration + 1 (the grand total row), so header, data and total all shift left
                // together. For example, with ColumnPetition 10 the 6 columns J through O are
                // removed.
                wSp.Worksheet.Range[colExchange + (wSp.RowInitialValues - 1) + $":{colEnd}" + (wSp.RowIteration + 1)]
                    .Delete();

                // -1 marks the exchange rate column as gone. SaveFormat only formats it when the
                // value is above 0.
                wSp.ColumnExchangeRate = -1;
                wSp.Columns -= 6;
            }

            // The steps must stay in order: petition block, then series, then lots. Each later
            // deletion uses indices that were already shifted by the earlier ones.
            if (wSp.RequireSeries == false)
            {
                var col = GetExcelColumnName(wSp.ColumnSeries);

                wSp.Worksheet.Range[col + (wSp.RowInitialValues - 1) + $":{col}" + (wSp.RowIteration + 1)]
                    .Delete();
                    
                // Deleting one column moves every later column one to the left. The exchange rate
                // and petition indices drop by one because they sit to the right of the series
                // column.
                wSp.ColumnExchangeRate -= 1;
                wSp.ColumnPetition -= 1;
                wSp.ColumnSeries = -1;
                wSp.Columns -= 1;
            }

            if (wSp.RequireLotes == false)
            {
                var col = GetExcelColumnName(wSp.ColumnLote);
                var colEnd = GetExcelColumnName(wSp.ColumnLote + 1);

                // The lot data takes two side-by-side columns, ColumnLote and ColumnLote + 1, and
                // both are deleted for the same rows.
                wSp.Worksheet.Range[
                        $"{col}" + (wSp.RowInitialValues - 1) + $":{colEnd}" + (wSp.RowIteration + 1)].Delete();

                // The exchange rate, petition and series columns lie to the right of the lots, so
                // each moves left by the 2 deleted columns.
                wSp.ColumnExchangeRate -= 2;
                wSp.ColumnPetition -= 2;
                wSp.ColumnSeries -= 2;

                wSp.ColumnLote = -1;
                wSp.Columns -= 2;
            }
        }
    }


    private void SaveFormat()
    {
        // Proveemos la cantidad de Columnas y R filas de la tabla
        foreach (var wSp in WSpList)
        {
            // The "Total General" label fills the two columns just left of the units column. With
            // columnInUnits 12, it spans J and K.
            var colType = GetExcelColumnName(columnInUnits - 2);
            var colInTotal = GetExcelColumnName(columnInUnits - 1);

            // Verificamos si dispone el tipo de cambio para su formato
            if (wSp.ColumnExchangeRate > 0)
            {
                var col = GetExcelColumnName(wSp.ColumnExchangeRate);

                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    // Only the data rows get the exchange rate format, from RowInitialValues to
                    // RowIteration - 1. RowIteration itself is not included, and the grand total
                    // is at RowIteration + 1.
                    var r = wSp.Worksheet.Range[
                        $"{col}" + (wSp.RowInitialValues) + $":{col}" + (wSp.RowIteration - 1), Type.Missing];

                    if (r != null) r.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                }
            }

            // Unimos el nombre con respecto a la etiqueta principal
            if (!CancelTokenGlobal.Token.IsCancellationRequested)
            {
                var r = wSp.Worksheet.Range[
                    $"{colType}" + (wSp.RowIteration + 1) + $":{colInTotal}" + (wSp.RowIteration + 1),
                    Type.Missing];

                if (r != null)
                {
                    // The merge has to happen before the value is written so the label fills the
                    // whole merged cell.
                    r.Merge();
                    r.set_Value(Type.Missing, "Total General");
                }
            }

            // Colocamos la columna de Unidades - columna donde está el título total
            var colTotal = GetExcelColumnName(columnInUnits);
            var colSecondTotal = GetExcelColumnName(columnInUnits + 2);

            if (!CancelTokenGlobal.Token.IsCancellationRequested)
            {
                var rColumnUnits = wSp.Worksheet.Range[
                    $"{colTotal}" + (wSp.RowIteration + 1) + $":{colSecondTotal}" + (wSp.RowIteration + 1)];

                // One formula goes into three cells, from colTotal to colTotal + 2. The label
                // column is absolute ($), but the summed column is relative, so Excel moves it for
                // each cell. With columnInUnits 12, L sums L, M sums M and N sums N.
                if (rColumnUnits != null)
                    rColumnUnits.set_Value(Type.Missing,
                        @"=SUMIF(" + $"${colInTotal}" + (wSp.RowInitialValues) + $":${colInTotal}" +
                        (wSp.RowIteration - 1) + "" + @",""Total""," + $"{colTotal}" + (wSp.RowInitialValues) +
                        $":{colTotal}" + (wSp.RowIteration - 1) + "" + ")");
            }

            // Colocamos la columna de Importe - columna donde está el título total
            var colImports = GetExcelColumnName(columnInImports);
            var colSecondImports = GetExcelColumnName(columnInImports + 2);

            if (!CancelTokenGlobal.Token.IsCancellationRequested)
            {
                var rColumnUnits = wSp.Worksheet.Range[
                    $"{colImports}" + (wSp.RowIteration + 1) + $":{colSecondImports}" + (wSp.RowIteration + 1)];

                // This is the same three-column SUMIF as for units, but it is anchored at
                // columnInImports and still filtered on the same label column.
                if (rColumnUnits != null)
                    rColumnUnits.set_Value(Type.Missing,
                        @"=SUMIF(" + $"${colInTotal}" + (wSp.RowInitialValues) + $":${colInTotal}" +
                        (wSp.RowIteration - 1) + "" + @",""Total""," + $"{colImports}" + (wSp.RowInitialValues) +
                        $":{colImports}" + (wSp.RowIteration - 1) + "" + ")");
            }

            // Colocamos numerico miles números positivos y negativos a unidades y total sin símbolo moneda

            var colUnitsTotal = GetExcelColumnName(columnInUnits + 2);

            if (!CancelTokenGlobal.Token.IsCancellationRequested)
            {
                // The plain number format covers the data rows down to the grand total row, from
                // the units column to units + 2.
                var r = wSp.Worksheet.Range[
                    $"{colTotal}" + wSp.RowInitialValues + $":{colUnitsTotal}" + (wSp.RowIteration + 1),
                    Type.Missing];

                if (r != null) r.NumberFormat = "#,##0.00_);[Red](#,##0.00)";
            }

            // Colocamos numérico de Miles con simbolo moneda al importe

            var colImport = GetExcelColumnName(columnInImports - 1);

            if (!CancelTokenGlobal.Token.IsCancellationRequested)
            {
                // The currency format starts one column before columnInImports and ends at
                // columnInImports + 2. It is applied after the plain format, so it wins where the
                // two ranges overlap.
                var r = wSp.Worksheet.Range[
                    $"{colImport}" + wSp.RowInitialValues + $":{colSecondImports}" + (wSp.RowIteration + 1),
                    Type.Missing];

                if (r != null) r.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
            }

            // Colocamos negrillas a los totales y les ponemos borde

            var colStrType = GetExcelColumnName(columnInUnits - 2);

            if (!CancelTokenGlobal.Token.IsCancellationRequested)
            {
                // The bold and border cover the merged label through the last units total cell,
                // all on the grand total row.
                var r = wSp.Worksheet.Range[
                    $"{colStrType}" + (wSp.RowIteration + 1) + $":{colUnitsTotal}" + (wSp.RowIteration + 1),
                    Type.Missing];

                if (r != null)
                {
                    r.Font.Bold = true;
                    r.Borders.LineStyle = XlLineStyle.xlContinuous;
                }
            }

            if (!CancelTokenGlobal.Token.IsCancellationRequested)
            {
                var r = wSp.Worksheet.Range[
                    $"{colImports}" + (wSp.RowIteration + 1) + $":{colSecondImports}" + (wSp.RowIteration + 1),
                    Type.Missing];

                if (r != null)
                {
                    r.Font.Bold = true;
                    r.Borders.LineStyle = XlLineStyle.xlContinuous;
                }
            }

            // Si recibimos la cancelación, Abandonamos TAREA
            if (CancelTokenGlobal.Token.IsCancellationRequested) return;

            // Autoajustamos el tamaño de las columnas
            try
            {
                // AutoFit runs first. The fixed width set below then overrides whatever it picked
                // for column 3.
                wSp.Worksheet.Columns.AutoFit();

                // Fijamos la primer Fila para que no se mueva
                wSp.Worksheet.Activate();
                // Column 3 gets a fixed width of 12 after AutoFit.
                wSp.Worksheet.Columns[3].ColumnWidth = 12; // Columna del número de moneda se evalua lento
                // ActiveWindow always refers to the active sheet, so the Activate call above has
                // to come first. With SplitRow 7, the top 7 rows stay frozen.
                app.ActiveWindow.SplitRow = 7;
                app.ActiveWindow.FreezePanes = true;
            }
            catch (COMException)
            {
                // · Cancelado por el usuario 
                // · Error al intentar congelar los paneles o columnas
            }
        }
    }

    private void SaveFormatStylesCells()
    {
        // The bar is reset here so each stage's fraction starts from 0.
        Application.Current.Dispatcher.Invoke(() => { ValueProgress = 0; });

        if (CancelTokenGlobal.Token.IsCancellationRequested) return;

        // Proceso 6 / 10 Procesamiento de Títulos de Grupo
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        // Barra de proceso

        Application.Current.Dispatcher.Invoke(() =>
        {
            IsIndeterminate = false; // Valores de Ventana Progress Determinado
            DescriptionLabelProgress = "Proceso 6 / 10 Aplicando Estilos a Títulos de Grupo";
        });

        var countStyle = 0;
        var progress = new ConcurrentBag<int>();

        // The total is the number of title ranges, and each styled range adds 1 to the progress.
        var totalStyles = WSpList.Sum(selector => selector.CoordinatesTitleEntity.Count);
            
        var lockErrorSaveTitleEntity = new object();

        foreach (var wSp in WSpList)
        {
            var wSpItem = wSp;
                
            // Establezco alcance y Limito paralelismo
            var orderTitle = wSpItem.CoordinatesTitleEntity.OrderByDescending(OrBy => OrBy.Item2 - OrBy.Item1 + 1)
                .ThenByDescending(ThBy => ThBy.Item1);

            try
            {
                // The ordered sequence is copied into a ConcurrentBag before the parallel loop,
                // and options controls how many items run at once.
                Parallel.ForEach(new ConcurrentBag<(int, int)>(orderTitle), options, orderItem =>
                {
                    // A sheet without a Worksheet is skipped item by item instead of stopping the
                    // loop.
                    if (wSpItem.Worksheet == null) return;

                    // Proveemos la columna donde se escribe y la última columna donde se escribe
                    var colInRange = GetExcelColumnName(wSpItem.ColumnInTotal);
                    var colEnd = GetExcelColumnName(wSpItem.Columns);

                    // Letras que indican Inicio y fin
                    var rStart = wSpItem.Worksheet.Range[colInRange + orderItem.Item1 + ":" + colInRange + orderItem.Item1,
                        Type.Missing];
                                    
                    // Alinear a la derecha
                    if (rStart != null)
                        rStart.HorizontalAlignment = XlHAlign.xlHAlignRight;

                    // Si recibimos la cancelación, Abandonamos TAREA
                    if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                    // The title style covers rows Item1 to Item2, from ColumnInTotal out to the
                    // last table column, wSpItem.Columns. That last index already reflects the
                    // columns removed in SaveFormatInformation.
                    var rStyleTitle = wSpItem.Worksheet.Range[colInRange + orderItem.Item1 + ":" + colEnd + orderItem.Item2,
                        Type.Missing];
                                    
                    if (rStyleTitle != null) rStyleTitle.Style = "StyleTitle";

                    // This guard keeps the divisor from being zero.
                    if (totalStyles == 0) return;

                    // countStyle is shared by all workers, so it is only changed while holding
                    // this lock.
                    lock (progress)
                        countStyle += orderItem.Item2 - orderItem.Item1 + 1;

                    progress.Add(1);

                    // InvokeAsync does not wait for the UI, so a worker never blocks on the
                    // dispatcher.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        ValueProgress = progress.Sum() / (totalStyles * 1.0);
                    });
                });
            }
            catch (OperationCanceledException)
            {
            }

            // Limpiamos memoria
            wSpItem.CoordinatesTitleEntity.Clear();
            // The list is cleared and set to null once styled, so this stage can run only once per
            // export. Running it again would throw in the Sum above unless the lists were filled
            // again.
            wSpItem.CoordinatesTitleEntity = null;
        }

        stopwatch.Stop();
        Console.WriteLine($@"Duración Estilos Títulos de Grupo:{stopwatch.ElapsedMilliseconds:N0}");
        
        if (CancelTokenGlobal.Token.IsCancellationRequested) return;

        // Each stage starts the next one only if there was no cancellation, so the stages always
        // run in order 6 to 10.
        SaveFormatStylesCellsRowInitialInv(stopwatch);
    }

    private void SaveFormatStylesCellsRowInitialInv(Stopwatch stopwatch)
    {
        // Proceso 7 / 10 Estilos de Inventario inicial
        stopwatch = new Stopwatch();
        stopwatch.Start();

        // Barra de proceso

        Application.Current.Dispatcher.Invoke(() =>
        {
            DescriptionLabelProgress = "Proceso 7 / 10 Aplicando Estilos a Fila Inventario Inicial";
        });

        var countStyle = 0;
        var progress = new ConcurrentBag<int>();

        // Each entry is one row number, so every item adds exactly 1 to the progress.
        var totalStyles = WSpList.Sum(selector => selector.CoordinatesRowInitialInv.Count);

        var lockErrorSaveRowInitialInv = new object();

        foreach (var wSp in WSpList)
        {
            var wSpItem = wSp;

            // Establezco alcance y Limito paralelismo
            var orderRowInitialInv = wSpItem.CoordinatesRowInitialInv
                .OrderByDescending(OrBy => OrBy);
                
            try
            {
                // Se dispone inicialización para aplicar los estilos en paralelo
                Parallel.ForEach(new ConcurrentBag<int>(orderRowInitialInv), options, orderItem =>
                {
                    if (wSpItem.Worksheet == null) return;

                    // Proveemos la columna donde se escribe y la última columna donde se escribe
                    var colInRange = GetExcelColumnName(wSpItem.ColumnInTotal);
                    // The yellow fill goes on the single cell just left of ColumnInTotal.
                    var colInImports = GetExcelColumnName(wSpItem.ColumnInTotal - 1);
                    // The opening stock style runs two columns past ColumnImportsTotal, ending at
                    // the last import cell.
                    var colEnd = GetExcelColumnName(wSpItem.ColumnImportsTotal + 2);

                    // Letras que indican Inicio y fin
                    var rStart = wSpItem.Worksheet.Range[colInRange + orderItem + ":" + colInRange + orderItem,
                        Type.Missing];

                    var rImports = wSpItem.Worksheet.Range[colInImports + orderItem + ":" + colInImports + orderItem,
                        Type.Missing];
                                    
                    // Alineación a la derecha
                    if (rStart != null)
                        rStart.HorizontalAlignment = XlHAlign.xlHAlignRight;

                    // Fondo amarillo de la descripción total sólo 3 columnas No. Mov, Tipo, Fecha
                    if (rImports != null) rImports.Interior.Color = XlRgbColor.rgbYellow;

                    // Si recibimos la cancelación, Abandonamos TAREA
                    if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                    // Alignment and fill are set before the cancellation check. A cancelled item
                    // may keep those but not the style.
                    var rStyleInitialInv = wSpItem.Worksheet.Range[colInRange + orderItem + ":" + colEnd + orderItem,
                        Type.Missing];


                    if (rStyleInitialInv != null) rStyleInitialInv.Style = "StyleInitialInv";

                    if (totalStyles == 0) return;

                    lock (progress)
                        countStyle += 1;

                    progress.Add(1);

                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        ValueProgress = progress.Sum() / (totalStyles * 1.0);

                    });
                });
            }
            catch (OperationCanceledException)
            {
            }

            // Limpiamos memoria
            wSpItem.CoordinatesRowInitialInv.Clear();
            wSpItem.CoordinatesRowInitialInv = null;
        }

        stopwatch.Stop();
        Console.WriteLine($@"Duración Estilos Inventario inicial:{stopwatch.ElapsedMilliseconds:N0}");

        if (CancelTokenGlobal.Token.IsCancellationRequested) return;

        SaveFormatStylesCellsData(stopwatch);
    }

    private void SaveFormatStylesCellsData(Stopwatch stopwatch)
    {
        // Proceso 8 / 10 Los Datos van en un rango es fijo solo se escriben valores
        stopwatch = new Stopwatch();
        stopwatch.Start();

        // Barra de proceso

        Application.Current.Dispatcher.Invoke(() =>
        {
            DescriptionLabelProgress = "Proceso 8 / 10 Aplicando Estilos a Datos";
        });
            
        // Operaciones paralelas
        var countStyle = 0;
        var progress = new ConcurrentBag<int>();

        // The divisor counts ranges, and each styled range adds 1.
        var totalStyles = WSpList.Sum(selector => selector.CoordinatesDataEntity.Count);

        var lockErrorSaveDataEntity = new object();
            
        foreach (var wSp in WSpList)
        {
            var wSpItem = wSp;

            // Proveemos la ultima columna donde se coloca la característica
            var colMax = GetExcelColumnName(wSpItem.Columns);

            // Establezco alcance y Limito paralelismo
            var orderDataEntity = wSpItem.CoordinatesDataEntity
                .OrderByDescending(OrBy => OrBy.Item2 - OrBy.Item1 + 1)
                .ThenByDescending(ThBy => ThBy.Item1);
            try
            {
                // Se da inicio a la carga de los registros de Datos de la(s) tabla(s)
                Parallel.ForEach(new ConcurrentBag<(int, int)>(orderDataEntity), options, orderItem =>
                {
                    if (wSpItem.Worksheet == null) return;

                    // Proveemos la columna donde se escribe y la última columna donde se escribe
                    var colInRange = GetExcelColumnName(wSpItem.ColumnInRange);
                    var colDescription = GetExcelColumnName(wSpItem.ColumnInTotal);
                    var colImports = GetExcelColumnName(wSpItem.ColumnImportsTotal);
                    var colInTotal = GetExcelColumnName(wSpItem.ColumnInTotal - 1);

                    // Letras que indican Inicio, fin y Descripción
                    var r = wSpItem.Worksheet.Range[colInRange + orderItem.Item1 + ":" + colMax + orderItem.Item1,
                        Type.Missing];

                    // The description cell is ColumnInTotal, and the movement type is in the
                    // column just before it.
                    var rDescription = wSpItem.Worksheet.Range[
                        $"{colDescription}" + (orderItem.Item1) + ":" + colDescription + (orderItem.Item1),
                        Type.Missing];
                    
                    var rImports = wSpItem.Worksheet.Range[
                        $"{colImports}" + (orderItem.Item1) + ":" + colImports + (orderItem.Item1),
                        Type.Missing];
                    
                    // Alineamos el texto descripción a la izquierda
                    if (rDescription != null)
                        rDescription.HorizontalAlignment = XlHAlign.xlHAlignLeft;

                    // Alineamos la columna [tipo de movimiento] a la derecha
                    var rInTotal = wSpItem.Worksheet.Range[colInTotal + orderItem.Item1 + ":" + colInTotal + orderItem.Item1,
                        Type.Missing];
                    if (rInTotal != null)
                        rInTotal.HorizontalAlignment = XlHAlign.xlHAlignRight;

                    // Agregamos color a descripciones de Devolución de venta y compra
                    if (rDescription != null &&
                        wSpItem.Worksheet.Cells[orderItem.Item1, colDescription].Value != null &&
                        (wSpItem.Worksheet.Cells[orderItem.Item1, colDescription].Value.ToString()?
                             .Contains("Nota de Crédito") == true ||
                         wSpItem.Worksheet.Cells[orderItem.Item1, colDescription].Value.ToString()?
                             .Contains("Dev. Venta") == true))
                    {
                        // The theme flag picks a light or a dark highlight for the same three
                        // cells.
                        if (LightTheme)
                        {
                            // rInTotal is assumed to be non-null here, so it is not checked first.
                            rInTotal!.Interior.Color = XlRgbColor.rgbMistyRose;
                            rDescription.Interior.Color = XlRgbColor.rgbMistyRose;
                            rImports.Interior.Color = XlRgbColor.rgbMistyRose;
                        }
                        else
                        {
                            rInTotal!.Interior.Color = XlRgbColor.rgbMaroon;
                            rDescription.Interior.Color = XlRgbColor.rgbMaroon;
                            rImports.Interior.Color = XlRgbColor.rgbMaroon;
                        }
                    }

                    // Si recibimos la cancelación, Abandonamos TAREA
                    if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                    // The StyleData style is applied after the fills are set.
                    if (r != null) r.Style = "StyleData";

                    if (totalStyles == 0) return;

                    // Depende cuantas Filas a incrementar  
                    lock (progress)
                        countStyle += orderItem.Item2 - orderItem.Item1 + 1;

                    progress.Add(1);

                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        ValueProgress = progress.Sum() / (totalStyles * 1.0);

                    });
                });
            }
            catch (OperationCanceledException)
            {
            }

            // Limpiamos memoria
            wSpItem.CoordinatesDataEntity.Clear();
            wSpItem.CoordinatesDataEntity = null;
        }

        stopwatch.Stop();
        Console.WriteLine($@"Duración Estilos Datos:{stopwatch.ElapsedMilliseconds:N0}");

        if (CancelTokenGlobal.Token.IsCancellationRequested) return;

        SaveFormatStylesCellsImportsTot(stopwatch);
    }

    private void SaveFormatStylesCellsImportsTot(Stopwatch stopwatch)
    {
        // Proceso 9 / 10 Los Totales de desglose inventarios
        stopwatch = new Stopwatch();
        stopwatch.Start();

        // Barra de proceso

        Application.Current.Dispatcher.Invoke(() =>
        {
            DescriptionLabelProgress = "Proceso 9 / 10 Aplicando Estilos a Totales de Grupo";
        });

        var countStyle = 0;
        var progress = new ConcurrentBag<int>();

        // Each total range adds 1 to the progress, no matter how many rows it spans.
        var totalStyles = WSpList.Sum(selector => selector.CoordinatesImportsTotEntity.Count);

        var lockErrorSaveImportsTotEntity = new object();
            
        foreach (var wSp in WSpList)
        {
            var wSpItem = wSp;
            
            // Establezco alcance y Limito paralelismo
            var orderImportsTotEntity = wSpItem.CoordinatesImportsTotEntity.OrderByDescending(OrBy => OrBy.Item2);
                
            try
            {
                Parallel.ForEach(new ConcurrentBag<(int, int)>(orderImportsTotEntity), options, orderItem =>
                {
                    if (wSpItem.Worksheet == null) return;

                    // Proveemos la columna donde se escribe y la última columna donde se escribe
                    var colInRange = GetExcelColumnName(wSpItem.ColumnInRange);
                    var colDescription = GetExcelColumnName(wSpItem.ColumnInTotal);
                    var colDescriptionFin = GetExcelColumnName(wSpItem.ColumnInTotal + 2);
                    var colInUnits = GetExcelColumnName(wSpItem.ColumnInUnits);
                    var colImports = GetExcelColumnName(wSpItem.ColumnImportsTotal);
                    var colImportsFin = GetExcelColumnName(wSpItem.ColumnImportsTotal + 2);

                    // Letras que indican Inicio, fin y Descripción
                    var rStart = wSpItem.Worksheet.Range[colInRange + orderItem.Item1 + ":" + colDescription + orderItem.Item1,
                        Type.Missing];
                    var rEnd = wSpItem.Worksheet.Range[colInRange + orderItem.Item2 + ":" + colDescription + orderItem.Item2,
                        Type.Missing];

                    var rDescription = wSpItem.Worksheet.Range[
                        $"{colDescription}" + (orderItem.Item1) + $":{colDescriptionFin}" + (orderItem.Item1),
                        Type.Missing];

                    var rInUnits = wSpItem.Worksheet.Range[
                        $"{colInUnits}" + (orderItem.Item1) + $":{colInUnits}" + (orderItem.Item1),
                        Type.Missing];
                        
                    var rInTotal = wSpItem.Worksheet.Range[
                        $"{colImports}" + (orderItem.Item1) + $":{colImportsFin}" + (orderItem.Item1),
                        Type.Missing];
                        
                    // Alineamos el texto descripción a la izquierda
                    if (rDescription != null)
                        rDescription.HorizontalAlignment = XlHAlign.xlHAlignLeft;

                    // Resultado de las columnas de unidades y el total
                    if (rInUnits != null && rInTotal != null)
                    {
                        // Right alignment is only set when both the units cell and the totals
                        // cells resolve.
                        rInUnits.HorizontalAlignment = XlHAlign.xlHAlignRight;
                        rInTotal.HorizontalAlignment = XlHAlign.xlHAlignRight;
                    }

                    // Si recibimos la cancelación, Abandonamos TAREA
                    if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                    // The style block runs from row Item1 to row Item2, across from ColumnInRange
                    // to ColumnImportsTotal + 2.
                    var rStyleImportsTot = wSpItem.Worksheet.Range[colInRange + orderItem.Item1 + ":" + colImportsFin + orderItem.Item2,
                        Type.Missing];

                    if (rStyleImportsTot != null) rStyleImportsTot.Style = "StyleImportsTot";

                    if (totalStyles == 0) return;

                    lock (progress)
                        countStyle += 1;

                    progress.Add(1);

                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        ValueProgress = progress.Sum() / (totalStyles * 1.0);
                    });
                });
            }
            catch (OperationCanceledException)
            {
            }

            // Limpiamos memoria
            wSpItem.CoordinatesImportsTotEntity.Clear();
            wSpItem.CoordinatesImportsTotEntity = null;
        }
            
        stopwatch.Stop();
        Console.WriteLine($@"Duración Estilos Totales de Grupo:{stopwatch.ElapsedMilliseconds:N0}");

        if (CancelTokenGlobal.Token.IsCancellationRequested) return;

        SaveFormatStylesCellsCharact(stopwatch);
    }
        
    private void SaveFormatStylesCellsCharact(Stopwatch stopwatch)
    {
        // Proceso 10 / 10 Procesamiento de Características
        stopwatch = new Stopwatch();
        stopwatch.Start();

        // Barra de proceso

        Application.Current.Dispatcher.Invoke(() =>
        {
            DescriptionLabelProgress = "Proceso 10 / 10 Aplicando Estilos a Características";
        });

        var countStyle = 0;
        var progress = new ConcurrentBag<int>();

        var totalStyles = WSpList.Sum(selector => selector.CoordinatesCharact.Count);

        var lockErrorSaveCharact = new object();
        
        foreach (var wSp in WSpList)
        {
            var wSpItem = wSp;

            // Establezco alcance y Limito paralelismo
            var orderCharact = wSpItem.CoordinatesCharact
                .OrderByDescending(OrBy => OrBy.Item2 - OrBy.Item1 + 1)
                .ThenByDescending(ThBy => ThBy.Item1);

            // Cuando se dispone un inventario inicial, la referencia de columna no es la izquierda
            Parallel.ForEach(new ConcurrentBag<(int, int)>(orderCharact), options, orderItem =>
            {
                if (wSpItem.Worksheet == null) return;

                // Proveemos las columnas para la letra que indica las columnas
                var colInRange = GetExcelColumnName(wSpItem.ColumnInRange);
                var colDescription = GetExcelColumnName(wSpItem.ColumnInTotal);
                var colInCharact = GetExcelColumnName(wSpItem.ColumnInCharact);
                var colInUnits = GetExcelColumnName(wSpItem.ColumnInUnits);
                var colImports = GetExcelColumnName(wSpItem.ColumnImportsTotal);
                var colInImportsFin = GetExcelColumnName(wSpItem.ColumnImportsTotal + 2);

                // Letras que indican Inicio, fin y Descripción
                var rStart = wSpItem.Worksheet.Range[
                    colInRange + orderItem.Item1 + ":" + colDescription + orderItem.Item1,
                    Type.Missing];

                // Only the last row of each range is boxed, from ColumnInRange to the description
                // column.
                var rEnd = wSpItem.Worksheet.Range[
                    colInRange + orderItem.Item2 + ":" + colDescription + orderItem.Item2,
                    Type.Missing];

                var rDescription = wSpItem.Worksheet.Range[
                    $"{colDescription}" + (orderItem.Item1) + ":" + colInUnits + (orderItem.Item1),
                    Type.Missing];

                // The group fill runs from ColumnInRange up to and including the characteristic
                // column. The characteristic cell is then filled again with its own color.
                var rGroup = wSpItem.Worksheet.Range[
                    $"{colInRange}" + (orderItem.Item1) + ":" + colInCharact + (orderItem.Item1),
                    Type.Missing];

                var rCharact = wSpItem.Worksheet.Range[
                    $"{colInCharact}" + (orderItem.Item1),
                    Type.Missing];
                
                // Resultado de las columnas de unidades y el total
                var rCalculateUnits = wSpItem.Worksheet.Range[$"{colInUnits}" + (orderItem.Item1),
                    Type.Missing];

                // The totals fill covers ColumnImportsTotal to ColumnImportsTotal + 2 on the first
                // row only.
                var rCalculateTotal = wSpItem.Worksheet.Range[$"{colImports}" + (orderItem.Item1) + $":{colInImportsFin}" + (orderItem.Item1),
                    Type.Missing];

                if (rDescription != null)
                    rDescription.HorizontalAlignment = XlHAlign.xlHAlignLeft; // texto a la izquierda 
                if (rGroup != null)
                    rGroup.Interior.Color = XlRgbColor.rgbLightBlue; // Celda del grupo 

                if (rCharact != null)
                    rCharact.Interior.Color = XlRgbColor.rgbAliceBlue; // Celda de la característica

                if (rCalculateUnits != null) rCalculateUnits.Interior.Color = XlRgbColor.rgbAliceBlue;

                if (rCalculateTotal != null) rCalculateTotal.Interior.Color = XlRgbColor.rgbAliceBlue;

                if (rEnd != null)
                    rEnd.BorderAround(XlLineStyle.xlContinuous,
                        XlBorderWeight.xlThin,
                        XlColorIndex.xlColorIndexAutomatic,
                        XlColorIndex.xlColorIndexAutomatic);

                // Si recibimos la cancelación, Abandonamos TAREA
                if (CancelTokenGlobal.Token.IsCancellationRequested) return;

                // The range style covers every row from Item1 to Item2. It is applied after the
                // fills and the border.
                var r = wSpItem.Worksheet.Range[colInRange + orderItem.Item1 + ":" + colInImportsFin + orderItem.Item2,
                    Type.Missing];

                if (r != null) r.Style = "StyleCharact";

                if (totalStyles == 0) return;

                lock (progress)
                    countStyle += orderItem.Item2 - orderItem.Item1 + 1;

                progress.Add(1);

                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    ValueProgress = progress.Sum() / (totalStyles * 1.0);
                });
            });

            // Limpiamos memoria
            wSpItem.CoordinatesCharact.Clear();
            wSpItem.CoordinatesCharact = null;
        }
            
        stopwatch.Stop();
        Console.WriteLine($@"Duración Estilos Características:{stopwatch.ElapsedMilliseconds:N0}");
    }
}
