/*
 * Drives a paged stacked column chart of sales and discount per customer, and its PDF export. The
 * constructor keeps only customers with a real, non-zero sales amount, offers one representation
 * option and runs the selection command on the UI dispatcher. GenerateSeries builds a sales series
 * and a discount series twice, once for the screen and once in _seriesExport for the export.
 * FillDataInPage loads the same page of customers into all four series, so GenerateSeries must
 * have built them first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarGraph.Base_Cartesian_Graph;
using Tablero_Comercial.UI.AuxiliarGraph.WindowGraph;
using Tablero_Comercial.UI.Dialogs.SelectOrientation;

namespace Tablero_Comercial.UI.Utility.ProfitperCustomer.Graph
{
	internal class GraphProfitperCustomer : Base_Cartesian_GraphViewModel
	{
		/// <summary>
		/// The page last loaded by FillDataInPage, already sorted by sales from highest to lowest.
		/// </summary>
		private List<AgentOrCustumer> ListOfPage;

		public GraphProfitperCustomer(ModelDocument ModelDocumentItem, IEnumerable<AgentOrCustumer> DgvUtilityList, bool permissionPDF, bool permissionExcel)
		{
			_permissionPDF = permissionPDF;
			_permissionExcel = permissionExcel;
			Title = "Venta por Cliente";
			TitleAxisY = "Importe";
			TitleAxisX = "Cliente";
			FormatterAxisY = param => param.ToString("C");
			FormatterAxisX = delegate(double param)
			{
				string result = string.Empty;
				try
				{
					// The axis value is the column's position, because the mappers use the index
					// as X; e.g. 3 reads the fourth customer of series 0, and the name comes from
					// the ListAllData entry with the same Id. A bad index or no matching Id
					// throws, and the catch shows the number instead.
					AgentOrCustumer agentOrCustumer = (AgentOrCustumer)((IList)SeriesCollection[0].Values)[(int)param];
					result = (ListAllData.Where((object x) => (x as AgentOrCustumer).Id == agentOrCustumer.Id).FirstOrDefault() as AgentOrCustumer).Name;
				}
				catch (Exception)
				{
					result = param.ToString();
				}
				return result;
			};
			// Set before any series exist, so GenerateSeries starts with the discount series
			// shown.
			IsChekedIncludeDiscount = true;
			// Drops customers whose sales amount is NaN or exactly 0, so a customer with only a
			// discount never reaches the chart.
			ListAllData = (from x in DgvUtilityList
				where !Double.IsNaN(x.SalesAmountHidden) && x.SalesAmountHidden != 0.0
				select (object)x).ToList();
			// ID 2 is the only case in which GenerateSeries builds series.
			CollectionOf_Representation = new ObservableCollection<ItemSimpleComboBox>
			{
				new ItemSimpleComboBox
				{
					ID = 2,
					Description = "Ventas"
				}
			};
			ItemSimpleComboBox itemOf_Representation = CollectionOf_Representation?.FirstOrDefault<ItemSimpleComboBox>();
			base.ItemOf_Representation = itemOf_Representation;
			// Invoke runs the command on the UI thread and waits for it to finish before the
			// constructor returns.
			Application.Current.Dispatcher.Invoke(delegate
			{
				SelChangedRepresentationCommand.Execute(null);
			});
		}

		protected override void ChangeRepresentationMode(ItemSimpleComboBox valueProp)
		{
			// A null selection leaves the current series untouched.
			if (valueProp == null)
			{
				return;
			}
			// IDs 1, 3 and any other value skip the flag but still reach GenerateSeries, which
			// then builds no series.
			switch (valueProp.ID)
			{
			case 2:
				IsEnabledCheckDiscount = true;
				break;
			case 1:
				break;
			case 3:
				break;
			}
			GenerateSeries();
		}

		protected override void ChangeCheckDiscount(bool valueProp)
		{
			// Only acts once GenerateSeries has built both series; index 1 is always the discount
			// series, on screen and in the export copy.
			if (SeriesCollection.Count == 2)
			{
				StackedColumnSeries discountSeries = SeriesCollection[1] as StackedColumnSeries;
				if (discountSeries != null)
				{
					discountSeries.Visibility = valueProp ? Visibility.Visible : Visibility.Collapsed;
					((StackedColumnSeries)_seriesExport[1]).Visibility = discountSeries.Visibility;
				}
			}
		}

		protected override void GenerateSeries()
		{
			// Both collections are replaced on every call, dropping any loaded values, so
			// FillDataInPage must run again to show data.
			SeriesCollection = new SeriesCollection();
			_seriesExport = new SeriesCollection();
			// Tooltip text is the customer name followed by Y in the current culture's currency
			// format, e.g. a point with Y 1250 shows the name and then 1250 as currency.
			Func<ChartPoint, string> labelPoint = (ChartPoint point) => string.Format("{0} {1:C}", ((AgentOrCustumer)point.Instance).Name, point.Y);
			if (ItemOf_Representation?.ID == 2)
			{
				// X is the item's position in Values and Y its sales; with StackMode.Values the
				// discount column stacks on it, e.g. sales 1000 and discount 200 give a column
				// reaching 1200.
				SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<AgentOrCustumer>().X((AgentOrCustumer value, int index) => index).Y((AgentOrCustumer value, int index) => value.SalesAmountHidden))
				{
					Title = "Ventas",
					LabelPoint = labelPoint,
					Values = new ChartValues<AgentOrCustumer>(),
					StackMode = StackMode.Values,
					DataLabels = false,
					AllowDrop = false,
					StrokeThickness = 0.0,
					Fill = (Brush)new BrushConverter().ConvertFromString("#2195f2")
				});
				_seriesExport.Add(new StackedColumnSeries(Mappers.Xy<AgentOrCustumer>().X((AgentOrCustumer value, int index) => index).Y((AgentOrCustumer value, int index) => value.SalesAmountHidden))
				{
					Title = "Ventas",
					LabelPoint = labelPoint,
					Values = new ChartValues<AgentOrCustumer>(),
					StackMode = StackMode.Values,
					DataLabels = false,
					AllowDrop = false,
					StrokeThickness = 0.0,
					Fill = (Brush)new BrushConverter().ConvertFromString("#2195f2")
				});
				SeriesCollection.Add(new StackedColumnSeries(Mappers.Xy<AgentOrCustumer>().X((AgentOrCustumer value, int index) => index).Y((AgentOrCustumer value, int index) => value.DiscountHidden))
				{
					Title = "Descuento",
					LabelPoint = labelPoint,
					Values = new ChartValues<AgentOrCustumer>(),
					StackMode = StackMode.Values,
					DataLabels = false,
					AllowDrop = false,
					StrokeThickness = 0.0,
					Fill = (Brush)new BrushConverter().ConvertFromString("#fec007")
				});
				_seriesExport.Add(new StackedColumnSeries(Mappers.Xy<AgentOrCustumer>().X((AgentOrCustumer value, int index) => index).Y((AgentOrCustumer value, int index) => value.DiscountHidden))
				{
					Title = "Descuento",
					LabelPoint = labelPoint,
					Values = new ChartValues<AgentOrCustumer>(),
					StackMode = StackMode.Values,
					DataLabels = false,
					AllowDrop = false,
					StrokeThickness = 0.0,
					Fill = (Brush)new BrushConverter().ConvertFromString("#fec007")
				});
			}
			// New series start visible, so the check state is applied again to both collections.
			ChangeCheckDiscount(IsChekedIncludeDiscount);
		}

		protected override void FillDataInPage(int skip, int take)
		{
			if (ListAllData == null)
			{
				return;
			}
			// Sorts all data by sales, highest first, on every call, then takes one page; e.g.
			// skip 20 and take 10 give the 21st to 30th largest customers.
			ListOfPage = ListAllData?.OrderByDescending((object x) => (x as AgentOrCustumer).SalesAmountHidden).Skip(skip).Take(take).Select((object x) => (AgentOrCustumer)x)
				.ToList();
			((IList)SeriesCollection[0].Values).Clear();
			((IList)SeriesCollection[1].Values).Clear();
			((IList)_seriesExport[0].Values).Clear();
			((IList)_seriesExport[1].Values).Clear();
			// NaN amounts are written back to the item as 0, so the change also shows in
			// ListAllData, which holds the same items.
			foreach (AgentOrCustumer agentOrCustumer in ListOfPage)
			{
				if (Double.IsNaN(agentOrCustumer.SalesAmountHidden))
				{
					agentOrCustumer.SalesAmountHidden = 0.0;
				}
				if (Double.IsNaN(agentOrCustumer.DiscountHidden))
				{
					agentOrCustumer.DiscountHidden = 0.0;
				}
				// Each kept customer goes into all four value lists in the same order, so index i
				// means the same customer in every series and in the axis label lookup.
				if (agentOrCustumer.SalesAmountHidden != 0.0 || agentOrCustumer.DiscountHidden != 0.0)
				{
					((IList)SeriesCollection[0].Values).Add(agentOrCustumer);
					((IList)SeriesCollection[1].Values).Add(agentOrCustumer);
					((IList)_seriesExport[0].Values).Add(agentOrCustumer);
					((IList)_seriesExport[1].Values).Add(agentOrCustumer);
				}
			}
		}

		protected override async void ExecuteExportCommand(object obj)
		{
			// The requery makes WPF re-evaluate command CanExecute states after the busy flag
			// changes; finally undoes both.
			_isExecutingExportPDF = true;
			CommandManager.InvalidateRequerySuggested();
			ValueProgress = 0.0;
			IsIndeterminate = true;
			VisibilityProgress = Visibility.Visible;
			UseExportPdfChartsWithTable ExportPDF = null;
			IDisposable exportStream = null;
			try
			{
				(string FileName, bool) tuple = UtilitiesForPdf.DialogBy("Grafica_Ventas_Cliente_Origen_Utilidad_Por_Cliente", null);
				string item = tuple.Item1;
				if (!tuple.Item2)
				{
					return;
				}
				SelectOrientationView selectOrientationView = new SelectOrientationView(RuntimeEnvironment.GetValidWindowForOwner<WindowGraphView>());
				Orientation orientation;
				// Closing or cancelling the orientation dialog ends the export before any file is
				// created.
				if (selectOrientationView.ShowDialog().Value)
				{
					orientation = selectOrientationView.OrientationResponse;
				}
				else
				{
					return;
				}
				var fileStream = UtilitiesForPdf.GetFileStreamCreateBy(item);
				// Held as IDisposable so the catch can close the file if a later step throws.
				exportStream = fileStream;
				ExportPDF = new UseExportPdfChartsWithTable(fileStream, UtilitiesForPdf.GetNewDocument(null, 10, 10, 10, 10, orientation));
				// The discount counts as included only when the check is on and the representation
				// enabled it.
				string titleInPageCurrent = (IsChekedIncludeDiscount && IsEnabledCheckDiscount) ? "Incluye descuento" : "No incluye descuento";
				ExportPdf_PdfPageEventHelperWithHeader pageEventHelper = new ExportPdf_PdfPageEventHelperWithHeader
				{
					TitleReport = Title ?? "",
					DescriptionReport = "Representación: " + ItemOf_Representation?.Description + " Paginación: " + buttonPaginationContent?.Description,
					TitleInPageCurrent = titleInPageCurrent
				};
				ExportPDF.PDFWritterGlobal.PageEvent = pageEventHelper;
				ExportPDF.SetMetadata("", Title ?? "");
				// The table is built from _seriesExport, so it holds only the customers on the
				// current page. AddChartAndTable sets the page header line from its title, so the
				// discount text is passed there.
				PdfPTable tablePdfForExport = await GetTablePdfForExport(ExportPDF);
				await ExportPDF.AddChartAndTable<CartesianChart>(tablePdfForExport, obj as CartesianChart, _seriesExport, titleInPageCurrent, false, true);
				// The document is closed before it is opened in the default reader, so the file is
				// complete.
				ExportPDF.SetCloseDocument();
				ExportPDF.OpenThisPdfInDefReader();
			}
			catch (Exception ex)
			{
				// An error while closing is swallowed, so the message shown is the one from the
				// original failure.
				try
				{
					ExportPDF?.SetCloseDocument();
				}
				catch (Exception)
				{
				}
				exportStream?.Dispose();
				MessageBox.Show(ex.Message, Title ?? "");
			}
			finally
			{
				VisibilityProgress = Visibility.Collapsed;
				IsIndeterminate = false;
				ValueProgress = 0.0;
				_isExecutingExportPDF = false;
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public async Task<PdfPTable> GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
		{
			// Relative column widths: the name column gets 4/10 of the table width, each other
			// column 2/10. The Descuento column is left out (4/8, 2/8) when the discount is not
			// included, as on the chart.
			bool includeDiscount = IsChekedIncludeDiscount && IsEnabledCheckDiscount;
			int[] widths = includeDiscount ? new int[4] { 2, 4, 2, 2 } : new int[3] { 2, 4, 2 };
			string[] headers = includeDiscount ? new string[4] { "Código", "Razón Social", "Venta", "Descuento" } : new string[3] { "Código", "Razón Social", "Venta" };
			Func<AgentOrCustumer, PdfPCell[]> getDataInCellsByRow = delegate(AgentOrCustumer param)
			{
				List<PdfPCell> list = new List<PdfPCell>();
				// In iTextSharp, alignment 0 is left and is used for text; 2 is right and is used
				// for amounts.
				PdfPCell cell = new PdfPCell(new Phrase(param.Code, ExportPDF.ContentTableFont));
				cell.HorizontalAlignment = 0;
				list.Add(cell);
				cell = new PdfPCell(new Phrase(param.Name, ExportPDF.ContentTableFont));
				cell.HorizontalAlignment = 0;
				list.Add(cell);
				// The format is C plus PriceDecimals, e.g. PriceDecimals 2 gives C2 and prints
				// 1234.5 as a currency amount with two decimals.
				cell = new PdfPCell(new Phrase(param.SalesAmountHidden.ToString(string.Format("C{0}", RuntimeEnvironment.PriceDecimals)), ExportPDF.ContentTableFont));
				cell.HorizontalAlignment = 2;
				list.Add(cell);
				cell = new PdfPCell(new Phrase(param.DiscountHidden.ToString(string.Format("C{0}", RuntimeEnvironment.PriceDecimals)), ExportPDF.ContentTableFont));
				cell.HorizontalAlignment = 2;
				// Added only when the discount is included, so each row has as many cells as the
				// headers array.
				if (includeDiscount) list.Add(cell);
				return list.ToArray();
			};
			PdfPTable table = ExportPDF.GenerateTableFromSeriesCollection<AgentOrCustumer>(widths, headers, getDataInCellsByRow, _seriesExport, 0, new int[1], -1, -1);
			return await Task.FromResult(table);
		}
	}
}
