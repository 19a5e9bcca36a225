/*
 * Writes the sales report with EPPlusExportModel in its three forms: table, summarized and
 * detailed. Each test then reopens the saved .xlsx with EPPlus and checks cells by address. The
 * layout these tests expect is a heading block at the top, totals in row 9, column headers in row
 * 10 and data from row 11. Every assertion runs after the model is disposed, so the file must be
 * complete by then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using OfficeOpenXml;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Structure.EntitySalesReport;
using Xunit;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

namespace TableroComercial.Tests.SalesReport
{
    /// <summary>The three EPPlus forms of the sales report, written to an .xlsx and read back.</summary>
    public class EPPlusExportTests : IDisposable
    {
        /// <summary>
        /// The file name is unique, so each test instance (xUnit builds one per test) gets its own
        /// file, which Dispose deletes.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), $"ventas-{Guid.NewGuid():N}.xlsx");

        /// <summary>
        /// Price is derived as net / units, tax as 16% of net, and total as net plus tax minus the
        /// discount of 1. For example, net 100 gives a total of 115.
        /// </summary>
        static MovementDetail Sale(string product, string customer, int model, double units, double net) => new MovementDetail
        {
            CodeAgent = "A1", NameAgent = "Ana", CodeCustumerProvider = customer, NameCustumerProvider = "Cliente " + customer,
            ProductCode = product, ProductName = "Producto " + product, Abbreviation = "PZA", DocumentmModel = model,
            Serie = "F", Folio = 7, Date = new DateTime(2024, 3, 5), Units = units, Price = net / units, Net = net,
            Discounts = 1, Taxe = net * 0.16, Total = net * 1.16 - 1, ReferenceDoc = "Ref " + customer, WarehouseMov = "Matriz"
        };

        /// <summary>
        /// Each call opens the saved file afresh, so assertions see only what reached disk.
        /// </summary>
        ExcelWorksheet Sheet(string name) => new ExcelPackage(new FileInfo(path)).Workbook.Worksheets[name];

        public void Dispose() => File.Delete(path);

        [Fact]
        public void TableFormWritesMovementsWithTotalsAndTheParametersSheet()
        {
            var filter = new FilterReport { TypeReportValue = TypeReport.DocumentSell, InitialDate = new DateTime(2024, 3, 1), FinalDate = new DateTime(2024, 3, 31), InitialCode = "P1", FinalCode = "P9" };
            var movements = new List<MovementDetail> { Sale("P1", "C1", 4, 2, 100), Sale("P2", "C1", 5, 1, 50) };

            using (var model = new EPPlusExportModel(path))
            {
                // Each lambda picks the date printed in the heading. The movements sheet takes the
                // initial date (01/03/2024) and the parameters sheet takes the final one
                // (31/03/2024), as A3 of each sheet shows.
                model.AddPackagedWorkSheetFromQueueSheetQuery(new FluentSheetRequest("Detalle_Movimientos", filter)
                        .WithListProgresiveSalesContexts(new EnumerableAlterMovements((initial, final, times) => initial, movements, filter), null)
                        .WithActionsOnThisSheetBeforeDataLoad(sheet => sheet.Row(11).StyleName = "dataStyleName"))
                    .AddPackagedWorkSheetFromQueueSheetQuery(new FluentSheetRequest("Parámetros", filter)
                        .WithListProgresiveSalesContexts(new EnumerableDynamicModelParameters((initial, final, times) => final,
                            new[] { new { Document_types = filter.TypeDocumentToShow.GetEnumMembersWithDescriptions().Select(x => x.Description) } }), null)
                        .WithActionsOnThisSheetBeforeDataLoad(sheet => sheet.SetContentAndStyleCells(false, null, true, true, new Font { Color = ExcelColors.White }, ExcelColors.Header.RGBtoHex().RemoveFirstHashInHex())));
            }

            var table = Sheet("Detalle_Movimientos");
            // Calculate evaluates formula cells before row 9's totals are read as values.
            table.Calculate();
            Assert.Equal("Fecha: 01/03/2024", table.Cells["A3"].Text);
            Assert.Equal(new object[] { "Fecha", "Unidades" }, new[] { table.Cells["J10"].Value, table.Cells["K10"].Value });
            Assert.Equal(new object[] { "C1", "Factura", "Devolución de factura" }, new[] { table.Cells["C11"].Value, table.Cells["G11"].Value, table.Cells["G12"].Value });
            // The return line (model 5) is summed as given, not subtracted: units 2 + 1 = 3 and
            // net 100 + 50 = 150.
            Assert.Equal(("Total", 3d, 150d), (table.Cells["J9"].Value, table.Cells["K9"].Value, table.Cells["N9"].Value));
            Assert.Equal("dd/mm/yyyy", table.Cells["J11"].Style.Numberformat.Format);

            var parameters = Sheet("Parámetros");
            Assert.Equal("Fecha: 31/03/2024", parameters.Cells["A3"].Text);
            // The property Document_types becomes the header "Document types". The descriptions of
            // the document types are joined with ", ".
            Assert.Equal(new object[] { "Document types", "Remisión, Factura, Devolución de factura, Devolución de remisión" }, new[] { parameters.Cells["A10"].Value, parameters.Cells["B10"].Value });
            // The header fill is ExcelColors.Header as hex with an opaque alpha prefix.
            Assert.Equal("FF343A89", parameters.Cells["B9"].Style.Fill.BackgroundColor.Rgb);
        }

        [Fact]
        public void SummarizedFormWritesOneRowPerGroupUnderItsTotal()
        {
            var rows = new List<ProgresiveSegmentSalesResum>
            {
                new ProgresiveSegmentSalesResum { Code = "C1", Name = "Uno", Units = 3, Net = 150, Discount = 2, Tax = 24, Total = 172 },
                new ProgresiveSegmentSalesResum { Code = "C2", Name = "Dos", Units = 1, Net = 10, Discount = 0, Tax = 1.6, Total = 11.6 }
            };
            var reported = new List<double>();

            using (var model = new EPPlusExportModel(path))
                model.GenerateFromListProgresiveSegmentSalesResum(rows, new ExportSettingsForSalesReport { IsCustomer = true }, new SyncProgress(reported), CancellationToken.None);

            var sheet = Sheet("Resumido por cliente");
            sheet.Calculate();
            // Row 10 holds the customer header and the groups fill rows 11 and 12, so the second
            // group lands in B12. Net totals 150 + 10 = 160 and totals 172 + 11.6 = 183.6.
            Assert.Equal(("Cliente", "Dos", 160d, 183.6), (sheet.Cells["B10"].Value, sheet.Cells["B12"].Value, sheet.Cells["E9"].Value, sheet.Cells["H9"].Value));
            // Two rows bring a single progress report, of 1.
            Assert.Equal(new[] { 1d }, reported);
        }

        [Fact]
        public void DetailedFormWritesEachGroupWithItsExtraColumnsAndTotal()
        {
            var groups = new[] { new[] { Sale("P1", "C1", 4, 2, 100), Sale("P1", "C2", 4, 1, 40) }, new[] { Sale("P2", "C1", 4, 5, 20) } }
                .Select(x => new HeaderEnumerable<MovementDetail>(x[0], x)).ToList();
            var documentPlus = new List<SelectItem> { new SelectItem { Id = 1, Name = "Referencia de documento" } };
            var movementPlus = new List<SelectItem> { new SelectItem { Id = 1, Name = "Almacén del movimiento" } };

            using (var model = new EPPlusExportModel(path))
                model.GenerateFromProgresiveSalesContextWithMovements(groups, new ExportSettingsForSalesReport { IsProduct = true }, documentPlus, movementPlus, null, CancellationToken.None);

            var sheet = Sheet("Detallado por producto");
            sheet.Calculate();
            // The document extra column sits at D and the movement extra column at K, which pushes
            // Unidades to L.
            Assert.Equal(new object[] { "Referencia de documento", "Almacén del movimiento", "Unidades" }, new[] { sheet.Cells["D10"].Value, sheet.Cells["K10"].Value, sheet.Cells["L10"].Value });
            Assert.Equal(new object[] { "P1", "Ref C1", "Matriz" }, new[] { sheet.Cells["A11"].Value, sheet.Cells["D12"].Value, sheet.Cells["K12"].Value });
            // Group P1 puts its header in row 11, its two lines in rows 12 and 13, and its total
            // of 2 + 1 = 3 units in row 14.
            Assert.Equal(("Total P1", 3d), (sheet.Cells["K14"].Value, sheet.Cells["L14"].Value));
            // Group P2 starts at row 16. The grand total in row 9 sums every line: units 2 + 1 + 5
            // = 8, net 100 + 40 + 20 = 160.
            Assert.Equal(("P2", "Total general", 8d, 160d), (sheet.Cells["A16"].Value, sheet.Cells["K9"].Value, sheet.Cells["L9"].Value, sheet.Cells["O9"].Value));
        }

        [Fact]
        public void CancelledDetailedFormStopsAndStillSavesTheHeading()
        {
            var groups = new List<HeaderEnumerable<MovementDetail>> { new HeaderEnumerable<MovementDetail>(Sale("P1", "C1", 4, 1, 1), new[] { Sale("P1", "C1", 4, 1, 1) }) };

            using (var model = new EPPlusExportModel(path))
                Assert.Throws<OperationCanceledException>(() => model.GenerateFromProgresiveSalesContextWithMovements(groups, new ExportSettingsForSalesReport { IsAgent = true }, null, null, null, new CancellationToken(true)));

            var sheet = Sheet("Detallado por agente");
            // A1 holds the agent title while A11, where the first group would start, stays empty.
            Assert.Equal(("Reporte de ventas detallado por agente", null), (sheet.Cells["A1"].Value, sheet.Cells["A11"].Value));
        }

        /// <summary>Reports at once, unlike Progress&lt;T&gt;, which posts to a context.</summary>
        class SyncProgress : IProgress<double>
        {
            readonly List<double> values;
            public SyncProgress(List<double> values) => this.values = values;
            public void Report(double value) => values.Add(value);
        }
    }
}
