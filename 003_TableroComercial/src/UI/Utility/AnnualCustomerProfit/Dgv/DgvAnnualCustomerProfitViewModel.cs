/*
 * Shows a year of customer sales as one grid row per customer, with amounts per month and for the
 * year, and exports the same rows to an Excel workbook. LoadDgvWithFilter fetches summarized
 * movements, GetList_CompressedMonthsInRow folds them into customer rows and flags in
 * VisibilityColumns each month that occurs, and the rows go to CalculateTotals with the report
 * from AsignBaseReport. CreateExcel repeats the folding and uses the month flags to choose which
 * month column groups to write. Cost, utility and margin columns depend on
 * RuntimeEnvironment.SalesUtilityAccess, both in the grid and for each month in Excel.
 */
using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.UI.Details.DetailsOperations;
using Tablero_Comercial.UI.Main;

using Tablero_Comercial.UI.Report8020;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Settings = Tablero_Comercial.Properties.Settings;
using System.Threading.Tasks;

namespace Tablero_Comercial.UI.Utility.AnnualCustomerProfit.Dgv
{
	internal class DgvAnnualCustomerProfitViewModel : DgvUtilityViewModelBase<AnualCustomer>, IDgvsReport8020<AnualCustomer>, IDgvsReport8020
	{
		#region Attributes
		/// <summary>
		/// Grid whose cost, utility and margin columns LoadDgvWithFilter collapses; it must be set
		/// before that method runs, because it reads Dgv.Columns.
		/// </summary>
		private DataGrid _Dgv;
		/// <summary>
		/// Twelve month flags, index 0 for January; a true flag means at least one movement fell in
		/// that month.
		/// </summary>
		private ObservableCollection<bool> _VisibilityColumns;
		#endregion
		#region Properties
		public DataGrid Dgv { get => _Dgv; set { _Dgv = value; OnPropertyChanged("Dgv"); } }
		public ObservableCollection<bool> VisibilityColumns { get => _VisibilityColumns; set { _VisibilityColumns = value; OnPropertyChanged("VisibilityColumns"); } }
		#endregion
		#region Constructores
		public DgvAnnualCustomerProfitViewModel()
		{
			// A new collection is built and then assigned through the property, so the change
			// notification fires and bindings pick up the new flags.
			ObservableCollection<bool> _VisibilityColumns = new ObservableCollection<bool>();

			for (int i = 0; i < 12; i++)
			{
				_VisibilityColumns.Add(false);
			}

			VisibilityColumns = _VisibilityColumns;
		}
		public DgvAnnualCustomerProfitViewModel(bool Permission_Excel, BaseReportViewModel ViewModelFather, FilterReport Filter, List<AnualCustomer> OriginList, double SalesAmount) : base(Filter, "Cliente Anual")
		{
			this.Permission_Excel = Permission_Excel;

			ObservableCollection<bool> _VisibilityColumns = new ObservableCollection<bool>();

			for (int i = 0; i < 12; i++)
			{
				_VisibilityColumns.Add(false);
			}

			VisibilityColumns = _VisibilityColumns;
			this.Filter = Filter;
			// The view model registers itself as the parent's selected view model before loading
			// the data, so the parent shows this grid.
			ViewModelFather.SelectedViewModel = this;
			this.ViewModelFather = ViewModelFather;
			LoadData8020(OriginList, SalesAmount);
		}
		public DgvAnnualCustomerProfitViewModel(bool Permission_Excel, AnnualCustomerProfitViewModel ViewModelFather) : this()
		{
			this.Permission_Excel = Permission_Excel;
			ViewModelFather.SelectedViewModel = this;
			this.ViewModelFather = ViewModelFather;
		}
		public DgvAnnualCustomerProfitViewModel(bool Permission_Excel, BaseReportViewModel ViewModelFather) : this()
		{
			this.Permission_Excel = Permission_Excel;
			ViewModelFather.SelectedViewModel = this;
			this.ViewModelFather = ViewModelFather;
		}
		#endregion
		#region Methods
		#region Excel
		#region Creator Excel by genaric type
		#region Method for call
		/// <summary>
		/// Builds the workbook with the title header, a column header row at row 7 and data from
		/// row 8, then saves it to filename and quits Excel.
		/// </summary>
		protected override void CreateExcel(string filename, FilterReport filter, Tablero_Comercial.Entities.Domain.Export export, List<DocumentMovent> list)
		{
			// Folding sets month flags but never clears them, so a month flagged by an earlier
			// load stays in the export.
			List<AnualCustomer> _list = GetList_CompressedMonthsInRow(list);
			ModeReportGeneration ModeExport = export.ModeReport;
			int FirstColumn;
			string InitialCode;
			string FinalCode;
			BaseReportViewModel basereport = AsignBaseReport();
			int RowTotal, column1, column3, colummtotalOperations, finalRowOffset;

			bool PrintRowTotal, PrintColumnTotal, PrintRowSubTotal, EnableFilter;
			int initalRow;

			object[,] array;

			int[] arrayColumsLastAmount1 = new int[12];
			uint FirstColumnRange = 1;
			uint LastColumnRange = 1;
			float IndexWidthColumn = 1;
			app = new Microsoft.Office.Interop.Excel.Application();
			// Crear nueva plantilla para escribir sobre ella.
			wb = app.Workbooks.Add(Type.Missing);

			// Obtener el worksheet deseaado
			ws = wb.Worksheets[1];
			using (var wrapperApp = new ComWrapper<Microsoft.Office.Interop.Excel.Application>(app))
			using (var wrapperWb = new ComWrapper<Microsoft.Office.Interop.Excel.Workbook>(wb))
			using (var wrapperCol = new ComWrapper<Microsoft.Office.Interop.Excel.Worksheets>(wb))
			{

				// An empty final code drops its label from the description, while an empty initial
				// code leaves only the label.
				InitialCode = string.IsNullOrEmpty(filter.InitialCode) ? "" : filter.InitialCode;
				FinalCode = string.IsNullOrEmpty(filter.FinalCode) ? "" : $"Cliente Final: {filter.FinalCode}";
				int indexTemporalColumn;
				#region ParamsHeaderExportWorksheet
				ParamsHeaderExportWorksheet paramsHeaderExportWorksheet = new ParamsHeaderExportWorksheet()
				{
					Workbook = wb,
					Worksheet = ws,
					FirstColumn = 1,
					LastColumn = 10,
					SystemName = RuntimeEnvironment.SystemName,
					SystemVersion = RuntimeEnvironment.Version,
					DTGeneration = DateTime.Now,
					Company = Settings.Default.CompanyName,
					ExportTitle = "Utilidad por Cliente anual Reporte Resumido",
					DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
					DescriptionLabel2 = $"Documento Modelo: {filter.ModelName} Cliente Inicial: {InitialCode} {FinalCode}"
				};
				Headers.HeaderExportWorksheetBy(paramsHeaderExportWorksheet);
				#endregion
				#region ParamsHeaderColumnsWorksheet
				LinkedList<object> headers = new LinkedList<object>();
				headers.AddLast("#");
				headers.AddLast("Código");
				headers.AddLast("Razón Social");
				// Counts the three fixed columns, so indexTemporalColumn now holds the last
				// 1-based column used.
				indexTemporalColumn = 3;

				FirstColumnRange = (uint)(indexTemporalColumn + 1);
				for (int i = 0; i < VisibilityColumns.Count; i++)
				{
					if (VisibilityColumns[i])
					{
						// The current year is used only so that the MMM format gives the month's
						// short name.
						DateTime date = new DateTime(DateTime.Now.Year, i + 1, 1);

						indexTemporalColumn++;
						headers.AddLast($"Importe Ventas ({date:MMM})");
						// Keeps the 0-based array index of the month's sales column; discount and
						// the optional cost, utility and margin follow at +1 to +4.
						arrayColumsLastAmount1[i] = indexTemporalColumn - 1;

						indexTemporalColumn++;
						headers.AddLast($"Descuento ({date:MMM})");
						if (RuntimeEnvironment.SalesUtilityAccess)
						{
							indexTemporalColumn++;
							headers.AddLast($"Importe de costo ({date:MMM})");

							indexTemporalColumn++;
							headers.AddLast($"Utilidad ({date:MMM})");

							indexTemporalColumn++;
							headers.AddLast($"Margen ({date:MMM})");
						}
					}
				}

				// Example with January as the only visible month and access on: January uses
				// columns 4 to 8, sales total is 9 (column1), discount 10, cost 11, utility 12
				// (colummtotalOperations), margin 13 (column3 and RowTotal). Without access,
				// January uses 4 and 5 and the totals use 6 to 10.
				indexTemporalColumn++;
				headers.AddLast($"Importe Ventas (Total)");
				column1 = indexTemporalColumn;

				indexTemporalColumn++;
				headers.AddLast($"Descuento (Total)");

				// The total cost, utility and margin columns are written whether or not
				// SalesUtilityAccess is granted; only the month columns depend on it.
				indexTemporalColumn++;
				headers.AddLast($"Importe de costo (Total)");

				indexTemporalColumn++;
				headers.AddLast($"Utilidad (Total)");
				colummtotalOperations = indexTemporalColumn;

				indexTemporalColumn++;
				headers.AddLast($"Margen (Total)");
				column3 = indexTemporalColumn;
				RowTotal = indexTemporalColumn;
				LastColumnRange = (uint)RowTotal;


				ParamsHeaderColumnsWorksheet paramsHeaderColumnsWorksheet = new ParamsHeaderColumnsWorksheet
				{
					Workbook = wb,
					Worksheet = ws,
					ColumnHeaders = headers.ToArray(),
					Row = 7,
					LeftColumn = 1,
					IsWithAutoFilter = true,
					InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
					FontColor = RuntimeEnvironment.FontColorHeaders
				};
				Headers.HeaderColumnsWorksheetBy(paramsHeaderColumnsWorksheet);
				#endregion
				finalRowOffset = 0;
				initalRow = 8;
				PrintRowTotal = true;
				PrintColumnTotal = true;
				PrintRowSubTotal = false;
				EnableFilter = true;
				FirstColumn = 3;
				// Rows are sized by the movement count, which is never below the number of
				// customer rows; only the first finalRowOffset rows are filled and passed to
				// FillExcel.
				array = new object[list.Count, RowTotal];

				ActionModeFormulaExcel FormulaMode = ActionModeFormulaExcel.FormulaWithSimpleSubtotal;
				basereport.VisibilityProgress = Visibility.Visible;

				foreach (AnualCustomer doc in _list)
				{
					// On cancellation the loop stops, but the rows already written are still
					// filled and saved.
					if (CancelTokenGlobal.Token.IsCancellationRequested)
					{
						break;
					}
					array[finalRowOffset, 0] = $"{doc.Number}";
					array[finalRowOffset, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(doc.Code);
					array[finalRowOffset, 2] = (doc.Name ?? "");
					#region Llenado de Arreglo Datos por Mes
					indexTemporalColumn = 2;
					for (int i = 0; i < VisibilityColumns.Count; i++)
					{
						// A month that is visible for the sheet but has no amount for this
						// customer leaves its cells null.
						if (VisibilityColumns[i] && doc.Amounts[i] != null)
						{

							array[finalRowOffset, arrayColumsLastAmount1[i]] = $"{doc.Amounts[i].SalesAmount}";
							indexTemporalColumn++;
							array[finalRowOffset, arrayColumsLastAmount1[i] + 1] = $"{doc.Amounts[i].Discount}";
							if (RuntimeEnvironment.SalesUtilityAccess)
							{
								indexTemporalColumn++;
								array[finalRowOffset, arrayColumsLastAmount1[i] + 2] = $"{doc.Amounts[i].AmountCost}";
								indexTemporalColumn++;
								array[finalRowOffset, arrayColumsLastAmount1[i] + 3] = $"{doc.Amounts[i].Utility}";
								indexTemporalColumn++;
								array[finalRowOffset, arrayColumsLastAmount1[i] + 4] = $"{doc.Amounts[i].Margin}";
							}
						}
					}
					#endregion

					indexTemporalColumn++;
					// The 1-based columns from the header loop are turned into 0-based array
					// indexes here: sales total at column1 - 1, and cost and utility two and one
					// before colummtotalOperations.
					array[finalRowOffset, column1 - 1] = $"{doc.SalesAmount}";

					indexTemporalColumn++;
					array[finalRowOffset, column1] = $"{doc.Discount}";

					indexTemporalColumn++;
					array[finalRowOffset, colummtotalOperations - 2] = $"{doc.AmountCost}";

					indexTemporalColumn++;
					array[finalRowOffset, colummtotalOperations - 1] = $"{doc.Utility}";

					indexTemporalColumn++;
					array[finalRowOffset, column3 - 1] = $"{doc.Margin}";

					finalRowOffset++;
					basereport.SetValueProgressNonConcurrent(finalRowOffset, _list.Count);
				}

				basereport.VisibilityProgress = Visibility.Hidden;

				FillExcel(RowTotal, column1, colummtotalOperations, column3, initalRow, array, finalRowOffset, PrintRowTotal, PrintColumnTotal, PrintRowSubTotal, false, false, 0, 0, FormulaMode, EnableFilter, FirstColumn);

				try
				{
					// Fits the header row, initalRow - 1, without line splits, then widens every
					// column from the first month column to the last total column.
					WorksheetHelper.WorksheetAutoFitNoLineSplitRow(ws, (uint)(initalRow - 1));
					ColumnsHelper.IncrementColumnWidthByRange(ws, FirstColumnRange, LastColumnRange, IndexWidthColumn);
					InstanceHelper.SaveWorkbookAndQuitApplication(app, wb, filename);
				}
				catch (System.Exception)
				{
					// A failed save closes the workbook unsaved and quits Excel before rethrowing.
					try { wb.Close(false); app.Quit(); } catch (System.Exception) { }
					throw;
				}
			}
		}
		#endregion
		#endregion
		#endregion
		protected override void ExecuteClickDgvDocument(object obj)
		{
			// Only an annual profit parent opens details; when the parent is a
			// BaseReportViewModel, as in the 80/20 view, a click does nothing.
			if (ViewModelFather is AnnualCustomerProfitViewModel)
			{
				//we assign new object filter so that we dont modify the parent form filter. We assig DgvUtilityCurrent.Id
				FilterReport _Filter = (FilterReport)Filter.Clone();
				_Filter.IdAgentCustumer = DgvUtilityCurrent.Id;

				//Search Window parent for dialog box
				Window owner = null;
				// The first open MainView becomes the dialog owner; if none is open, the owner
				// stays null.
				foreach (Window _Window in Application.Current.Windows)
				{
					if (_Window is MainView)
					{
						owner = _Window;
						break;
					}
				}

				DetailsOperationsView DetailsOperationsView = new DetailsOperationsView(owner, Permission_Excel, _Filter, ByWay.Customer);
				DetailsOperationsView.ShowDialog();
			}
		}
		internal override async Task LoadDgvWithFilter()
		{
			#region Visibility Columns Dgv
			// Resets all twelve month flags, so folding the new data flags only the months it
			// contains.
			ObservableCollection<bool> _VisibilityColumns = new ObservableCollection<bool>();

			for (int i = 0; i < 12; i++)
			{
				_VisibilityColumns.Add(false);
			}

			VisibilityColumns = _VisibilityColumns;

			// Sort member paths of the total and per-month cost, utility and margin columns, which
			// are collapsed when SalesUtilityAccess is missing.
			List<string> listColumnsReserve = new List<string>() { "AmountCost", "Utility", "Margin" };
			for (int i = 0; i < 12; i++)
			{
				listColumnsReserve.Add($"Amounts[{i}].AmountCost");
				listColumnsReserve.Add($"Amounts[{i}].Utility");
				listColumnsReserve.Add($"Amounts[{i}].Margin");
			}
			#endregion

			// A fresh token source for each load, which CreateExcel later checks to stop filling
			// rows.
			CancelTokenGlobal = new CancellationTokenSource();
			List<DocumentMovent> documentMovents = (await DataWithFilterAsync(Filter, ModeReportGeneration.summarized, ByWay.CustomerAnnual, true));
			// A null result gives an empty list, so DgvUtilityCurrent becomes null and the totals
			// are computed over no rows.
			DgvUtilityList = documentMovents != null ? GetList_CompressedMonthsInRow(documentMovents) : new List<AnualCustomer>();

			DgvUtilityCurrent = DgvUtilityList.FirstOrDefault();

			#region visibility column
			if (!RuntimeEnvironment.SalesUtilityAccess)
			{
				foreach (DataGridColumn Coluna in Dgv.Columns)
				{
					if (listColumnsReserve.Contains(Coluna.SortMemberPath))
					{
						Coluna.Visibility = Visibility.Collapsed;
					}
				}
			}
			#endregion

			CalculateTotals(AsignBaseReport(), DgvUtilityList.Select(Customer => (Amount)Customer));
		}
		#region Extraordinaries methods
		/// <summary>
		/// Merges only consecutive movements with the same customer id, so the input must come
		/// grouped by customer; a customer that shows up again after another one gets a second row
		/// with its own number.
		/// </summary>
		private List<AnualCustomer> GetList_CompressedMonthsInRow(List<DocumentMovent> documentMovents)
		{
			int number = 0;
			List<AnualCustomer> ListOut = new List<AnualCustomer>();
			int index = -1;

			documentMovents.ForEach(item =>
			{
				#region Search index by id customer
				// Only the last output row is checked, which keeps the search constant per
				// movement.
				if (ListOut.Count > 0)
				{
					if (ListOut[ListOut.Count - 1].Id == item.IdCustumer)
					{
						index = ListOut.Count - 1;
					}
					else
					{
						index = -1;
					}
				}

				// Flags the month of every movement, including the first movement of each
				// customer.
				VisibilityColumns[item.Date.Month - 1] = true;
				#endregion
				if (index == -1)
				{
					AnualCustomer anualCustomer = item.ToAnualCustomer();
					// Rows are numbered from 1 in the order customers first appear.
					anualCustomer.Number = ++number;
					ListOut.Add(anualCustomer);
				}
				else
				{
					// A second movement in the same month replaces that month's amount, while the
					// yearly totals below still add it.
					ListOut[index].Amounts[item.Date.Month - 1] = item.ToAmount();
					ListOut[index].SalesAmountHidden += item.SalesAmountHidden;
					ListOut[index].SalesAmountHidden = Math.Round(ListOut[index].SalesAmountHidden, 4);

					ListOut[index].DiscountHidden += item.DiscountHidden;
					ListOut[index].DiscountHidden = Math.Round(ListOut[index].DiscountHidden, 4);

					ListOut[index].AmountCostHidden += item.AmountCostHidden;
					ListOut[index].AmountCostHidden = Math.Round(ListOut[index].AmountCostHidden, 4);

					// Example: sales 100, discount 10, cost 60 gives utility 100 - 10 - 60 = 30
					// and margin 30 / 90 = 0.3333 after rounding to four places.
					ListOut[index].UtilityHidden = ListOut[index].SalesAmountHidden - ListOut[index].DiscountHidden - ListOut[index].AmountCostHidden;
					ListOut[index].UtilityHidden = Math.Round(ListOut[index].UtilityHidden, 4);
					ListOut[index].Utility = ListOut[index].UtilityHidden;

					// Net sales of zero give a margin of 0 instead of a division by zero.
					ListOut[index].MarginHidden = (ListOut[index].SalesAmountHidden - ListOut[index].DiscountHidden) != 0 ? ListOut[index].UtilityHidden / (ListOut[index].SalesAmountHidden - ListOut[index].DiscountHidden) : 0;
					ListOut[index].MarginHidden = Math.Round(ListOut[index].MarginHidden, 4);
					ListOut[index].Margin = ListOut[index].MarginHidden;

					ListOut[index].SalesAmount = ListOut[index].SalesAmountHidden;
					ListOut[index].Discount = ListOut[index].DiscountHidden;
					ListOut[index].AmountCost = ListOut[index].AmountCostHidden;
				}
			});
			return ListOut;
		}
		#endregion
		#endregion
	}
}
