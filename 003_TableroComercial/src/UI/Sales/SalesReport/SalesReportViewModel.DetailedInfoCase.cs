/*
 * Builds the column layout and the row, title and total delegates for a detailed sales export to
 * Excel, and packs them into an InfoCaseSalesDetailed. The report can be grouped by product, agent
 * or customer. Columns are added in a fixed order: four document columns, the checked document
 * extras, four identity columns that depend on the grouping, the checked movement extras, and then
 * the numeric and tracking columns. Each row delegate must emit its values in that same order,
 * because a value's position in the returned list decides which header it lands under. The total
 * delegates turn positions in that same list into Excel column letters, so adding, removing or
 * moving a column needs matching changes in every row builder.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Range = Microsoft.Office.Interop.Excel.Range;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

namespace Tablero_Comercial.UI.Sales.SalesReport;

#region ViewModel

partial class SalesReportViewModel : DocumentViewModelBase
{
    #region Private methods
    /// <summary>
    /// Returns the configuration for the chosen grouping and throws ArgumentOutOfRangeException for
    /// any other grouping value. The lambdas capture both checked lists and read their counts when
    /// they run, while the headers are copied into columns now. If either list changes after this
    /// call, the rows would no longer line up with these headers.
    /// </summary>
    private InfoCaseSalesDetailed GetInfoSalesDetailed(TypeGroupDocument typeGroupDocument,
        List<SelectItem> listDocumentPlusChecked, List<SelectItem> listMovementPlusChecked)
    {
        //Definición para el caso seleccionado en el contexto invocante
        Func<MovementDetail, object> funcOfKeyOfGroup;
        // Gives the printable code from a group header. funcOfKeyOfGroup instead returns the
        // movement's product, agent or customer id.
        Func<HeaderEnumerable<MovementDetail>, object> funcOfKeyOfGroupString;
        // Receives the workbook, sheet, filter and title list, and returns the two integers
        // produced by TitlesStandardTryVBAOrRegular.
        Func<Workbook, Worksheet, FilterReport, List<object>, (int, int)> funcTitles;
        // Builds the label/value rows written above each group: three rows for a product, two for
        // an agent or a customer.
        Func<MovementDetail, List<List<object>>> subHeader;
        // Builds one detail row per movement: document data, identity columns, extras and seven
        // amounts.
        Func<MovementDetail, List<object>> funcMovementDetailData;
        // Builds a row that is blank across every detail column and fills only the characteristic
        // text and its units.
        Func<MovementCharacteristic, List<object>> funcMovementDetailCharacteristicData;
        // Builds a row that is blank across every detail column and then holds lot, series and
        // customs data.
        Func<MovementLayer, List<object>> funcMovementDetailLayerData;
        // Starts as null because it is assigned only inside the totals block below; without this,
        // definite assignment would reject passing it to the constructor.
        Func<(int InitialRow, int FinalRow), List<object>> funcRowTotals = null;
        Func<(int InitialRow, int FinalRow), List<object>> funcRowTotalsOfGroup = null;
        // Given a row number, yields comma-joined cell or range references for that row across the
        // label column and the summed columns.
        Func<int, IEnumerable<string>> funcFormulaTotalForRow = null;

        // configuramos ámbitos de detalle que comparten los tomes
        var columns = new List<ColumnInfoExportExcel>
        {
            new() { CellTitleData = "" },
            new() { CellTitleData = "Serie" },
            new() { CellTitleData = "Folio" },
            new() { CellTitleData = "Fecha" },
        };
        // Assigned in each switch branch before the totals delegates capture it.
        // funcRowTotalsOfGroup's SUMIF matches the exact text that funcRowTotals writes, so both
        // must see the same value.
        string LeyendTotal = string.Empty;

        // Checked document extras become columns 5 onward, right after "Fecha". With two checked
        // items they take columns 5 and 6 and push every later column two places to the right.
        if (listDocumentPlusChecked.Any())
        {
            columns.AddRange(listDocumentPlusChecked.Select(x => new ColumnInfoExportExcel()
            {
                CellTitleData = x.Name.Normalize().Trim()
            }));
        }

        // Each branch assigns the same six delegates and appends four identity headers. The
        // branches differ only in the grouping key, the title text, the sub-header and which
        // fields fill the identity columns.
        switch (typeGroupDocument)
        {
            case TypeGroupDocument.ByProduct:
                // configuramos para el caso de Clasificacion por producto
                LeyendTotal = "Total Producto";
                // Grouping key for products: the movement's product id.
                funcOfKeyOfGroup = movement => movement.IdProducto;
                funcOfKeyOfGroupString = param => param.Header.ProductCode;
                funcTitles = (wb, ws, filter, titles) =>
                {
                    // An empty initial code prints "(Ninguno)" and an empty final code drops the
                    // "Al:" part. So InitialCode "A01" with no FinalCode gives "Del producto: A01
                    // ", with a trailing space.
                    string initialCodeProduct = !string.IsNullOrEmpty(filter.InitialCode) ? filter.InitialCode : "(Ninguno)";
                    string finalCodeProduct = (!string.IsNullOrEmpty(filter.FinalCode)) ? "Al: " + filter.FinalCode : "";
                    return UtilitiesForExcel.TitlesStandardTryVBAOrRegular(wb, ws, titles,
                        "Reporte de ventas detallado por producto",
                        $"Del {filter.InitialDate:dd/MM/yyyy} al {filter.FinalDate:dd/MM/yyyy}",
                        $"Del producto: {initialCodeProduct} {finalCodeProduct}",
                        false);
                };
                // Each inner list is one sheet row: a blank first cell, the label in the second, a
                // blank third cell and the value in the fourth.
                subHeader = param => new List<List<object>>
                {
                    new() { "", "Código", "", UtilitiesForExcel.NormaliceTextCodesForExcel(param.ProductCode) },
                    new() { "", "Producto", "", param.ProductName?.Normalize().Trim() ?? "" },
                    new() { "", "Unidad de Medida", "", param.Abbreviation }
                };
                // With product grouping, the four identity columns hold customer code, customer
                // name, agent code and agent name, because the product already appears in the
                // group sub-header.
                funcMovementDetailData = (param) =>
                {
                    // The custom date format copies the commas literally, so the cell receives the
                    // formula =DATE(year,month,day) built from the movement's date parts, and
                    // Excel stores a real date rather than text.
                    var list = new List<object>
                    {
                        "", param.Serie.Normalize(), UtilitiesForExcel.NormaliceTextCodesForExcel(param.Folio.ToString()), string.Format("=DATE({0:yyyy,MM,dd})", param.Date),
                    };
                    // Adds values for the checked document extras, which sit under the headers
                    // added right after "Fecha"; a null result adds nothing here.
                    var listDocumentPlus = MapperMovementWithListDocumentPlus(listDocumentPlusChecked, param);
                    if (listDocumentPlus != null) list.AddRange(listDocumentPlus);

                    // Customer code and name fill the first two identity columns. A null name
                    // becomes an empty string so the cell count stays fixed.
                    list.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(param.CodeCustumerProvider));
                    list.Add(param.NameCustumerProvider?.Normalize().Trim() ?? "");

                    list.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(param.CodeAgent));
                    list.Add(param.NameAgent?.Normalize().Trim() ?? "");

                    // Adds values for the checked movement extras, between the identity columns
                    // and "Unidades", matching where their headers are appended after the switch.
                    var listMovements = MapperMovementWithListMovementsPlus(listMovementPlusChecked, param);
                    if (listMovements != null) list.AddRange(listMovements);

                    // Seven values under "Unidades" through "Total".
                    list.Add(param.Units);
                    list.Add(param.Price);
                    list.Add(param.Net);
                    list.Add(param.Discounts);
                    // "Neto-Desc" is computed here as a value, not as a sheet formula: Net 100
                    // with Discounts 15 writes 85.
                    list.Add(param.Net - param.Discounts);
                    list.Add(param.Taxe);
                    list.Add(param.Total);
                    return list;
                };
                // Shares the detail row's column positions but writes data only under "Lote /
                // Característica" and "Unidades Característica".
                funcMovementDetailCharacteristicData = (param) =>
                {
                    // Blanks under the empty first header, "Serie", "Folio" and "Fecha".
                    var list = new List<object> { "", "", "", "", };

                    // One blank per checked document extra, keeping alignment with the headers
                    // that were inserted after "Fecha".
                    for (int i = 0; i < listDocumentPlusChecked.Count; i++) list.Add("");

                    // Blanks for the four identity columns.
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    // One blank per checked movement extra.
                    for (int i = 0; i < listMovementPlusChecked.Count; i++) list.Add("");

                    // Seven blanks for "Unidades" through "Total". With D document extras and M
                    // movement extras, the next value lands in column 16 + D + M, which is column
                    // 16 when nothing is checked.
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    // Joins the characteristics whose id is greater than zero; an id of zero or
                    // less skips both that text and its separator.
                    var compositeCharacteristic = "";
                    if (param.IdCharacteristicValue1 > 0) compositeCharacteristic += param.Characteristic1;
                    if (param.IdCharacteristicValue2 > 0)
                    {
                        if (param.IdCharacteristicValue1 > 0) compositeCharacteristic += " - ";
                        compositeCharacteristic += param.Characteristic2;
                    }
                    if (param.IdCharacteristicValue3 > 0)
                    {
                        // A separator goes in only if an earlier characteristic was written. For
                        // example, ids 5, 0 and 7 with texts "Rojo" and "Chico" give "Rojo -
                        // Chico", and ids 0, 0 and 7 give just "Chico".
                        if (param.IdCharacteristicValue1 > 0 || param.IdCharacteristicValue2 > 0) compositeCharacteristic += " - ";
                        compositeCharacteristic += param.Characteristic3;
                    }
                    // Goes under "Lote / Característica".
                    list.Add(compositeCharacteristic);
                    // Goes under "Unidades Característica".
                    list.Add(param.Units);
                    return list;
                };
                // Uses the same 15 + D + M leading blanks as the characteristic row, so lot data
                // starts under "Lote / Característica".
                funcMovementDetailLayerData = (param) =>
                {
                    var list = new List<object> { "", "", "", "", };

                    for (int i = 0; i < listDocumentPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    for (int i = 0; i < listMovementPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    // A lot number that is empty or exactly "0" counts as no lot. Three blanks
                    // then hold the place, so the series value still lands under "Series".
                    if (!string.IsNullOrEmpty(param.LotNumber) && !param.LotNumber.Equals("0"))
                    {
                        // The lot number shares the "Lote / Característica" column with
                        // characteristic text from the other row type.
                        list.Add(param.LotNumber);
                        // Blank under "Unidades Característica", which only the characteristic row
                        // fills.
                        list.Add("");
                        // The expiration date is written as a DATE formula under "Fecha de
                        // caducidad".
                        list.Add(string.Format("=DATE({0:yyyy,MM,dd})", param.ExpirationDate));
                    }
                    else
                    {
                        list.Add("");
                        list.Add("");
                        list.Add("");
                    }

                    // Always writes exactly one cell, blank when there is no series, so the
                    // customs values that follow stay aligned.
                    if (!string.IsNullOrEmpty(param.NumberSerie)) list.Add(param.NumberSerie);
                    else list.Add("");

                    // A petition that is empty or exactly "0" adds nothing, so the row ends after
                    // "Series" and the customs headers get no values from this list.
                    if (!string.IsNullOrEmpty(param.Petition) && !param.Petition.Equals("0"))
                    {
                        // Six values in header order: "Pedimentos", "Fecha Pedimento", "Numero
                        // Aduana", "Aduana", "Clave SAT" and "Tipo de cambio".
                        list.Add(param.Petition);
                        list.Add(string.Format("=DATE({0:yyyy,MM,dd})", param.PetitionDate));
                        list.Add(param.CustomsNumber);
                        list.Add(param.Customs);
                        list.Add(param.KeySat);

                        // A NaN exchange rate is written as an empty string instead of a number.
                        if (double.IsNaN(param.ExchangeRate)) list.Add("");
                        else list.Add(param.ExchangeRate);
                    }
                    return list;
                };

                // Identity headers in the same order as funcMovementDetailData fills them. The two
                // code columns share the title "Código", so header text is not unique.
                columns.AddRange(new ColumnInfoExportExcel[]
                {
                    new() { CellTitleData = "Código" },
                    new() { CellTitleData = "Cliente" },
                    new() { CellTitleData = "Código" },
                    new() { CellTitleData = "Agente"},
                });
                break;
            // Agent grouping: the key is the agent id, and the identity columns hold customer and
            // product, since the agent appears in the sub-header.
            case TypeGroupDocument.ByAgent:
                // configuramos para el caso de Clasificacion por agente
                LeyendTotal = "Total Agente";
                funcOfKeyOfGroup = movement => movement.IdAgent;
                funcOfKeyOfGroupString = param => param.Header.CodeAgent;
                // The subtitle shows both the product range and the agent range, each using the
                // same "(Ninguno)" and "Al:" rules as the product branch.
                funcTitles = (wb, ws, filter, titles) =>
                {
                    string initialCodeProduct = !string.IsNullOrEmpty(filter.InitialCode) ? filter.InitialCode : "(Ninguno)";
                    string finalCodeProduct = (!string.IsNullOrEmpty(filter.FinalCode)) ? "Al: " + filter.FinalCode : "";
                    string initialCodeAgent = !string.IsNullOrEmpty(filter.InitialCodeAgent) ? filter.InitialCodeAgent : "(Ninguno)";
                    string finalCodeAgent = (!string.IsNullOrEmpty(filter.FinalCodeAgent)) ? "Al: " + filter.FinalCodeAgent : "";
                    return UtilitiesForExcel.TitlesStandardTryVBAOrRegular(wb, ws, titles,
                        "Reporte de ventas detallado por agente",
                        $"Del {filter.InitialDate:dd/MM/yyyy} al {filter.FinalDate:dd/MM/yyyy}",
                        $"Del producto: {initialCodeProduct} {finalCodeProduct}   Del agente: {initialCodeAgent} {finalCodeAgent}",
                        false);
                };
                // Two sub-header rows: agent code and agent name.
                subHeader = param => new List<List<object>>
                {
                    new() { "", "Código", "", UtilitiesForExcel.NormaliceTextCodesForExcel(param.CodeAgent) },
                    new() { "", "Agente", "", param.NameAgent?.Normalize().Trim() ?? "" }
                };
                // Identity columns here are customer code and name, then product code and name.
                // Every other cell matches the product branch.
                funcMovementDetailData = (param) =>
                {
                    var list = new List<object>
                    {
                        "", param.Serie.Normalize(), UtilitiesForExcel.NormaliceTextCodesForExcel(param.Folio.ToString()), string.Format("=DATE({0:yyyy,MM,dd})", param.Date),
                    };
                    var listDocumentPlus = MapperMovementWithListDocumentPlus(listDocumentPlusChecked, param);
                    if (listDocumentPlus != null) list.AddRange(listDocumentPlus);

                    list.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(param.CodeCustumerProvider));
                    list.Add(param.NameCustumerProvider?.Normalize().Trim() ?? "");

                    list.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(param.ProductCode));
                    list.Add(param.ProductName?.Normalize().Trim() ?? "");

                    var listMovements = MapperMovementWithListMovementsPlus(listMovementPlusChecked, param);
                    if (listMovements != null) list.AddRange(listMovements);

                    list.Add(param.Units);
                    list.Add(param.Price);
                    list.Add(param.Net);
                    list.Add(param.Discounts);
                    list.Add(param.Net - param.Discounts);
                    list.Add(param.Taxe);
                    list.Add(param.Total);
                    return list;
                };
                // Same padding and characteristic join as the product branch, since every grouping
                // uses the same column count.
                funcMovementDetailCharacteristicData = (param) =>
                {
                    var list = new List<object> { "", "", "", "", };

                    for (int i = 0; i < listDocumentPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    for (int i = 0; i < listMovementPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    var compositeCharacteristic = "";
                    if (param.IdCharacteristicValue1 > 0) compositeCharacteristic += param.Characteristic1;
                    if (param.IdCharacteristicValue2 > 0)
                    {
                        if (param.IdCharacteristicValue1 > 0) compositeCharacteristic += " - ";
                        compositeCharacteristic += param.Characteristic2;
                    }
                    if (param.IdCharacteristicValue3 > 0)
                    {
                        if (param.IdCharacteristicValue1 > 0 || param.IdCharacteristicValue2 > 0) compositeCharacteristic += " - ";
                        compositeCharacteristic += param.Characteristic3;
                    }
                    list.Add(compositeCharacteristic);
                    list.Add(param.Units);
                    return list;
                };
                // Same lot, series and customs layout as the product branch.
                funcMovementDetailLayerData = (param) =>
                {
                    var list = new List<object> { "", "", "", "", };

                    for (int i = 0; i < listDocumentPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    for (int i = 0; i < listMovementPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    if (!string.IsNullOrEmpty(param.LotNumber) && !param.LotNumber.Equals("0"))
                    {
                        list.Add(param.LotNumber);
                        list.Add("");
                        list.Add(string.Format("=DATE({0:yyyy,MM,dd})", param.ExpirationDate));
                    }
                    else
                    {
                        list.Add("");
                        list.Add("");
                        list.Add("");
                    }

                    if (!string.IsNullOrEmpty(param.NumberSerie)) list.Add(param.NumberSerie);
                    else list.Add("");

                    if (!string.IsNullOrEmpty(param.Petition) && !param.Petition.Equals("0"))
                    {
                        list.Add(param.Petition);
                        list.Add(string.Format("=DATE({0:yyyy,MM,dd})", param.PetitionDate));
                        list.Add(param.CustomsNumber);
                        list.Add(param.Customs);
                        list.Add(param.KeySat);

                        if (double.IsNaN(param.ExchangeRate)) list.Add("");
                        else list.Add(param.ExchangeRate);
                    }
                    return list;
                };

                // Headers for customer then product, matching funcMovementDetailData in this
                // branch.
                columns.AddRange(new ColumnInfoExportExcel[]
                {
                    new() { CellTitleData = "Código" },
                    new() { CellTitleData = "Cliente" },
                    new() { CellTitleData = "Código" },
                    new() { CellTitleData = "Producto", },
                });
                break;
            // Customer grouping: the key is the customer or provider id, and the identity columns
            // hold agent and product.
            case TypeGroupDocument.ByCustumer:
                // configuramos para el caso de Clasificacion por cliente
                LeyendTotal = "Total Cliente";
                funcOfKeyOfGroup = movement => movement.IdCustumerProvider;
                funcOfKeyOfGroupString = param => param.Header.CodeCustumerProvider;
                // The subtitle shows the product range followed by the customer range.
                funcTitles = (wb, ws, filter, titles) =>
                {
                    string initialCodeProduct = !string.IsNullOrEmpty(filter.InitialCode) ? filter.InitialCode : "(Ninguno)";
                    string finalCodeProduct = (!string.IsNullOrEmpty(filter.FinalCode)) ? "Al: " + filter.FinalCode : "";
                    string initialCodeCustumer = !string.IsNullOrEmpty(filter.InitialCodeCustumerProvider) ? filter.InitialCodeCustumerProvider : "(Ninguno)";
                    string finalCodeCustumer = (!string.IsNullOrEmpty(filter.FinalCodeCustumerProvider)) ? "Al: " + filter.FinalCodeCustumerProvider : "";
                    return UtilitiesForExcel.TitlesStandardTryVBAOrRegular(wb, ws, titles,
                        "Reporte de ventas detallado por cliente",
                        $"Del {filter.InitialDate:dd/MM/yyyy} al {filter.FinalDate:dd/MM/yyyy}",
                        $"Del producto: {initialCodeProduct} {finalCodeProduct}   Del cliente: {initialCodeCustumer} {finalCodeCustumer}",
                        false);
                };
                // Two sub-header rows: customer code and customer name.
                subHeader = param => new List<List<object>>
                {
                    new() { "", "Código", "", UtilitiesForExcel.NormaliceTextCodesForExcel(param.CodeCustumerProvider) },
                    new() { "", "Cliente", "", param.NameCustumerProvider?.Normalize().Trim() ?? "" }
                };
                // Identity columns here are agent code and name, then product code and name.
                funcMovementDetailData = (param) =>
                {
                    var list = new List<object>
                    {
                        "", param.Serie.Normalize(), UtilitiesForExcel.NormaliceTextCodesForExcel(param.Folio.ToString()), string.Format("=DATE({0:yyyy,MM,dd})", param.Date),
                    };
                    var listDocumentPlus = MapperMovementWithListDocumentPlus(listDocumentPlusChecked, param);
                    if (listDocumentPlus != null) list.AddRange(listDocumentPlus);

                    list.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(param.CodeAgent));
                    list.Add(param.NameAgent?.Normalize().Trim() ?? "");

                    list.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(param.ProductCode));
                    list.Add(param.ProductName?.Normalize().Trim() ?? "");

                    var listMovements = MapperMovementWithListMovementsPlus(listMovementPlusChecked, param);
                    if (listMovements != null) list.AddRange(listMovements);

                    list.Add(param.Units);
                    list.Add(param.Price);
                    list.Add(param.Net);
                    list.Add(param.Discounts);
                    list.Add(param.Net - param.Discounts);
                    list.Add(param.Taxe);
                    list.Add(param.Total);
                    return list;
                };
                // Same layout as the other branches; the blank counts must stay equal to the
                // number of headers.
                funcMovementDetailCharacteristicData = (param) =>
                {
                    var list = new List<object> { "", "", "", "", };

                    for (int i = 0; i < listDocumentPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    for (int i = 0; i < listMovementPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    var compositeCharacteristic = "";
                    if (param.IdCharacteristicValue1 > 0) compositeCharacteristic += param.Characteristic1;
                    if (param.IdCharacteristicValue2 > 0)
                    {
                        if (param.IdCharacteristicValue1 > 0) compositeCharacteristic += " - ";
                        compositeCharacteristic += param.Characteristic2;
                    }
                    if (param.IdCharacteristicValue3 > 0)
                    {
                        if (param.IdCharacteristicValue1 > 0 || param.IdCharacteristicValue2 > 0) compositeCharacteristic += " - ";
                        compositeCharacteristic += param.Characteristic3;
                    }
                    list.Add(compositeCharacteristic);
                    list.Add(param.Units);
                    return list;
                };
                // Same lot, series and customs layout as the other branches.
                funcMovementDetailLayerData = (param) =>
                {
                    var list = new List<object> { "", "", "", "", };

                    for (int i = 0; i < listDocumentPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    for (int i = 0; i < listMovementPlusChecked.Count; i++) list.Add("");

                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");

                    if (!string.IsNullOrEmpty(param.LotNumber) && !param.LotNumber.Equals("0"))
                    {
                        list.Add(param.LotNumber);
                        list.Add("");
                        list.Add(string.Format("=DATE({0:yyyy,MM,dd})", param.ExpirationDate));
                    }
                    else
                    {
                        list.Add("");
                        list.Add("");
                        list.Add("");
                    }

                    if (!string.IsNullOrEmpty(param.NumberSerie)) list.Add(param.NumberSerie);
                    else list.Add("");

                    if (!string.IsNullOrEmpty(param.Petition) && !param.Petition.Equals("0"))
                    {
                        list.Add(param.Petition);
                        list.Add(string.Format("=DATE({0:yyyy,MM,dd})", param.PetitionDate));
                        list.Add(param.CustomsNumber);
                        list.Add(param.Customs);
                        list.Add(param.KeySat);

                        if (double.IsNaN(param.ExchangeRate)) list.Add("");
                        else list.Add(param.ExchangeRate);
                    }
                    return list;
                };

                // Headers for agent then product, matching this branch's detail row.
                columns.AddRange(new ColumnInfoExportExcel[]
                {
                    new() { CellTitleData = "Código" },
                    new() { CellTitleData = "Agente" },
                    new() { CellTitleData = "Código" },
                    new() { CellTitleData = "Producto", },
                });
                break;
            default:
                // Any other grouping value ends here. The throw is also what lets the compiler
                // accept the delegates as assigned after the switch.
                throw new ArgumentOutOfRangeException(nameof(typeGroupDocument), $"{typeGroupDocument}", @"Valor no admitido en la forma de reporte");
        }

        // Movement extras come after the four identity columns and before "Unidades", the same
        // place the detail row inserts their values.
        if (listMovementPlusChecked.Any())
        {
            columns.AddRange(listMovementPlusChecked.Select(x => new ColumnInfoExportExcel()
            {
                CellTitleData = x.Name.Normalize().Trim()
            }));
        }
        // RequireTotal marks "Unidades" and the five currency columns other than "Precio" for
        // sums. ActionsOnColumn holds the format callbacks for each column. KeyContextGroup tags
        // the tracking columns by the kind of data they hold.
        columns.AddRange(new ColumnInfoExportExcel[]
        {
            new() { CellTitleData = "Unidades", RequireTotal = true, ActionsOnColumn = new (){ UtilitiesForExcel.RangeNumberFormatUnits} },
            new() { CellTitleData = "Precio", ActionsOnColumn = new (){ UtilitiesForExcel.RangeNumberFormatCurrency} },
            new() { CellTitleData = "Neto", RequireTotal = true, ActionsOnColumn = new (){ UtilitiesForExcel.RangeNumberFormatCurrency} },
            new() { CellTitleData = "Descuento", RequireTotal = true, ActionsOnColumn = new (){ UtilitiesForExcel.RangeNumberFormatCurrency} },
            new() { CellTitleData = "Neto-Desc", RequireTotal = true, ActionsOnColumn = new (){ UtilitiesForExcel.RangeNumberFormatCurrency} },
            new() { CellTitleData = "Impuesto", RequireTotal = true, ActionsOnColumn = new (){ UtilitiesForExcel.RangeNumberFormatCurrency} },
            new() { CellTitleData = "Total", RequireTotal = true, ActionsOnColumn = new (){ UtilitiesForExcel.RangeNumberFormatCurrency} },
            new() { CellTitleData = "Lote / Característica", KeyContextGroup = "Lote / Característica"},
            new() { CellTitleData = "Unidades Característica", ActionsOnColumn = new (){ UtilitiesForExcel.RangeNumberFormatUnits}, KeyContextGroup = "Lote / Característica" },
            new() { CellTitleData = "Fecha de caducidad", KeyContextGroup = "Lotes" },
            new() { CellTitleData = "Series", KeyContextGroup = "Series" },
            new() { CellTitleData = "Pedimentos", KeyContextGroup = "Pedimentos" },
            new() { CellTitleData = "Fecha Pedimento", KeyContextGroup = "Pedimentos" },
            new() { CellTitleData = "Numero Aduana", KeyContextGroup = "Pedimentos" },
            new() { CellTitleData = "Aduana", KeyContextGroup = "Pedimentos" },
            new() { CellTitleData = "Clave SAT", KeyContextGroup = "Pedimentos" },
            new() { CellTitleData = "Tipo de cambio", ActionsOnColumn = new (){ UtilitiesForExcel.RangeNumberFormatCurrency}, KeyContextGroup = "Pedimentos" },
        });

        // The tail above always marks six columns with RequireTotal, so this block runs for every
        // grouping that reaches it.
        if (columns.Any(x => x.RequireTotal))
        {
            var index = 1;
            // Pairs each column with its 1-based position using a counter captured by Select;
            // ToList enumerates only once, so each column gets a single number. With no extras
            // this yields [9, 11, 12, 13, 14, 15], because "Precio" at 10 is not summed.
            var columnTotalToSum = columns.Select(x => new { Index = index++, Column = x })
                .Where(param => param.Column.RequireTotal)
                .Select(x => x.Index)
                .ToList();

            // The total label goes one column left of the first summed column, which is the last
            // identity column: column 8 (H) with no extras. The fallback to 1 covers only the case
            // where the first summed column is column 1.
            var indexLabel = columnTotalToSum[0] <= 1 ? 1 : columnTotalToSum[0] - 1;

            // Builds one group's total row: the label column gets LeyendTotal and each summed
            // column gets a SUM over the given rows. For rows 12 to 30 the "Unidades" cell is
            // =SUM(I12:I30).
            funcRowTotals = (param) =>
            {
                var list = new List<object>();
                // Reads columns.Count when called; this is the same list that is passed to the
                // result.
                for (var i = 1; i <= columns.Count; i++)
                {
                    if (columns[i - 1].RequireTotal)
                    {
                        var temp = UtilitiesForExcel.GetExcelColumnName(i);
                        // The range is relative in both directions.
                        list.Add($"=SUM({temp}{param.InitialRow}:{temp}{param.FinalRow})");
                    }
                    else if (i == indexLabel)
                    {
                        list.Add(LeyendTotal);
                    }
                    else
                    {
                        list.Add("");
                    }
                }
                return list;
            };

            // Builds the grand total row. For each summed column, SUMIF adds only the rows whose
            // label cell equals LeyendTotal, so detail rows in the range are not counted again on
            // top of the group totals.
            funcRowTotalsOfGroup = (param) =>
            {
                var list = new List<object>();
                // The label column is fixed with "$" in the criteria range. For rows 10 to 200
                // with product grouping, "Unidades" gets =SUMIF($H10:$H200,"Total
                // Producto",I10:I200).
                var columnOfGroup = UtilitiesForExcel.GetExcelColumnName(indexLabel);
                for (var i = 1; i <= columns.Count; i++)
                {
                    if (columns[i - 1].RequireTotal)
                    {
                        var temp = UtilitiesForExcel.GetExcelColumnName(i);
                        list.Add($"=SUMIF(${columnOfGroup}{param.InitialRow}:${columnOfGroup}{param.FinalRow},\"{LeyendTotal}\",{temp}{param.InitialRow}:{temp}{param.FinalRow})");
                    }
                    else if (i == indexLabel)
                    {
                        // Placed in the label column of the grand total row.
                        list.Add("Total General");
                    }
                    else
                    {
                        list.Add("");
                    }
                }
                return list;
            };

            // Agrupación en segmentos de columnas consecutivas
            var consecutiveTotalSegments = new[] { indexLabel }.Concat(columnTotalToSum).AnalysisOfConsecutiveNumberRanges()
                .SplitInSegments(MaxRangesByExcelRange)
                .Select(x => x.ToList()).ToList();

            // Expresión para formular con rango string las columnas sumables
            funcFormulaTotalForRow = (rowTotal) =>
            {
                // The label column is put before the summed positions, giving [8, 9, 11, 12, 13,
                // 14, 15] when nothing is checked. Each inner list of segments becomes one
                // comma-joined string for the given row. A segment whose Left equals Right becomes
                // a single cell such as O40, and any other becomes a span such as K40:O40.
                return consecutiveTotalSegments.Select(consecutiveSplit =>
                    string.Join(
                        ",",
                        consecutiveSplit.Select(segment => segment.Left == segment.Right
                            ? $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}"
                            : $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}:{UtilitiesForExcel.GetExcelColumnName(segment.Right)}{rowTotal}")));
            };
        }

        // GetCombinedStyles receives the finished column list, including the identity headers
        // added in the switch and both sets of extras.
        return new InfoCaseSalesDetailed(
            funcOfKeyOfGroup,
            funcOfKeyOfGroupString,
            funcTitles,
            columns,
            subHeader,
            funcMovementDetailData,
            funcMovementDetailCharacteristicData,
            funcMovementDetailLayerData,
            funcRowTotals,
            funcRowTotalsOfGroup,
            funcFormulaTotalForRow,
            GetCombinedStyles(columns));
    }
    #endregion
}

#endregion
