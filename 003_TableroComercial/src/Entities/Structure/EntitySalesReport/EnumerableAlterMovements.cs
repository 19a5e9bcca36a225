using System;
using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Structure.EntitySalesReport
{
    /// <summary>
    /// Sales movements as the rows of the table form of the sales report: agent, customer,
    /// product and document first, then the amounts. The kind of document is named after the
    /// document types the filter reads.
    /// </summary>
    internal class EnumerableAlterMovements : EnumerableSheetModel
    {
        /// <summary>
        /// Number formats of the amount columns, the same as the Excel writers of the reports use.
        /// </summary>
        public const string FormatUnits = "#,##0.00_);[Red](#,##0.00)";
        public const string FormatCurrency = "$#,##0.00_);[Red]($#,##0.00)";
        public const string FormatDate = "dd/mm/yyyy";

        /// <summary>
        /// Columns of the amounts of a movement, in the order AmountsOf gives them.
        /// </summary>
        public static readonly IReadOnlyList<SheetColumn> ColumnsOfAmounts = new[]
        {
            new SheetColumn("Unidades", true, FormatUnits), new SheetColumn("UM"), new SheetColumn("Precio", false, FormatCurrency),
            new SheetColumn("Neto", true, FormatCurrency), new SheetColumn("Descuento", true, FormatCurrency),
            new SheetColumn("Impuesto", true, FormatCurrency), new SheetColumn("Total", true, FormatCurrency)
        };

        public static readonly IReadOnlyList<SheetColumn> ColumnsOfTable = new[]
        {
            new SheetColumn("Código agente"), new SheetColumn("Agente"), new SheetColumn("Código cliente"), new SheetColumn("Cliente"),
            new SheetColumn("Código producto"), new SheetColumn("Producto"), new SheetColumn("Documento"), new SheetColumn("Serie"),
            new SheetColumn("Folio"), new SheetColumn("Fecha", false, FormatDate)
        }.Concat(ColumnsOfAmounts).ToList();

        private readonly IEnumerable<MovementDetail> movementProvider;
        private readonly Dictionary<TypeDocumentShow, string> documentTypes;

        public EnumerableAlterMovements(Func<DateTime, DateTime, int, DateTime> dateIterator, IEnumerable<MovementDetail> movementProvider, FilterReport filterReport) : base(dateIterator)
        {
            this.movementProvider = movementProvider;
            documentTypes = filterReport.TypeDocumentToShow.GetEnumMembersWithDescriptions().ToDictionary(x => x.Member, x => x.Description);
        }

        public override IReadOnlyList<SheetColumn> Columns => ColumnsOfTable;

        public override IEnumerator<object[]> GetEnumerator() => movementProvider.Select(movement => new object[]
        {
            movement.CodeAgent, movement.NameAgent, movement.CodeCustumerProvider, movement.NameCustumerProvider,
            movement.ProductCode, movement.ProductName,
            documentTypes.TryGetValue((TypeDocumentShow)(1 << movement.DocumentmModel), out var documentType) ? documentType : movement.DocumentmModel.ToString(),
            movement.Serie, movement.Folio, movement.Date
        }.Concat(AmountsOf(movement)).ToArray()).GetEnumerator();

        public static object[] AmountsOf(MovementDetail movement) => new object[] { movement.Units, movement.Abbreviation, movement.Price, movement.Net, movement.Discounts, movement.Taxe, movement.Total };
    }
}
