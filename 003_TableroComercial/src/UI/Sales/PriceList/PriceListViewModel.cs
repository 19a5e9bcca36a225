/*
 * Drives the price list screen: the user picks a product range, the price lists to show and
 * whether taxes 1 and 2 are added to the prices; Calculate reads the active products with their
 * ten prices through ProductRepository.GetProductWithPrices and fills the grid, and the grid can
 * be exported to Excel (Office Interop) or to PDF (iTextSharp) with the chosen price lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.ResourcesTextSharp;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Document = iTextSharp.text.Document;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Dialogs.SelectPriceList;

namespace Tablero_Comercial.UI.Sales.PriceList
{
    internal class PriceListViewModel : Doc_Prod_ViewModelBase
    {
        #region [ PROPIEDADES ]
        private bool _isCheckedTax1, _isCheckedTax2;
        /// <summary>
        /// WithTaxes reads these through ?.ID. A null rate item falls back to the matching product
        /// tax, and a null base item means the price alone.
        /// </summary>
        private ItemSimpleComboBox _itemOf_Tax1Base, _itemOf_Tax1Value, _itemOf_Tax2Base, _itemOf_Tax2Value;
        /// <summary>
        /// Starts empty rather than null, so the export commands' Any() checks work before the
        /// first calculation.
        /// </summary>
        private ObservableCollection<ProductWithPriceList> _collectionOf_Products = new ObservableCollection<ProductWithPriceList>();

        /// <summary>
        /// Holds the initial and final product codes used by CanExeReport, the calculation and both
        /// export headers.
        /// </summary>
        public SearchAproximationViewModel SearchAproxContext { get; } = new SearchAproximationViewModel(new ProductRepository(), null, TypoProduc.AllProduc);

        /// <summary>
        /// The ten price lists of CONTPAQi; the checked ones go into the exports.
        /// </summary>
        public ObservableCollection<SelectItem> CollectionOf_Prices { get; private set; } =
            new ObservableCollection<SelectItem>(Enumerable.Range(1, 10).Select(i => new SelectItem { Id = i, Code = $"{i}", Name = $"Precio {i}", IsChecked = true }));

        /// <summary>
        /// Replaced as a whole on each calculation. The setter's notification is what makes the
        /// grid rebind.
        /// </summary>
        public ObservableCollection<ProductWithPriceList> CollectionOf_Products
        {
            get => _collectionOf_Products;
            set { _collectionOf_Products = value; OnPropertyChanged(nameof(CollectionOf_Products)); }
        }

        public bool IsCheckedTax1 { get => _isCheckedTax1; set { _isCheckedTax1 = value; OnPropertyChanged(nameof(IsCheckedTax1)); } }
        public bool IsCheckedTax2 { get => _isCheckedTax2; set { _isCheckedTax2 = value; OnPropertyChanged(nameof(IsCheckedTax2)); } }

        /// <summary>
        /// Base of each tax: the price alone (1) or the price with the other tax (2).
        /// </summary>
        public List<ItemSimpleComboBox> ListOf_TaxBase { get; } = new List<ItemSimpleComboBox>
        {
            new ItemSimpleComboBox { ID = 1, Description = "Sobre el precio" },
            new ItemSimpleComboBox { ID = 2, Description = "Sobre el precio con el otro impuesto" },
        };

        /// <summary>
        /// Rate of each tax: the product's tax 1 (1) or its tax 2 (2).
        /// </summary>
        public List<ItemSimpleComboBox> ListOf_TaxValue { get; } = new List<ItemSimpleComboBox>
        {
            new ItemSimpleComboBox { ID = 1, Description = "Impuesto 1 del producto" },
            new ItemSimpleComboBox { ID = 2, Description = "Impuesto 2 del producto" },
        };

        public ItemSimpleComboBox ItemOf_Tax1Base { get => _itemOf_Tax1Base; set { _itemOf_Tax1Base = value; OnPropertyChanged(nameof(ItemOf_Tax1Base)); } }
        public ItemSimpleComboBox ItemOf_Tax1Value { get => _itemOf_Tax1Value; set { _itemOf_Tax1Value = value; OnPropertyChanged(nameof(ItemOf_Tax1Value)); } }
        public ItemSimpleComboBox ItemOf_Tax2Base { get => _itemOf_Tax2Base; set { _itemOf_Tax2Base = value; OnPropertyChanged(nameof(ItemOf_Tax2Base)); } }
        public ItemSimpleComboBox ItemOf_Tax2Value { get => _itemOf_Tax2Value; set { _itemOf_Tax2Value = value; OnPropertyChanged(nameof(ItemOf_Tax2Value)); } }

        /// <summary>
        /// Mirrors the permission that ExportExcelCommand also checks in its CanExecute.
        /// </summary>
        public Visibility V_ExportExcel => Authorization.A_PriceList.Excel ? Visibility.Visible : Visibility.Collapsed;
        public Visibility V_ExportPDF => Authorization.A_PriceList.PDF ? Visibility.Visible : Visibility.Collapsed;

        public ICommand PriceListCommand { get; }
        public ICommand ExportExcelCommand { get; }
        public ICommand ExportPdfCommand { get; }
        #endregion

        /// <summary>
        /// Defaults put both taxes on the price alone, with tax 1 taking the product's tax 1 and
        /// tax 2 its tax 2. LoadAsync is async void, so the constructor returns before the
        /// classification load finishes.
        /// </summary>
        public PriceListViewModel()
        {
            ItemOf_Tax1Base = ListOf_TaxBase[0];
            ItemOf_Tax2Base = ListOf_TaxBase[0];
            ItemOf_Tax1Value = ListOf_TaxValue[0];
            ItemOf_Tax2Value = ListOf_TaxValue[1];
            ExeReportCommand = new ViewModelCommand(ExecuteReportCommandAsync, CanExeReport);
            PriceListCommand = new ViewModelCommand(ExecutePriceListCommand);
            ExportExcelCommand = new ViewModelCommand(ExecuteExportExcelCommand, _ => Authorization.A_PriceList.Excel && CollectionOf_Products.Any());
            ExportPdfCommand = new ViewModelCommand(ExecuteExportPdfCommand, _ => Authorization.A_PriceList.PDF && CollectionOf_Products.Any());
            LoadAsync();
        }

        protected override async void LoadAsync() => await InitialicedClassificationProducto();

        #region [ CÁLCULO ]
        /// <summary>
        /// A lifted comparison of a null Length with 0 is false, so a missing or empty code on
        /// either end disables the report.
        /// </summary>
        protected override bool CanExeReport(object param) =>
            Authorization.A_PriceList.Access && SearchAproxContext.SearchSelectInitial?.Code?.Length > 0 && SearchAproxContext.SearchSelectFinal?.Code?.Length > 0;

        /// <summary>
        /// Reads the active products of the range and classifications and fills the grid with
        /// their prices, taxes added as chosen.
        /// </summary>
        protected override async void ExecuteReportCommandAsync(object param)
        {
            // Runs before the range check, so the codes read next are the ones left after
            // validation.
            await SearchAproxContext.ValidateOrReplaceWithValidElement();
            // An invalid range returns before the progress bar is shown, so nothing has to be
            // reset.
            if (!IsValidRangeCode(SearchAproxContext.SearchSelectInitial.Code, SearchAproxContext.SearchSelectFinal.Code, "Productos")) return;
            VisibilityProgress = Visibility.Visible;
            IsIndeterminate = true;
            var products = await ProductRepository.GetProductWithPrices(new FilterProduct
            {
                InitialCode = SearchAproxContext.SearchSelectInitial.Code,
                FinalCode = SearchAproxContext.SearchSelectFinal.Code,
                ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true)
            });
            // Each product is mapped through WithTaxes with the tax settings current at this
            // moment; changing a checkbox later does not update the grid until Calculate runs
            // again.
            CollectionOf_Products = new ObservableCollection<ProductWithPriceList>(products.Select(WithTaxes));
            IsIndeterminate = false;
            VisibilityProgress = Visibility.Collapsed;
            // Makes WPF query CanExecute again, so the export buttons enable now that rows exist.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The product with each price plus the checked taxes. A tax on "the price with the other
        /// tax" is worked out on the price raised by the other tax's rate.
        /// </summary>
        internal ProductWithPriceList WithTaxes(ProductWithPriceList product)
        {
            // A rate item with ID 2 swaps in the product's tax 2. Any other value, including null,
            // keeps tax 1.
            double rate1 = (ItemOf_Tax1Value?.ID == 2 ? product.Tax2 : product.Tax1) / 100;
            // The mirror of rate1: only ID 1 takes tax 1, and anything else, including null, keeps
            // tax 2.
            double rate2 = (ItemOf_Tax2Value?.ID == 1 ? product.Tax1 : product.Tax2) / 100;
            // A new object is returned and the input is left untouched. Tax1 and Tax2 are copied
            // as they came, not as the divided rates.
            return new ProductWithPriceList
            {
                Code_Product = product.Code_Product,
                Name_Product = product.Name_Product,
                Tax1 = product.Tax1,
                Tax2 = product.Tax2,
                ArrayOf_Prices = product.ArrayOf_Prices.Select(price =>
                {
                    // With price 100, both taxes checked, rate1 0.16, rate2 0.08, tax 1 on "price
                    // with the other tax" and tax 2 on the price: tax1 = 100 × 1.08 × 0.16 =
                    // 17.28. Compounding applies only when the other tax is also checked.
                    double tax1 = IsCheckedTax1 ? price * (ItemOf_Tax1Base?.ID == 2 && IsCheckedTax2 ? 1 + rate2 : 1) * rate1 : 0;
                    // Continuing the example, tax2 = 100 × 0.08 = 8. When both bases are 2, each
                    // tax uses the price raised by the other's rate, not the other's computed
                    // amount, so there is no circular dependency.
                    double tax2 = IsCheckedTax2 ? price * (ItemOf_Tax2Base?.ID == 2 && IsCheckedTax1 ? 1 + rate1 : 1) * rate2 : 0;
                    // With PriceDecimals 2, 125.28 stays 125.28. Each price is rounded on its own,
                    // after both taxes are added.
                    return Math.Round(price + tax1 + tax2, RuntimeEnvironment.PriceDecimals);
                }).ToArray()
            };
        }

        /// <summary>
        /// Lets the user choose the price lists; the choice is kept only when the dialog is
        /// accepted.
        /// </summary>
        private void ExecutePriceListCommand(object param)
        {
            // The current selection is handed to the dialog. The owner is null when there is no
            // running application.
            var dialog = new SelectPriceListView(Application.Current?.MainWindow, CollectionOf_Prices);
            if (dialog.ShowDialog() == true)
            {
                // ShowDialog returning false or null keeps the previous selection.
                CollectionOf_Prices = dialog.CollectionOf_Prices;
                OnPropertyChanged(nameof(CollectionOf_Prices));
            }
        }
        #endregion

        #region [ EXPORTACIÓN ]
        /// <summary>
        /// One flag per price list in Id order 1 to 10, recomputed on every access. It is passed to
        /// the row builders to pick which of a product's prices to write.
        /// </summary>
        private bool[] ArrayOf_Applicable => CollectionOf_Prices.OrderBy(x => x.Id).Select(x => x.IsChecked).ToArray();

        /// <summary>
        /// Column titles of the exports: code, name and the checked price lists.
        /// </summary>
        internal List<object> Titles => new List<object> { "Código", "Producto" }.Concat(CollectionOf_Prices.OrderBy(x => x.Id).Where(x => x.IsChecked).Select(x => (object)x.Name)).ToList();

        private static string AskPath(string extension, string filter)
        {
            // The folder under the company route is created on first use, so the dialog opens in
            // an existing directory.
            string directory = Properties.Settings.Default.CompanyRoute + "\\Reportes Tablero";
            if (!System.IO.Directory.Exists(directory)) System.IO.Directory.CreateDirectory(directory);
            // The suggested name carries the current date as day-month-year.
            var dialog = new Microsoft.Win32.SaveFileDialog { InitialDirectory = directory, DefaultExt = extension, Filter = filter, FileName = $"ListaDePrecios_{DateTime.Now:dd-MM-yyyy}" };
            // Returns null on cancel, and both export commands stop on null.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private void ExecuteExportExcelCommand(object param)
        {
            string path = AskPath(".xlsx", "Libro de Excel (.xlsx)|*.xlsx");
            if (path == null) return;
            ExportExcel(path);
            // Opens the written file with the application associated with its extension.
            System.Diagnostics.Process.Start(path);
        }

        /// <summary>
        /// Writes the grid to an Excel workbook: titles and one row per product with the checked
        /// prices.
        /// </summary>
        internal void ExportExcel(string path)
        {
            // Starts an Excel instance; SaveWorkbookAndQuitApplication at the end saves to path
            // and closes it.
            var application = new Microsoft.Office.Interop.Excel.Application();
            var workbook = application.Workbooks.Add();
            var worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[1];
            // Only the first row for values is used. The header's second line shows the product
            // range, and the third says whether prices include taxes.
            var (rowInitialValues, _) = UtilitiesForExcel.TitlesStandardTryVBAOrRegular(workbook, worksheet, Titles, "Lista de precios",
                $"Productos del {SearchAproxContext.SearchSelectInitial?.Code} al {SearchAproxContext.SearchSelectFinal?.Code}", IsCheckedTax1 || IsCheckedTax2 ? "Precios con impuestos" : "Precios sin impuestos");
            // One row per grid product, reduced to the checked price lists through
            // ArrayOf_Applicable.
            var rows = CollectionOf_Products.Select(x => x.RowForReportPriceList_Excel(ArrayOf_Applicable).ValuesPriceListProduct).ToList();
            if (rows.Count > 0)
            {
                var matrix = rows.ToMatrix();
                // With rowInitialValues 5 and a 3 × 4 matrix, the range is "A5:D7".
                var range = worksheet.Range[$"A{rowInitialValues}:{UtilitiesForExcel.GetExcelColumnName(matrix.GetLength(1))}{rowInitialValues + matrix.GetLength(0) - 1}"];
                // A single assignment of the 2D array writes every cell at once instead of cell by
                // cell.
                range.Value = matrix;
                UtilitiesForExcel.RangeLineBorder(range);
            }
            UtilitiesForExcel.SaveWorkbookAndQuitApplication(application, workbook, path);
        }

        private void ExecuteExportPdfCommand(object param)
        {
            string path = AskPath(".pdf", "PDF (.pdf)|*.pdf");
            if (path == null) return;
            ExportPdf(path);
            System.Diagnostics.Process.Start(path);
        }

        /// <summary>
        /// Writes the grid to a PDF table under the report header of every page.
        /// </summary>
        internal void ExportPdf(string path)
        {
            var font = new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK);
            // Code spans 2, name 4 and each checked price 2. With lists 1 and 3 checked this is
            // [2, 4, 2, 2], a table of 10 columns.
            int[] columnsSpan = new[] { 2, 4 }.Concat(ArrayOf_Applicable.Where(x => x).Select(_ => 2)).ToArray();
            // HeaderRows 1 repeats the title row at the top of every page.
            var table = new PdfPTable(columnsSpan.Sum()) { WidthPercentage = 100, HeaderRows = 1 };
            // Zip pairs each title with its span. Both come from the same checked lists in Id
            // order, so the counts match.
            foreach (var (title, span) in Titles.Zip(columnsSpan, (title, span) => (title, span)))
                table.AddCell(new PdfPCell(new Phrase(title.ToString(), font)) { Colspan = span });
            foreach (var product in CollectionOf_Products)
                product.RowForReportPriceList_PDF(columnsSpan, ArrayOf_Applicable, font).ColumnCells.ForEach(cell => table.AddCell(cell));
            // The using declaration disposes the stream when the method ends, after
            // document.Close.
            using var file = new System.IO.FileStream(path, System.IO.FileMode.Create);
            // The 90-point top margin keeps the table below the header drawn by the page event.
            var document = new Document(PageSize.LETTER, 20, 20, 90, 20);
            var writer = PdfWriter.GetInstance(document, file);
            // Attached before Open, so the header is drawn from the first page.
            writer.PageEvent = new PriceList_PdfPageEventHelperWithHeader
            {
                ProductIni = SearchAproxContext.SearchSelectInitial?.Code ?? "",
                ProductFin = SearchAproxContext.SearchSelectFinal?.Code ?? "",
                DescriptionReport = "Lista de precios"
            };
            document.Open();
            document.Add(table);
            // Close finishes the PDF; the file is only complete after this call.
            document.Close();
        }
        #endregion
    }
}
