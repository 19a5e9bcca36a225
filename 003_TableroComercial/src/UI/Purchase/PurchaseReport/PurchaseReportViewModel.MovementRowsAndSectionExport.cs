/*
 * Turns purchase movement details into rows of Excel cell values and writes them into worksheets
 * through Excel interop, with totals, number formats and optional column pruning.
 * ExportSectionInformationInAsync drives the work: it writes the sheet header, runs the movement
 * search, builds the header captions and then walks ListMovementsDetail. For each movement it
 * builds a blank-padded row holding lot, series and customs data, a full product row and, when
 * requested, a characteristics row. The accumulated rows are handed to InsertRangesByGrouping each
 * time the grouping key changes and once more at the end. Each WSpList entry is then copied into
 * its sheet in one range write, gets grand-total formulas and formats, loses any lot, series or
 * customs columns it does not need, and goes through four style passes in a fixed order. Progress
 * text is set through the UI dispatcher, while the later Excel passes run inside Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Domain.Utilities;
using Entities = Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    internal partial class PurchaseReportViewModel : DocumentViewModelBase

    {
        #region Public Methods

        /*INICIA NUEVAS CLASES PARA MEJORAR EL RENDIMIENTO */
        #region MethodsForTransformMovementsInArraysGeneral
        private void AssignValuesForOneRowArrayGeneral_Lotes2(Entities.Domain.MovementDetail Movement, ref List<object[]> ListOfArraysRows, ref Int32 RowIteration)

        {
            // Builds the padding row for a movement. Every document, key and amount cell is left
            // blank, so only the lot, series and customs cells carry data. The three flags below
            // choose which of those blocks get values, based on the movement's ExistenceControl
            // code.
            Boolean AllowSeries = false;
            Boolean AllowPedimentos = false;
            Boolean AllowLotes = false;

            // Codes 4, 8/9 and 16/17 each turn on one block. Codes 12, 20 and 24/25 turn on two,
            // and 28 turns on all three. Any other code, including 1, leaves every flag false, so
            // the lot and series cells stay blank and no customs cells are added.
            switch (Movement.ExistenceControl)
            {
                case 4:
                    AllowPedimentos = true;
                    break;
                case 8:
                case 9:
                    AllowLotes = true;
                    break;
                case 12:
                    AllowLotes = true;
                    AllowPedimentos = true;
                    break;
                case 16:
                case 17:
                    AllowSeries = true;
                    break;
                case 20:
                    AllowSeries = true;
                    AllowPedimentos = true;
                    break;
                case 24:
                case 25:
                    AllowSeries = true;
                    AllowLotes = true;
                    break;
                case 28:
                    AllowSeries = true;
                    AllowLotes = true;
                    AllowPedimentos = true;
                    break;
                default:
                    break;
            }
            /*
             1 Ninguno
             4 Pedimentos
             8 Lotes
             9 Lotes-Caducidades
             12 Lotes-Caducidades-Pedimentos
             16 Series
             17 Series-Caducidades
             20 Series-Pedimentos
             24 Series-Lotes
             25 Series-Lotes-Caducidades
             28 Series-Lotes-Caducidades
             */

            //7 1 0 Inicializar-Almacen-TC Información General del Documento - Conceptos (OBLIGATORIOS)
            List<Object> RowTemp = new List<object>() { "", "", "" };
            //8 1 1 Inicializar-Almacen-TC Información General del Documento
            listOfDocumentPlus.ForEach(x => RowTemp.Add(""));
            //9 1 8 Inicializar-Almacen-TC Información General del Documento - Conceptos (OBLIGATORIOS)
            RowTemp.AddRange(new List<object>() { "", "" });
            //10 1 6 Almacen-TC Detalle del documento
            listOfMovementPlus.ForEach(x => RowTemp.Add(""));
            //11 1 8 Inicializar-Almacen-TC Detalle del documento 
            RowTemp.AddRange(new List<object>() { "", "", "", "", "", "", "" });

            // Lots take two cells (lot number and expiry) whether or not they apply, so the series
            // cell that follows keeps the same position in every row of this kind.
            if (AllowLotes)
            {
                //12 1 2 Lotes Detalle de Campos Agregados
                if (Movement.LotNumber.Equals("0") || Movement.LotNumber.Equals(""))
                {
                    // A lot number of "0" or an empty string counts as no lot, so neither a number
                    // nor an expiry date is written. LotNumber has to be non-null whenever lots
                    // apply, since Equals is called on it.
                    RowTemp.Add("");
                    RowTemp.Add("");
                }
                else
                {
                    RowTemp.Add(Movement.LotNumber);
                    // The date is written as an Excel DATE formula whose year, month and day come
                    // from the format string. Excel then stores a real date value rather than text
                    // in some date format.
                    RowTemp.Add(String.Format("=DATE({0:yyyy,MM,dd})", Movement.ExpirationDate));
                }
            }
            else
            {
                RowTemp.Add("");
                RowTemp.Add("");
            }
            // Series takes exactly one cell, which is blank when the code does not allow series.
            if (AllowSeries)
            {
                //13 1 3 Series Detalle de Campos Agregados
                RowTemp.Add(Movement.NumberSerie);
            }
            else
            {
                RowTemp.Add("");
            }

            // Unlike lots and series, the customs block adds its six cells only when pedimentos
            // apply. Otherwise the row ends after the series cell and is six cells shorter than
            // one that carries the block.
            if (AllowPedimentos)
            {
                ////13-A 1 , Detalle de Campos Agregados
                if (Movement.Petition.Equals("0") || Movement.Petition.Equals(""))
                {
                    // A petition of "0" or an empty string still adds six blank cells, so the row
                    // is as wide as one that has customs data.
                    RowTemp.Add("");
                    RowTemp.Add("");
                    RowTemp.Add("");
                    RowTemp.Add("");
                    RowTemp.Add("");
                    RowTemp.Add("");
                }
                else
                {
                    RowTemp.Add(Movement.Petition);
                    // The petition date uses the same DATE-formula pattern. The other cells hold
                    // the customs number, the customs name, the SAT key and the exchange rate, in
                    // the order of the captions added after "Pedimento".
                    RowTemp.Add(String.Format("=DATE({0:yyyy,MM,dd})", Movement.PetitionDate));
                    RowTemp.Add(Movement.CustumsNumber);
                    RowTemp.Add(Movement.Customs);
                    RowTemp.Add(Movement.KeySat);
                    RowTemp.Add(Movement.ExchangeRate);
                }
            }

            // The row is stored as an array and RowIteration moves forward by one. The caller
            // passes the same counter to every helper, so each row added by any helper advances
            // it.
            ListOfArraysRows.Add(RowTemp.ToArray());
            RowIteration = RowIteration + 1;
        }
        #endregion
        #region MethodsForTransformMovementsInArraysAsProductsGeneral
        /// <summary>
        /// Builds the full data row for a movement: serie, normalized folio and date, then the
        /// optional document fields, the key and name of the non-grouping side, the optional
        /// movement fields, seven amount cells, and a lot, series and customs block. Its cell order
        /// matches the header captions built in ExportSectionInformationInAsync, because the two
        /// are matched by position.
        /// </summary>
        private void AssignValuesForOneRowArrayByProductsGeneral_Lotes2(Entities.Domain.MovementDetail Movement, ref List<object[]> ListOfArraysRows, ref Int32 RowIteration)
        {
            Boolean AllowSeries = false;
            Boolean AllowPedimentos = false;
            Boolean AllowLotes = false;
            // Uses the same ExistenceControl mapping as the padding row. Both switches must stay
            // in step, or the two rows built for one movement would disagree on which lot, series
            // and customs cells hold data.
            switch (Movement.ExistenceControl)
            {
                case 4:
                    AllowPedimentos = true;
                    break;
                case 8:
                case 9:
                    AllowLotes = true;
                    break;
                case 12:
                    AllowLotes = true;
                    AllowPedimentos = true;
                    break;
                case 16:
                case 17:
                    AllowSeries = true;
                    break;
                case 20:
                    AllowSeries = true;
                    AllowPedimentos = true;
                    break;
                case 24:
                case 25:
                    AllowSeries = true;
                    AllowLotes = true;
                    break;
                case 28:
                    AllowSeries = true;
                    AllowLotes = true;
                    AllowPedimentos = true;
                    break;
                default:
                    break;
            }
            // The folio is turned into text and passed through NormaliceTextCodesForExcel, as are
            // the key codes further down.
            var ExcelRow = new List<object>
            {
                /*11 3 0 Inicializar-Almacen-TC Información General del Documento - Conceptos (OBLIGATORIOS)*/
                 Movement.Serie ?? ""
                , UtilitiesForExcel.NormaliceTextCodesForExcel(Movement.Folio.ToString())
                , String.Format("=DATE({0:yyyy,MM,dd})", Movement.Date),//almacena fechas con su fecha
            };


            //12 3 1 Inicializar-Almacen-TC Información General del Documento
            foreach (var item in listOfDocumentPlus)
            {
                // Cells are added in the order of listOfDocumentPlus, not by Id, so they line up
                // with the captions the header loop takes from the same list. An Id outside 1 to 5
                // adds no cell here but still gets a caption, so the Ids must stay in that range.
                switch (item.Id)
                {
                    case 1:
                        ExcelRow.Add(Movement.ReferenceDoc ?? "");
                        break;
                    case 2:
                        ExcelRow.Add(Movement.ObservationsDoc ?? "");
                        break;
                    case 3:
                        ExcelRow.Add(Movement.ExtraTextDoc1 ?? "");
                        break;
                    case 4:
                        ExcelRow.Add(Movement.ExtraTextDoc2 ?? "");
                        break;
                    case 5:
                        ExcelRow.Add(Movement.ExtraTextDoc3 ?? "");
                        break;
                    default:
                        break;
                }
            }


            /*13 3 2 Inicializar-Almacen-TC Información General del Documento - Conceptos (OBLIGATORIOS)*/
            if (IsChecked_Grouped_Product)
            {
                // Grouping by product puts the counterpart's code and name beside each row, and
                // grouping by supplier puts the product's code and name there instead. With
                // neither flag set, these two cells and their two header captions are both left
                // out.
                ExcelRow.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(Movement.CodeCustumerProvider));
                ExcelRow.Add(Movement.NameCustumerProvider);
            }
            else if (IsChecked_Grouped_Supplier)
            {
                ExcelRow.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(Movement.ProductCode));
                ExcelRow.Add(Movement.ProductName);
            }

            /*14 3 3 Inicializar-Almacen-TC Detalle del documento*/
            foreach (var doc in listOfMovementPlus)
            {
                // Follows the same ordering rule as the document fields. Ids 1 to 6 map to
                // warehouse, reference, observations and the three extra texts.
                switch (doc.Id)
                {
                    case 1:
                        ExcelRow.Add(Movement.WarehouseMov ?? "");
                        break;
                    case 2:
                        ExcelRow.Add(Movement.ReferenceMov ?? "");
                        break;
                    case 3:
                        ExcelRow.Add(Movement.ObservationsMov ?? "");
                        break;
                    case 4:
                        ExcelRow.Add(Movement.ExtraTextMov1 ?? "");
                        break;
                    case 5:
                        ExcelRow.Add(Movement.ExtraTextMov2 ?? "");
                        break;
                    case 6:
                        ExcelRow.Add(Movement.ExtraTextMov3 ?? "");
                        break;
                    default:
                        break;
                }
            }

            /*15 3 7 Inicializar-Almacen-TC Detalle del documento */
            ExcelRow.Add(Movement.Units);
            ExcelRow.Add(Movement.Price);
            ExcelRow.Add(Movement.Net);
            ExcelRow.Add(Movement.Discounts);
            // The subtotal is Net minus Discounts, computed here; for example, Net 100 and
            // Discounts 15 give 85. It sits between the discount and tax cells, under the
            // "Subtotal" caption.
            ExcelRow.Add(Movement.Net - Movement.Discounts);
            ExcelRow.Add(Movement.Taxe);
            ExcelRow.Add(Movement.Total);

            /*16 3 8 Lotes Detalle de Campos Agregados */
            if (AllowLotes)
            {
                // Applies the same blanking rules as the padding row: "0" or empty lot and
                // petition values give blank cells, and the customs cells are added only when
                // pedimentos apply.
                if (Movement.LotNumber.Equals("0") || Movement.LotNumber.Equals(""))
                {
                    ExcelRow.Add("");
                    ExcelRow.Add("");
                }
                else
                {
                    ExcelRow.Add(Movement.LotNumber);
                    ExcelRow.Add(String.Format("=DATE({0:yyyy,MM,dd})", Movement.ExpirationDate));
                }
            }
            else
            {
                ExcelRow.Add("");
                ExcelRow.Add("");
            }
            /*17 3 9 Series Detalle de Campos Agregados*/
            if (AllowSeries)
            {
                ExcelRow.Add(Movement.NumberSerie);
            }
            else
            {
                ExcelRow.Add("");
            }
            /*18 3 7 Pedimentos Detalle de Campos Agregados*/ 
            if (AllowPedimentos)
            {
                if (Movement.Petition.Equals("0") || Movement.Petition.Equals(""))
                {
                    ExcelRow.Add("");
                    ExcelRow.Add("");
                    ExcelRow.Add("");
                    ExcelRow.Add("");
                    ExcelRow.Add("");
                    ExcelRow.Add("");
                }
                else
                {
                    ExcelRow.Add(Movement.Petition);
                    ExcelRow.Add(String.Format("=DATE({0:yyyy,MM,dd})", Movement.PetitionDate));
                    ExcelRow.Add(Movement.CustumsNumber);
                    ExcelRow.Add(Movement.Customs);
                    ExcelRow.Add(Movement.KeySat);
                    ExcelRow.Add(Movement.ExchangeRate);
                }
            }
            // Like the other helpers, this appends one array and advances the shared RowIteration.
            ListOfArraysRows.Add(ExcelRow.ToArray());
            RowIteration = RowIteration + 1;
        }

        /// <summary>
        /// Variant of the product row without the lot, series and customs block. Its rows end at
        /// the Total cell, matching the header before any of those optional captions are added.
        /// </summary>
        private void AssignValuesForOneRowArrayByProductsGeneral(Entities.Domain.MovementDetail Movement, ref List<object[]> ListOfArraysRows, ref Int32 RowIteration)
        {
            // Datos generales del documento
            var ExcelRow = new List<object> { Movement.Serie ?? "" };
            ExcelRow.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(Movement.Folio.ToString()));
            ExcelRow.Add(String.Format("=DATE({0:yyyy,MM,dd})", Movement.Date));

            // Campos adicionales del documento
            foreach (var item in listOfDocumentPlus)
            {
                // This Id chain mirrors the switch in the lots variant, and an Id it does not
                // match adds no cell.
                if (item.Id == 1)
                {
                    ExcelRow.Add(Movement.ReferenceDoc ?? "");
                }
                else if (item.Id == 2)
                {
                    ExcelRow.Add(Movement.ObservationsDoc ?? "");
                }
                else if (item.Id == 3)
                {
                    ExcelRow.Add(Movement.ExtraTextDoc1 ?? "");
                }
                else if (item.Id == 4)
                {
                    ExcelRow.Add(Movement.ExtraTextDoc2 ?? "");
                }
                else if (item.Id == 5)
                {
                    ExcelRow.Add(Movement.ExtraTextDoc3 ?? "");
                }
            }

            // Clave y nombre según el agrupamiento
            if (IsChecked_Grouped_Product)
            {
                ExcelRow.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(Movement.CodeCustumerProvider));
                ExcelRow.Add(Movement.NameCustumerProvider);
            }
            else if (IsChecked_Grouped_Supplier)
            {
                ExcelRow.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(Movement.ProductCode));
                ExcelRow.Add(Movement.ProductName);
            }

            // Campos adicionales del movimiento
            foreach (var doc in listOfMovementPlus)
            {
                if (doc.Id == 1)
                {
                    ExcelRow.Add(Movement.WarehouseMov ?? "");
                }
                else if (doc.Id == 2)
                {
                    ExcelRow.Add(Movement.ReferenceMov ?? "");
                }
                else if (doc.Id == 3)
                {
                    ExcelRow.Add(Movement.ObservationsMov ?? "");
                }
                else if (doc.Id == 4)
                {
                    ExcelRow.Add(Movement.ExtraTextMov1 ?? "");
                }
                else if (doc.Id == 5)
                {
                    ExcelRow.Add(Movement.ExtraTextMov2 ?? "");
                }
                else if (doc.Id == 6)
                {
                    ExcelRow.Add(Movement.ExtraTextMov3 ?? "");
                }
            }

            // Importes del movimiento
            ExcelRow.AddRange(new List<object>() { Movement.Units, Movement.Price, Movement.Net, Movement.Discounts, Movement.Net - Movement.Discounts, Movement.Taxe, Movement.Total });

            // The seven amount cells above follow the header order: Units, Price, Importe,
            // discounts, Subtotal (Net minus Discounts), taxes and Total. The row is then stored
            // and the shared counter advanced.
            ListOfArraysRows.Add(ExcelRow.ToArray());
            RowIteration = RowIteration + 1;
        }
        #endregion
        #region MethodsForTransformMovementsInArraysForPropertiesReportGeneral

        /// <summary>
        /// Builds an extra row that carries only a summary of the movement's characteristics and
        /// its HiddenUnits. The caller adds it only for movements with HasProperties when
        /// properties are requested.
        /// </summary>
        private void AssignValuesForOneRowArrayProperties_Lotes2(Entities.Domain.MovementDetail Movement, ref List<object[]> ListOfArraysRows, ref Int32 RowIteration)
        {
            var ResumenCaracteristicas = "";

            // A characteristic is included only when its value id is positive, and " - " separates
            // it from any earlier included one. For example, ids 0, 5 and 7 give Characteristic2 +
            // " - " + Characteristic3, while ids 4, 0 and 0 give Characteristic1 alone.
            if (Movement.IdCharacteristicValue1 > 0)
            {
                ResumenCaracteristicas += Movement.Characteristic1;
            }

            if (Movement.IdCharacteristicValue2 > 0)
            {
                if (Movement.IdCharacteristicValue1 > 0)
                {
                    ResumenCaracteristicas += " - ";
                }

                ResumenCaracteristicas += Movement.Characteristic2;
            }

            if (Movement.IdCharacteristicValue3 > 0)
            {
                if (Movement.IdCharacteristicValue1 > 0 || Movement.IdCharacteristicValue2 > 0)
                {
                    ResumenCaracteristicas += " - ";
                }

                ResumenCaracteristicas += Movement.Characteristic3;
            }

            // The row starts with three blanks for serie, folio and date, one blank per document
            // field, and one more blank. This puts the summary in the second cell of the key/name
            // pair and HiddenUnits in the cell just after it.
            List<Object> RowTemp = new List<object>() { "", "", "" };

            listOfDocumentPlus.ForEach(x => RowTemp.Add(""));

            RowTemp.AddRange(new List<object>() { "", ResumenCaracteristicas, Movement.HiddenUnits });

            ListOfArraysRows.Add(RowTemp.ToArray());

            RowIteration = RowIteration + 1;
        }
        #endregion
        #region GenerateIndividualSheetsAsyncGeneral

        /// <summary>
        /// Fills the worksheet for WSpParam and wsAdd, then returns the same WSpParam instance. The
        /// later phases iterate WSpList, so every sheet listed there, not only wsAdd, gets the
        /// insert, totals, pruning and styling passes.
        /// </summary>
        private async Task<Entities.Domain.WorksheetProperties> ExportSectionInformationInAsync(Entities.Domain.WorksheetProperties WSpParam, Worksheet wsAdd)
        {

            try
            {
                //Llenar campos de la hoja
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Progress properties are changed on the UI thread through the dispatcher,
                    // because most of the Excel work below runs inside Task.Run.
                    IsIndeterminate = true;
                    DescriptionLabelProgress = "Generando hoja con encabezados...";
                });
                // The header is written and the movement search awaited before ListMovementsDetail
                // is read by the data matrix and the row loop below.
                await GenerateOneWSHeaderAsync(ref wsAdd);

                // Obtener el detalle de movimientos usando los criterios del filtro.
                await SearchMovementsDetailAsyncGeneral();

                #region Valores de hoja
                // For example, RowIterator 3 gives "Hoja_3". With multiple worksheets enabled,
                // more than one sheet and pageIterator 0, the name becomes "Hoja_3 - 1".
                String WorksheetName = "Hoja_" + RowIterator;

                // Obtiene la representación del nombre de la hoja de cálculo.
                String currentWorksheetName = WorksheetName.ToString();
                if (IsChecked_Multiple_Worksheets && WorksheetsQuantity > 1)
                {
                    currentWorksheetName = currentWorksheetName + " - " + (1 + pageIterator);
                }

                // Asigna nomnre de hoja de cálculo
                wsAdd.Name = currentWorksheetName;

                List<Object> cellHeader = new List<object>();

                // DyTCell counts only the optional document and movement captions. The key/name
                // pair and the lot, series and customs captions are not counted.
                Int32 DyTCell = 0;

                // The caption order must match the cell order of
                // AssignValuesForOneRowArrayByProductsGeneral_Lotes2, because rows are written
                // under these captions by position.
                cellHeader = new List<Object>() { "Serie", "Folio", "Fecha" };

                foreach (var item in listOfDocumentPlus)
                {
                    cellHeader.Add(item.Title);
                    DyTCell++;
                }

                if (IsChecked_Grouped_Product)
                {
                    // TextForClient supplies the counterpart word, with its first letter
                    // upper-cased by UCaseFirstLetter.
                    cellHeader.Add("Clave " + UtilitiesForExcel.UCaseFirstLetter(TextForClient));
                    cellHeader.Add("Nombre " + UtilitiesForExcel.UCaseFirstLetter(TextForClient));
                }
                else if (IsChecked_Grouped_Supplier)
                {
                    cellHeader.Add("Clave Producto");
                    cellHeader.Add("Nombre Producto");
                }

                foreach (var item in listOfMovementPlus)
                {
                    cellHeader.Add(item.Title);
                    DyTCell++;
                }

                cellHeader.AddRange(new List<object>() { "Unidades", "Precio", "Importe", "Bonificaciones / Descuentos", "Subtotal", "Impuestos", "Total" });
                //Si es Lote agrega Campos Adicionales
                if (AllowLotes)
                {
                    // These optional captions depend on the class-level AllowLotes, AllowSeries
                    // and AllowPedimentos, not on the per-movement flags the row helpers compute.
                    cellHeader.AddRange(new List<object>() { "Lote", "Fecha Caducidad" });
                }
                //En caso de ser serie agregatepeado
                if (AllowSeries)
                {
                    cellHeader.AddRange(new List<object>() { "Serie" });
                }
                //En caso de Pedimento
                if (AllowPedimentos)
                {
                    cellHeader.AddRange(new List<object>() { "Pedimento", "Fecha Pedimento", "No. Aduana", "Aduana", "Clave SAT", "Tipo de Cambio" });
                }
                // The totals columns are fixed offsets from Units, shifted by DyTCell, the count
                // of optional document and movement fields. Price is one column after Units and
                // columnTotal six after. The lot pair sits at columnTotal + 1 and + 2, series at
                // + 3, and the customs block from + 4 on. With two optional fields, Units is 22,
                // Price 23 and columnTotal 28.
                columnUnits = 20 + DyTCell;
                columnPrice = 21 + DyTCell;
                columnTotal = 26 + DyTCell;

                #endregion

                // Inicializa la matriz de datos
                object[,] data = new object[ListMovementsDetail.Count, cellHeader.Count];

                #region ReportFormatRenderization 

                // ListOfRowExcelMovement collects the rows of the current group.
                // tempSupplierOrProductGrouper holds that group's key and starts at -1, so the
                // first movement takes the new-group branch unless its key is -1.
                var ListOfRowExcelMovement = new List<object[]>();
                var ListOfRowExcelProduct = new List<object[]>();
                var ListOfRowProperty = new List<object[]>();
                var tempSupplierOrProductGrouper = -1;

                stopwatch.Start();
                //CICLO PARA CONVERTIR LOS MOVIMIENTOS EN ARREGLOS DE MOVIMIENTOS E INSERTAR SUS PRODUCTOS POR FILA
                foreach (var Movement in ListMovementsDetail)
                {
                    // Cancellation only stops row building. The rows gathered so far are still
                    // passed on after the loop, and all remaining phases still run.
                    if (CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        break;
                    }

                    //si es agrupado por producto y el ultimo no se agrega
                    if (IsChecked_Grouped_Product)
                    {
                        //si aún se encuentra en el mismo producto
                        if (Movement.IdProducto == tempSupplierOrProductGrouper)
                        {
                            // When the key matches the previous movement, the rows join the
                            // current group without a flush. Each helper call advances
                            // RowIteration, so one movement moves it by two, or by three when a
                            // properties row is added.
                            AssignValuesForOneRowArrayGeneral_Lotes2(Movement, ref ListOfRowExcelMovement, ref RowIteration);
                            AssignValuesForOneRowArrayByProductsGeneral_Lotes2(Movement, ref ListOfRowExcelProduct, ref RowIteration);

                            if (IsChecked_Include_Properties_Product && Movement.HasProperties == true)
                            {
                                AssignValuesForOneRowArrayProperties_Lotes2(Movement, ref ListOfRowProperty, ref RowIteration);
                            }

                            continue;
                        }
                        else
                        {
                            // When the key is new, the rows gathered so far go to
                            // InsertRangesByGrouping before this movement's rows are added and the
                            // key is updated. On the first movement the list is still empty when
                            // passed.
                            await InsertRangesByGrouping(WSpParam, ListOfRowExcelMovement);

                            AssignValuesForOneRowArrayGeneral_Lotes2(Movement, ref ListOfRowExcelMovement, ref RowIteration);
                            AssignValuesForOneRowArrayByProductsGeneral_Lotes2(Movement, ref ListOfRowExcelProduct, ref RowIteration);
                            if (IsChecked_Include_Properties_Product && Movement.HasProperties == true)
                            {
                                AssignValuesForOneRowArrayProperties_Lotes2(Movement, ref ListOfRowProperty, ref RowIteration);
                            }

                            tempSupplierOrProductGrouper = Movement.IdProducto;

                            continue;
                        }
                    }
                    else if (IsChecked_Grouped_Supplier)
                    {
                        // Si aún se encuentra en el mismo producto
                        if (Movement.IdCustumerProvider == tempSupplierOrProductGrouper)
                        {
                            AssignValuesForOneRowArrayGeneral_Lotes2(Movement, ref ListOfRowExcelMovement, ref RowIteration);
                            AssignValuesForOneRowArrayByProductsGeneral_Lotes2(Movement, ref ListOfRowExcelProduct, ref RowIteration);

                            if (IsChecked_Include_Properties_Product && Movement.HasProperties == true)
                            {
                                AssignValuesForOneRowArrayProperties_Lotes2(Movement, ref ListOfRowProperty, ref RowIteration);
                            }

                            continue;
                        }
                        else
                        {
                            // Follows the same flush-then-add pattern, keyed on
                            // IdCustumerProvider. Equal keys form one group only when they arrive
                            // one after another; a key that comes back after a different one
                            // starts a new group.
                            await InsertRangesByGrouping(WSpParam, ListOfRowExcelMovement);

                            AssignValuesForOneRowArrayGeneral_Lotes2(Movement, ref ListOfRowExcelMovement, ref RowIteration);
                            AssignValuesForOneRowArrayByProductsGeneral_Lotes2(Movement, ref ListOfRowExcelProduct, ref RowIteration);
                            if (IsChecked_Include_Properties_Product && Movement.HasProperties == true)
                            {
                                AssignValuesForOneRowArrayProperties_Lotes2(Movement, ref ListOfRowProperty, ref RowIteration);
                            }

                            tempSupplierOrProductGrouper = Movement.IdCustumerProvider;

                            continue;
                        }
                    }
                    else
                    {
                        // Without grouping nothing is flushed inside the loop, so all rows reach
                        // InsertRangesByGrouping through the single call after it.
                        AssignValuesForOneRowArrayGeneral_Lotes2(Movement, ref ListOfRowExcelMovement, ref RowIteration);
                        AssignValuesForOneRowArrayByProductsGeneral_Lotes2(Movement, ref ListOfRowExcelProduct, ref RowIteration);

                        if (IsChecked_Include_Properties_Product && Movement.HasProperties == true)
                        {
                            AssignValuesForOneRowArrayProperties_Lotes2(Movement, ref ListOfRowProperty, ref RowIteration);
                        }
                    }
                }
                // The final flush passes the last group, or every row when not grouping.
                await InsertRangesByGrouping(WSpParam, ListOfRowExcelMovement);
                stopwatch.Stop();
                #endregion
                #region FormulasAssignationWsPride

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    IsIndeterminate = true;
                    DescriptionLabelProgress = "Formulando encabezados del reporte...";
                });
                await GenerateFormulasForHeaderAsync(WSpParam, wsAdd);

                // Aplica fórmulas, estilos de letras y de líneas de cuadrícula en el documento.
                #endregion
                #region CodeExcelExport
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DescriptionLabelProgress = "Proceso 3 / 9 Insertando Datos";
                    IsIndeterminate = true;
                });


                // Each WSpList entry is copied into a rectangular object[,] and written with one
                // Range.Value assignment instead of cell by cell, all on a worker thread.
                await Task.Run(() =>
                {
                    // Stopwatch.Start resumes without resetting, so the printed figure also
                    // includes the row-building time measured earlier.
                    stopwatch.Start();
                    foreach (var WSp in WSpList)
                    {
                        // The matrix is WSp.Columns wide. Cells past the end of a shorter row stay
                        // null and land as empty cells, and values beyond Columns are dropped.
                        object[,] arrayWorkspace = new object[WSp.ListOfArraysRows.Count, WSp.Columns];
                        // Llena el arreglo con los datos de los movimientos
                        for (int i = 0; i < arrayWorkspace.GetLength(0); i++)
                        {
                            for (int j = 0; j < (WSp.ListOfArraysRows[i]).Length && j < WSp.Columns; j++)
                            {
                                arrayWorkspace[i, j] = WSp.ListOfArraysRows[i][j];
                            }
                        }
                        // For example, RowInitialValues 8, 100 rows and end column "X" give the
                        // range A8:X107, which matches the matrix size.
                        var endColumn = GetExcelColumnName(WSp.Columns);
                        // Copia todo el arreglo con un solo llamado a Excel
                        WSp.Worksheet.Range[$"A{WSp.RowInitialValues}:{endColumn}{WSp.RowInitialValues + arrayWorkspace.GetLength(0) - 1}"].Value = arrayWorkspace;
                    }
                    stopwatch.Stop();
                    Console.WriteLine("Duración Transformar Matrix e Insertar:" + stopwatch.ElapsedMilliseconds.ToString("N0"));
                });
                #endregion
                #region ExportPropertiesInFormCell
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DescriptionLabelProgress = "Proceso 4 / 9 Aplicando Fórmulas y Estilos Globales";
                    IsIndeterminate = true;
                });

                await Task.Run(() =>
                {
                    foreach (var WSp in WSpList)
                    {
                        //Aplica Fórmula a Columna Tasa de Cambio
                        if (WSp.ColumnExchangeRate > 0)
                        {
                            // The currency format is applied only when the sheet has an
                            // exchange-rate column. It covers rows RowInitialValues through
                            // RowIteration - 1, the last data row.
                            var letterColExchangeRate = GetExcelColumnName(WSp.ColumnExchangeRate);
                            WSp.Worksheet.Range[letterColExchangeRate + WSp.RowInitialValues + ":" + letterColExchangeRate + (WSp.RowIteration - 1)].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                        }

                        //Aplica Etiqueta y Formulas al total General
                        var letter = GetExcelColumnName(columnUnits - 1);
                        // The grand-total row is RowIteration + 1, one row below the last data row
                        // plus one spacer. Its label goes in the column just left of Units, which
                        // is also the column the formulas test.
                        WSp.Worksheet.Range[letter + (WSp.RowIteration + 1)].Value = "Total General";
                        // typeTotalSelect holds the label of group-total rows, "Total Producto" or
                        // "Total Proveedor" depending on the grouping. Without grouping it stays
                        // empty, and SUMIF with an empty criterion matches blank label cells.
                        var typeTotalSelect = $"";
                        if (IsChecked_Grouped_Product)
                        {
                            typeTotalSelect = "Total Producto";
                        }
                        //no es necesario un campo especial para solo obtener cantidades.
                        else if (IsChecked_Grouped_Supplier)
                        {
                            typeTotalSelect = "Total Proveedor";
                        }

                        var letterUnits = GetExcelColumnName(columnUnits);
                        var letterTotal = GetExcelColumnName(columnTotal);
                        // FormulaLocal takes the formula in Excel's local language, hence SUMAR.SI
                        // for SUMIF. The label range is absolute and the sum range relative, so
                        // one formula written across Units..Total shifts per cell: the Units cell
                        // sums Units, the next cell sums Price, and so on, adding only rows whose
                        // label matches.
                        WSp.Worksheet.Range[letterUnits + (WSp.RowIteration + 1) + ":" + letterTotal + (WSp.RowIteration + 1)].FormulaLocal =
                                                    "=SUMAR.SI($" + letter + "" + WSp.RowInitialValues + ":$" + letter + "" + (WSp.RowIteration - 1) + ",\"" + typeTotalSelect + "\"," + letterUnits + "" + WSp.RowInitialValues + ":" + letterUnits + "" + (WSp.RowIteration - 1) + ")";

                        var SumaTotalRangoCondicional = WSp.Worksheet.Range[letter + (WSp.RowIteration + 1) + ":" + letterTotal + (WSp.RowIteration + 1)];

                        // The bold font and continuous borders cover the total row from the label
                        // through Total.
                        SumaTotalRangoCondicional.Font.Bold = true;
                        SumaTotalRangoCondicional.Borders.LineStyle = XlLineStyle.xlContinuous;

                        //Aplica funciones para mantener tal cual el texto de la columna precio Centinela
                        var letterPrice = GetExcelColumnName(columnPrice);
                        //SI TIENE LABEL ELIMINAR CONDICIONAL EN COLUMNA PRECIO EN EL ETIQUETADO
                        WSp.Worksheet.Range[letterPrice + (WSp.RowIteration + 1)].ClearContents();
                        // Units get a plain two-decimal format and Price through Total a currency
                        // format, both from the first data row down to the grand-total row. The
                        // Price total cell was cleared just before, so no sum of prices is shown.
                        WSp.Worksheet.Range[letterUnits + "" + WSp.RowInitialValues + ":" + letterUnits + "" + (WSp.RowIteration + 1)].NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                        WSp.Worksheet.Range[letterPrice + "" + WSp.RowInitialValues + ":" + letterTotal + "" + (WSp.RowIteration + 1)].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";

                        try
                        {
                            // A failure in AutoFit, width padding, activation or freezing is
                            // caught and ignored, skipping the rest of these steps for this sheet
                            // only. Activate comes first because SplitRow and FreezePanes act on
                            // the active window, keeping the first seven rows in view.
                            WSp.Worksheet.Columns.AutoFit();
                            //Amplía Columna después del contenido de registros, asegurando el único campo con string vacios en campo de tasa de cambio
                            UtilitiesForExcel.IncrementColumnWidth(ref WSp.WorksheetAsVariable, columnTotal, columnUnits, 2);
                            WSp.Worksheet.Activate();
                            app.ActiveWindow.SplitRow = 7;
                            app.ActiveWindow.FreezePanes = true;
                        }
                        catch (Exception) { }
                    }
                });

                #endregion
                #region ProcessColumnsRequired
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DescriptionLabelProgress = "Proceso 5 / 9 Evaluando Columnas Requeridas";
                    IsIndeterminate = true;
                });


                await Task.Run(() =>
                {
                    foreach (var WSp in WSpList)
                    {
                        //sin pedimento
                        if (!WSp.RequirePedimentos)
                        {
                            // Columns are pruned right to left: customs first, then series, then
                            // lots. That way the column numbers computed from columnTotal still
                            // point at the right columns when each delete runs. The customs range
                            // spans from the header row to the grand-total row, between
                            // columnTotal + 4 and the exchange-rate column.
                            var letterFiltroColumnNoPedimento = GetExcelColumnName(columnTotal + 4);
                            var excahngeRateFinal = GetExcelColumnName(WSp.ColumnExchangeRate);
                            //Elimina las columnas del Rango de pedimentos
                            WSp.Worksheet.Range[letterFiltroColumnNoPedimento + (WSp.RowInitialValues - 1) + ":" + excahngeRateFinal + "" + (WSp.RowIteration + 1)].Delete(Type.Missing);
                            //Oblibga a tasa de cambio a ser inválido
                            WSp.ColumnExchangeRate = -1;
                            // ColumnExchangeRate becomes -1, and the later decrements only push it
                            // further below zero, so any > 0 check treats the column as gone.
                            WSp.Columns = WSp.Columns - 6;
                        }

                        if (!WSp.RequireSeries)
                        {
                            var letterFiltroColumnNoSeries = GetExcelColumnName(columnTotal + 3);
                            WSp.Worksheet.Range[letterFiltroColumnNoSeries + (WSp.RowInitialValues - 1) + ":" + letterFiltroColumnNoSeries + "" + (WSp.RowIteration + 1)].Delete(Type.Missing);
                            // When the customs block stays, the exchange-rate column shifts left
                            // with each deleted column. At 37, dropping series makes it 36 and
                            // dropping lots then makes it 34, and Columns shrinks in the same
                            // steps.
                            WSp.ColumnExchangeRate -= 1;
                            WSp.Columns = WSp.Columns - 1;
                        }

                        if (!WSp.RequireLotes)
                        {
                            // Lot number and expiry sit at columnTotal + 1 and + 2, directly right
                            // of Total, so deleting them last does not shift the columns handled
                            // above.
                            var letterFiltroColumnNoLoteIni = GetExcelColumnName(columnTotal + 1);
                            var letterFiltroColumnNoLoteFin = GetExcelColumnName(columnTotal + 2);
                            WSp.Worksheet.Range[letterFiltroColumnNoLoteIni + (WSp.RowInitialValues - 1) + ":" + letterFiltroColumnNoLoteFin + "" + (WSp.RowIteration + 1)].Delete(Type.Missing);

                            WSp.ColumnExchangeRate -= 2;
                            WSp.Columns = WSp.Columns - 2;
                        }
                    }
                });

                #endregion
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The progress indicator switches to determinate before the style passes.
                    IsIndeterminate = false;
                });
                #region ApplyStylesLots
                //Establece estilos a las celdas de las properties
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DescriptionLabelProgress = "Proceso 6 / 9 Aplicando Estilos a Características";
                });



                // The four style passes each cover every sheet before the next one starts:
                // characteristics, group titles, data, then group totals. They receive
                // columnTotal, columnUnits and columnPrice unchanged, since every deleted column
                // lay to the right of Total.
                await Task.Run(() =>
                {
                    foreach (var WSp in WSpList)
                    {
                        SetStylePropertyAsyncExcel(WSp);
                    }
                });

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DescriptionLabelProgress = "Proceso 7 / 9 Aplicando Estilos a Títulos de Grupo";
                });


                await Task.Run(() =>
                {
                    foreach (var WSp in WSpList)
                    {
                        SetStyleGroupsAsyncExcel(WSp, columnTotal, columnUnits);
                    }
                });

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DescriptionLabelProgress = "Proceso 8 / 9 Aplicando Estilos a Datos";
                });


                await Task.Run(() =>
                {
                    foreach (var WSp in WSpList)
                    {
                        SetStyleDataAsyncExcel(WSp, columnTotal, columnUnits, columnPrice);
                    }
                });

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DescriptionLabelProgress = "Proceso 9 / 9 Aplicando Fórmulas y Estilos a Totales de Grupo";
                });


                await Task.Run(() =>
                {
                    foreach (var WSp in WSpList)
                    {
                        SetStyleFormulasGroupsAsyncExcel(WSp, columnTotal, columnUnits);
                    }
                });
                #endregion
                // data was only sized above, as movement count by caption count, and is handed to
                // releaseObjectExcel here.
                releaseObjectExcel(data);
            }
            catch (Exception)
            {

                // The bare throw rethrows with the original stack trace, so any failure reaches
                // the caller and nothing is returned.
                throw;
            }

            // Returns the same WSpParam object that was passed in.
            return WSpParam;
        }
        #endregion
        #endregion        
    }

}
