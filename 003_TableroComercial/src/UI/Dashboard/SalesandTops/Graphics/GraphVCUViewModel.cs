/*
 * Turns raw document movements into per-day or per-month totals and draws them as LiveCharts line
 * series, optionally next to a second year. UpdateDataGraph must run first: it stores the primary
 * and compare filters and fills the two processed lists through ProcessingData on a worker thread.
 * UpdateMaskGraph then reads those lists and filters to rebuild both the displayed series and a
 * parallel export collection, and it records the presentation mode that GetTablePdfForExport later
 * uses to pick table columns. Clicking a point opens the documents behind it using the stored
 * filters, and ExchangerVCU hides or restores a series by moving its values into and out of a side
 * collection.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Definitions.Series;
using LiveCharts.Wpf;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Interfaces;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Documents.DocumentsInDate;
using Tablero_Comercial.UI.Dashboard.SalesandTops;
using Tablero_Comercial.UI.Main;

#nullable enable
namespace Tablero_Comercial.UI.Dashboard.SalesandTops.Graphics;

/// <summary>
/// All bound properties below raise change notification through OnPropertyChanged, and several are
/// assigned from worker threads inside Task.Run.
/// </summary>
internal class GraphVCUViewModel : ViewModelBase, IGraphLoadAndExportExternal<CartesianChart, GraphVCU_View>
{
	/// <summary>
	/// Line colours keyed by year slot and measure: EJ1 keys colour the primary period's series and
	/// EJ2 keys the compare period's. Every lookup falls back to black when a key is missing.
	/// </summary>
	private readonly Dictionary<string, Color> ColorsStroke = new Dictionary<string, Color>
	{
		{
			"EJ1_Venta",
			(Color)ColorConverter.ConvertFromString("#136ae6")
		},
		{
			"EJ1_Utilidad",
			(Color)ColorConverter.ConvertFromString("#3f8d58")
		},
		{
			"EJ1_Costo",
			(Color)ColorConverter.ConvertFromString("#ed4985")
		},
		{
			"EJ2_Venta",
			(Color)ColorConverter.ConvertFromString("#0bbad4")
		},
		{
			"EJ2_Utilidad",
			(Color)ColorConverter.ConvertFromString("#83d041")
		},
		{
			"EJ2_Costo",
			(Color)ColorConverter.ConvertFromString("#ff9700")
		}
	};

	/// <summary>
	/// Written by UpdateMaskGraph and read by GetTablePdfForExport, so the PDF columns follow the
	/// mode of the last redraw.
	/// </summary>
	private ModePresentation ModePresentation;

	/// <summary>
	/// Null when no comparison year is shown. ExecuteOnDataClickCommand uses it to decide which
	/// filter a clicked point belongs to.
	/// </summary>
	private FilterReport? CompareFilter;

	/// <summary>
	/// Y-axis label formatter. It is set to two-decimal currency for amounts and to a plain
	/// number for units.
	/// </summary>
	private Func<double, string>? _Formatter;

	/// <summary>
	/// Turns red when any plotted value of the current mode is negative. Otherwise it is black.
	/// </summary>
	private Brush _Foreground_Y_VCU = Brushes.Black;

	private Func<double, string>? _FormatterVCU_X;

	private SeriesCollection? _seriesCollectionView;

	/// <summary>
	/// Holds the values of series hidden by ExchangerVCU, matched to the visible series by title.
	/// UpdateMaskGraph replaces it with an empty collection, so hidden state does not survive a
	/// redraw.
	/// </summary>
	private SeriesCollection _seriesCollectionViewExchanger = null!;

	private bool _IsIndeterminate;

	private double _ValueProgress;

	/// <summary>
	/// Replaced by UpdateDataGraph and read later by UpdateMaskGraph, the click handler and the PDF
	/// export. These readers dereference it without a null check.
	/// </summary>
	private FilterReport? PrimaryFilter = new FilterReport();

	/// <summary>
	/// Assigned through ProcessingData's out parameter: one entry per day or month of the period,
	/// with gaps filled, so each entry sits on its own X position.
	/// </summary>
	private List<DocumentsInDate>? ListOfProcessedDataPrimary = new List<DocumentsInDate>();

	/// <summary>
	/// Null when no compare bag or filter is given, because ProcessingData assigns null in that
	/// case.
	/// </summary>
	private List<DocumentsInDate>? ListOfProcessedDataCompare = new List<DocumentsInDate>();

	private string _titleGraph = "Ventas/Costo/Utilidad";

	/// <summary>
	/// Leftmost X value: 1 in day mode, or the starting month number in month mode.
	/// </summary>
	private double _MinValueVCU_X = 1.0;

	private string _TitleAxisY = "";

	private Visibility _VisibilityProgress = Visibility.Collapsed;

	private string _DescriptionLabelProgress = string.Empty;

	/// <summary>
	/// Copied from PrimaryFilter in UpdateMaskGraph. The sales mappers read it each time they
	/// compute a Y value.
	/// </summary>
	public bool IsIncludeDiscount { get; set; }

	/// <summary>
	/// Set from the view. GetChart returns its chart, or null while it is unset.
	/// </summary>
	public GraphVCU_View? ViewTeam { get; set; }

	public Func<double, string>? Formatter
	{
		get
		{
			return _Formatter;
		}
		set
		{
			_Formatter = value;
			OnPropertyChanged("Formatter");
		}
	}

	public Brush? Foreground_Y_VCU
	{
		get
		{
			return _Foreground_Y_VCU;
		}
		set
		{
			_Foreground_Y_VCU = value;
			OnPropertyChanged("Foreground_Y_VCU");
		}
	}

	public string? TitleGraph
	{
		get
		{
			return _titleGraph;
		}
		set
		{
			_titleGraph = value;
			OnPropertyChanged("TitleGraph");
		}
	}

	public double MinValueVCU_X
	{
		get
		{
			return _MinValueVCU_X;
		}
		set
		{
			_MinValueVCU_X = value;
			OnPropertyChanged("MinValueVCU_X");
		}
	}

	public string? TitleAxisY
	{
		get
		{
			return _TitleAxisY;
		}
		set
		{
			_TitleAxisY = value;
			OnPropertyChanged("TitleAxisY");
		}
	}

	public Func<double, string> FormatterVCU_X
	{
		get
		{
			return _FormatterVCU_X;
		}
		set
		{
			_FormatterVCU_X = value;
			OnPropertyChanged("FormatterVCU_X");
		}
	}

	public SeriesCollection? SeriesCollectionView
	{
		get
		{
			return _seriesCollectionView;
		}
		set
		{
			_seriesCollectionView = value;
			OnPropertyChanged("SeriesCollectionView");
		}
	}

	/// <summary>
	/// A second set of series built with its own mapper instances and handed to the PDF table
	/// generator. ExchangerVCU never changes it, so a series hidden on screen still appears in the
	/// export.
	/// </summary>
	public SeriesCollection? SeriesCollectionExport { get; set; }

	public Visibility VisibilityProgress
	{
		get
		{
			return _VisibilityProgress;
		}
		set
		{
			_VisibilityProgress = value;
			OnPropertyChanged("VisibilityProgress");
		}
	}

	public bool IsIndeterminate
	{
		get
		{
			return _IsIndeterminate;
		}
		set
		{
			_IsIndeterminate = value;
			OnPropertyChanged("IsIndeterminate");
		}
	}

	/// <summary>
	/// A fraction from 0 to 1 written by SetValueProgress. It is reset to 0 before and after data
	/// processing.
	/// </summary>
	public double ValueProgress
	{
		get
		{
			return _ValueProgress;
		}
		set
		{
			_ValueProgress = value;
			OnPropertyChanged("ValueProgress");
		}
	}

	public string? DescriptionLabelProgress
	{
		get
		{
			return _DescriptionLabelProgress;
		}
		set
		{
			_DescriptionLabelProgress = value;
			OnPropertyChanged("DescriptionLabelProgress");
		}
	}

	public ICommand? OnDataClickCommand { get; protected set; }

	public GraphVCUViewModel()
	{
		// Point clicks run ExecuteOnDataClickCommand only while CanOnDataClickCommand allows it.
		OnDataClickCommand = new RelayCommand<ChartPoint>(ExecuteOnDataClickCommand, CanOnDataClickCommand);
	}

	/// <summary>
	/// Enabled only when the sales-and-tops authorization object exists and its Graph flag is true.
	/// A null authorization disables clicks.
	/// </summary>
	private bool CanOnDataClickCommand(ChartPoint? obj)
	{
		return Authorization.A_Dash_SalesAndTops?.Graph == true;
	}

	/// <summary>
	/// Builds a filter that covers just the clicked point's day or month and opens the documents
	/// dialog for it.
	/// </summary>
	private void ExecuteOnDataClickCommand(ChartPoint chartPoint)
	{
		// Every series is bound to ChartValues<DocumentsInDate>, so the point's Instance is the
		// aggregated record for that day or month.
		DocumentsInDate documentsInDate = chartPoint.Instance as DocumentsInDate;
		FilterReport filterReport;
		// With a comparison active, the point's year selects the filter. If both years are equal,
		// the primary filter wins, and a year matching neither opens nothing.
		if (CompareFilter != null)
		{
			if (documentsInDate.Date.Year == PrimaryFilter.InitialDate.Year)
			{
				// The filter is cloned so that narrowing the dates below leaves the stored filter
				// intact for later redraws and exports.
				filterReport = (FilterReport)PrimaryFilter.Clone();
			}
			else if (documentsInDate.Date.Year == CompareFilter.InitialDate.Year)
			{
				filterReport = (FilterReport)CompareFilter.Clone();
			}
			else
			{
				return;
			}
		}
		else
		{
			filterReport = (FilterReport)PrimaryFilter.Clone();
		}
		// Same granularity rule as ProcessingData. A single-month period means the point is a day,
		// so the range becomes that one day; otherwise the point is a month and the whole month is
		// used.
		if (filterReport.InitialDate.Month == filterReport.FinalDate.Month)
		{
			filterReport.InitialDate = documentsInDate.Date;
			filterReport.FinalDate = documentsInDate.Date;
		}
		else
		{
			filterReport.InitialDate = new DateTime(documentsInDate.Date.Year, documentsInDate.Date.Month, 1);
			// Start at day 1 of the point's month, add one month, then step back one day. For
			// month 2 of a non-leap year this ends on day 28.
			filterReport.FinalDate = new DateTime(documentsInDate.Date.Year, documentsInDate.Date.Month, 1).AddMonths(1).AddDays(-1.0);
		}
		// Switches the report to the document-by-date view that DocumentsInDateView shows.
		filterReport.TypeReportValue = TypeReport.DocumentUtilityDate;
		Window? window = null;
		// Looks for the open MainView to pass as the dialog's owner. The owner stays null if no
		// MainView is open.
		foreach (Window window2 in Application.Current.Windows)
		{
			if (window2 is MainView)
			{
				window = window2;
				break;
			}
		}
		// Shown modally. The Excel flag comes from the same authorization object as the click
		// permission.
		new DocumentsInDateView(window, Authorization.A_Dash_SalesAndTops?.Excel == true, filterReport)?.ShowDialog();
	}

	/// <summary>
	/// Aggregates one bag of movements into a complete, gap-filled list of per-day or per-month
	/// totals and assigns it to ListOfProcessed. A null filter or bag yields null, which is how the
	/// compare list is cleared when no comparison is requested.
	/// </summary>
	private void ProcessingData(FilterReport? filter, ConcurrentBag<DocumentMovent>? Bag, out List<DocumentsInDate>? ListOfProcessed, CancellationTokenSource? tokenSource, ref int count, int maxCount)
	{
		if (filter == null || Bag == null)
		{
			ListOfProcessed = null;
			return;
		}
		if (!IsIndeterminate)
		{
			IsIndeterminate = true;
		}
		// A local running counter used for progress against maxCount, the combined size of both
		// bags.
		int CurrentCount = count;
		ModeCompress modeCompress;
		Func<DocumentMovent, int> keySelector;
		Func<DocumentMovent?, int, DateTime> mapperDateCompress;
		// Only month numbers are compared. Equal months group by day of month; anything else
		// groups by month number.
		if (filter.InitialDate.Month == filter.FinalDate.Month)
		{
			modeCompress = ModeCompress.Day;
			keySelector = (DocumentMovent DocMov) => DocMov.Date.Day;
			// Rebuilds the bucket date from the group key plus the first item's year and month. A
			// null item gives default(DateTime).
			mapperDateCompress = (DocumentMovent? docMov, int key) => (docMov == null) ? default(DateTime) : new DateTime(docMov.Date.Year, docMov.Date.Month, key);
		}
		else
		{
			modeCompress = ModeCompress.Month;
			keySelector = (DocumentMovent DocMov) => DocMov.Date.Month;
			mapperDateCompress = (DocumentMovent? docMov, int key) => (docMov == null) ? default(DateTime) : new DateTime(docMov.Date.Year, key, 1);
		}
		UseMovementRecordsProcessor movementRecordsProcessor = new UseMovementRecordsProcessor();
		// The bag is copied into a new ConcurrentBag before querying. PLINQ with a degree of one
		// runs the pipeline on a single worker. The token lets cancellation end the query with an
		// exception that UpdateDataGraph's catch absorbs; without a token source, a fresh token
		// that is never cancelled is used.
		List<IGrouping<int, DocumentMovent>>? list = new ConcurrentBag<DocumentMovent>(Bag).AsParallel()
			.WithDegreeOfParallelism(1)
			.WithCancellation(tokenSource?.Token ?? new CancellationTokenSource().Token)
			.Select(delegate(DocumentMovent item)
			{
				// The currency adjustment and transform run on the clone, not on the bag's own
				// item.
				DocumentMovent documentMovent = (DocumentMovent)item.Clone();
				documentMovent?.AjustInCurrencyIfRequire();
				// Transformed in summarized mode by document. Items the processor returns as null
				// are dropped by the Where below, so they count toward neither totals nor
				// progress.
				return movementRecordsProcessor.TransformItemByWay(filter ?? new FilterReport
				{
					ModelDocument = "3,4,5,6"
				}, documentMovent, ModeReportGeneration.summarized, ByWay.Document);
			})
			.Where((DocumentMovent item) => item != null)
			.GroupBy(keySelector)
			.ToList();
		// Progress switches from indeterminate to a measured bar once at least one group exists.
		if (IsIndeterminate && list != null && list.Any())
		{
			IsIndeterminate = false;
		}
		List<DocumentsInDate>? source = list?.Select(delegate(IGrouping<int, DocumentMovent> itemGroup)
		{
			// Sums the five measures of every movement in the group. Each folded item also
			// advances the counter and pushes progress.
			var seed = itemGroup.Aggregate(new
			{
				UnitsHidden = 0.0,
				SalesAmountHidden = 0.0,
				DiscountHidden = 0.0,
				AmountCostHidden = 0.0,
				UtilityHidden = 0.0
			}, (acc, x) =>
			{
				CurrentCount++;
				// Dispatcher.Invoke waits for the UI thread at Render priority, so the bar
				// advances item by item. SetValueProgress finishes synchronously, so the returned
				// task is already complete.
				Application.Current.Dispatcher.Invoke(async () => await SetValueProgress(CurrentCount, maxCount), DispatcherPriority.Render);
				return new
				{
					UnitsHidden = acc.UnitsHidden + x.UnitsHidden,
					SalesAmountHidden = acc.SalesAmountHidden + x.SalesAmountHidden,
					DiscountHidden = acc.DiscountHidden + x.DiscountHidden,
					AmountCostHidden = acc.AmountCostHidden + x.AmountCostHidden,
					UtilityHidden = acc.UtilityHidden + x.UtilityHidden
				};
			});
			// Margin is utility over net sales. For example, sales 1000, discount 100 and utility
			// 270 give 270 / 900 = 0.3; a zero net sales gives 0 instead of dividing.
			double margin = ((seed.SalesAmountHidden - seed.DiscountHidden != 0.0) ? (seed.UtilityHidden / (seed.SalesAmountHidden - seed.DiscountHidden)) : 0.0);
			return new DocumentsInDate
			{
				Id = itemGroup.Key,
				Date = mapperDateCompress(itemGroup.FirstOrDefault(), itemGroup.Key),
				Units = seed.UnitsHidden,
				SalesAmount = seed.SalesAmountHidden,
				Discount = seed.DiscountHidden,
				AmountCost = seed.AmountCostHidden,
				Utility = seed.UtilityHidden,
				Margin = margin
			};
		}).ToList();
		// These diagnostic calls on the processor receive the raw, untransformed bag after
		// aggregation is done.
		movementRecordsProcessor.ShowDifferentCaseAnalyzer(Bag.ToList());
		movementRecordsProcessor.ShowErrorCases();
		movementRecordsProcessor.ShowNoControlCases();
		count = CurrentCount;
		ListOfProcessed = new List<DocumentsInDate>();
		// Day mode emits one entry for every day from 1 through FinalDate.Day. With data only on
		// days 3 and 10 of a 30-day period, the list holds 30 entries, 28 of them date-only
		// placeholders.
		if (modeCompress == ModeCompress.Day)
		{
			for (int i = 1; i <= filter.FinalDate.Day; i++)
			{
				// Takes the first aggregated record whose day matches. Grouping by day makes at
				// most one exist.
				DocumentsInDate? documentsInDate2 = source?.Where((DocumentsInDate x) => x.Date.Day == i).ToList()?.FirstOrDefault();
				if (documentsInDate2 != null)
				{
					ListOfProcessed.Add(documentsInDate2);
					continue;
				}
				// Placeholder dates use FinalDate's year and month, so the line keeps a point at
				// every X position.
				ListOfProcessed.Add(new DocumentsInDate
				{
					Date = new DateTime(filter.FinalDate.Year, filter.FinalDate.Month, i)
				});
			}
			return;
		}
		if (modeCompress != ModeCompress.Month)
		{
			return;
		}
		// Month mode emits one entry per month from the initial to the final month number. For
		// example, months 3 through 6 give 4 entries, with placeholders dated day 1 in
		// InitialDate's year.
		for (int j = filter.InitialDate.Month; j <= filter.FinalDate.Month; j++)
		{
			DocumentsInDate? documentsInDate3 = source?.Where((DocumentsInDate x) => x.Date.Month == j).ToList()?.FirstOrDefault();
			if (documentsInDate3 != null)
			{
				ListOfProcessed.Add(documentsInDate3);
				continue;
			}
			ListOfProcessed.Add(new DocumentsInDate
			{
				Date = new DateTime(filter.InitialDate.Year, j, 1)
			});
		}
	}

	/// <summary>
	/// Stores the filters first, because UpdateMaskGraph, the click handler and the PDF export all
	/// read these fields later. It then aggregates both bags off the UI thread.
	/// </summary>
	internal async Task UpdateDataGraph(CancellationTokenSource? tokenSource, FilterReport? PrimaryFilter, ConcurrentBag<DocumentMovent>? primaryBag, FilterReport? CompareFilter = null, ConcurrentBag<DocumentMovent>? compareBag = null)
	{
		this.PrimaryFilter = PrimaryFilter;
		this.CompareFilter = CompareFilter;
		ValueProgress = 0.0;
		if (!IsIndeterminate)
		{
			IsIndeterminate = true;
		}
		VisibilityProgress = Visibility.Visible;
		DescriptionLabelProgress = "Procesando Datos";
		await Task.Run(delegate
		{
			int count = 0;
			// The total of both bag sizes is the progress denominator, so the two passes share one
			// 0-to-1 scale.
			int num = 0;
			num += primaryBag?.Count ?? 0;
			num += compareBag?.Count ?? 0;
			try
			{
				ProcessingData(PrimaryFilter, primaryBag, out ListOfProcessedDataPrimary, tokenSource, ref count, num);
				// Runs after the primary pass on the same worker. It assigns null when no
				// comparison is requested.
				ProcessingData(CompareFilter, compareBag, out ListOfProcessedDataCompare, tokenSource, ref count, num);
			}
			catch (Exception)
			{
				ListOfProcessedDataPrimary = new List<DocumentsInDate>();
				ListOfProcessedDataCompare = new List<DocumentsInDate>();
			}
		});
		// The progress display is always hidden and zeroed once the worker finishes, whatever its
		// outcome.
		VisibilityProgress = Visibility.Collapsed;
		IsIndeterminate = false;
		ValueProgress = 0.0;
		DescriptionLabelProgress = "";
	}

	/// <summary>
	/// Rebuilds the displayed and export series from the lists that UpdateDataGraph produced, so it
	/// must run after it.
	/// </summary>
	internal async Task UpdateMaskGraph(ModePresentation Mode)
	{
		ValueProgress = 0.0;
		IsIndeterminate = true;
		VisibilityProgress = Visibility.Visible;
		DescriptionLabelProgress = "Actualizando definición de series";
		IsIncludeDiscount = PrimaryFilter?.IsItIncludeDiscounts ?? false;
		ModePresentation = Mode;
		// Keeps the existing collection instance when there is one and only empties it, so the
		// chart stays bound to the same object.
		if (SeriesCollectionView == null)
		{
			SeriesCollectionView = new SeriesCollection();
		}
		else
		{
			SeriesCollectionView.Clear();
		}
		// Hidden-series storage and the export collection start fresh on every redraw.
		_seriesCollectionViewExchanger = new SeriesCollection();
		SeriesCollectionExport = new SeriesCollection();
		bool EvaluateNegative = false;
		await Task.Run(async delegate
		{
			// Granularity is recomputed with the same month-number rule, so mappers and axes match
			// the shape of the processed lists.
			ModeCompress modeCompress = ((PrimaryFilter.InitialDate.Month == PrimaryFilter.FinalDate.Month) ? ModeCompress.Day : ModeCompress.Month);
			switch (Mode)
			{
			// Covers every mode except Units: sales, cost and profit amounts.
			default:
			{
				Formatter = (double value) => value.ToString("C2");
				CartesianMapper<DocumentsInDate> mapperSales;
				CartesianMapper<DocumentsInDate> mapperSalesClone;
				CartesianMapper<DocumentsInDate> mapperCost;
				CartesianMapper<DocumentsInDate> mapperCostClone;
				CartesianMapper<DocumentsInDate> mapperUtility;
				CartesianMapper<DocumentsInDate> mapperUtilityClone;
				Func<DocumentsInDate, string> FormaterInstanceDate;
				switch (modeCompress)
				{
				default:
				{
					// In day mode, X is the day of month. When discounts are included, Y is sales
					// minus discount; for example, sales 500 and discount 50 plot as 450.
					mapperSales = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Day).Y((DocumentsInDate value, int index) => IsIncludeDiscount ? (value.SalesAmount - value.Discount) : value.SalesAmount);
					// Each mapper has a clone with identical logic, used only by the export
					// series.
					mapperSalesClone = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Day).Y((DocumentsInDate value, int index) => IsIncludeDiscount ? (value.SalesAmount - value.Discount) : value.SalesAmount);
					mapperCost = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Day).Y((DocumentsInDate value, int index) => value.AmountCost);
					mapperCostClone = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Day).Y((DocumentsInDate value, int index) => value.AmountCost);
					mapperUtility = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Day).Y((DocumentsInDate value, int index) => value.Utility);
					mapperUtilityClone = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Day).Y((DocumentsInDate value, int index) => value.Utility);
					// Point tooltips show a day-month-year date in day mode and the full month
					// name in month mode.
					FormaterInstanceDate = (DocumentsInDate instance) => instance.Date.ToString("dd/MMM/yyyy");
					FormatterVCU_X = (double value) => ((int)value).ToString("N0");
					MinValueVCU_X = 1.0;
					break;
				}
				case ModeCompress.Month:
				{
					mapperSales = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Month).Y((DocumentsInDate value, int index) => IsIncludeDiscount ? (value.SalesAmount - value.Discount) : value.SalesAmount);
					mapperSalesClone = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Month).Y((DocumentsInDate value, int index) => IsIncludeDiscount ? (value.SalesAmount - value.Discount) : value.SalesAmount);
					mapperCost = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Month).Y((DocumentsInDate value, int index) => value.AmountCost);
					mapperCostClone = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Month).Y((DocumentsInDate value, int index) => value.AmountCost);
					mapperUtility = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Month).Y((DocumentsInDate value, int index) => value.Utility);
					mapperUtilityClone = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Month).Y((DocumentsInDate value, int index) => value.Utility);
					FormaterInstanceDate = (DocumentsInDate instance) => instance.Date.ToString("MMMM");
					// In month mode, the axis value is a month number shown as an abbreviated
					// month name in the primary year. Values of 0 or below show blank.
					FormatterVCU_X = (double value) => (value > 0.0) ? string.Format("{0:MMM}", new DateTime(PrimaryFilter.InitialDate.Year, (int)value, 1)) : "";
					// The axis starts at the first month of the period instead of 1.
					MinValueVCU_X = PrimaryFilter.InitialDate.Month;
					break;
				}
				}
				// Scans both lists for any negative sales, cost or utility. The result sets the
				// Y-axis colour at the end.
				ListOfProcessedDataPrimary?.ToList()?.ForEach(delegate(DocumentsInDate x)
				{
					EvaluateNegative |= x.SalesAmount < 0.0 || x.AmountCost < 0.0 || x.Utility < 0.0;
				});
				ListOfProcessedDataCompare?.ToList()?.ForEach(delegate(DocumentsInDate x)
				{
					EvaluateNegative |= x.SalesAmount < 0.0 || x.AmountCost < 0.0 || x.Utility < 0.0;
				});
				// The series are WPF objects, so they are created on the UI thread. Awaiting the
				// call makes sure they exist before the progress display is hidden.
				await Application.Current.Dispatcher.InvokeAsync(delegate
				{
					Color value;
					SolidColorBrush stroke = ((!ColorsStroke.TryGetValue("EJ1_Venta", out value)) ? Brushes.Black : new SolidColorBrush(value));
					Color value2;
					SolidColorBrush stroke2 = ((!ColorsStroke.TryGetValue("EJ1_Costo", out value2)) ? Brushes.Black : new SolidColorBrush(value2));
					Color value3;
					SolidColorBrush stroke3 = ((!ColorsStroke.TryGetValue("EJ1_Utilidad", out value3)) ? Brushes.Black : new SolidColorBrush(value3));
					// The doubled braces leave a literal format behind. With PriceDecimals set to
					// 2, it becomes "{1} {0:C2}", so the tooltip shows the formatted date followed
					// by the amount.
					SeriesCollectionView.Add(new LineSeries(mapperSales)
					{
						Title = $"Ejercicio {PrimaryFilter.InitialDate.Year} Ventas",
						LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.PriceDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
						Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataPrimary),
						Fill = Brushes.Transparent,
						Stroke = stroke,
						PointForeground = stroke,
						StrokeThickness = 3.0,
						LineSmoothness = 0.1,
						PointGeometrySize = 11.0
					});
					SeriesCollectionExport.Add(new LineSeries(mapperSalesClone)
					{
						Title = $"Ejercicio {PrimaryFilter.InitialDate.Year} Ventas",
						LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.PriceDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
						Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataPrimary),
						Fill = Brushes.Transparent,
						Stroke = stroke,
						PointForeground = stroke,
						StrokeThickness = 3.0,
						LineSmoothness = 0.1,
						PointGeometrySize = 11.0
					});
					// Cost and profit series are added only with SalesUtilityAccess. Per year, the
					// export gets sales, then cost, then profit.
					if (RuntimeEnvironment.SalesUtilityAccess)
					{
						SeriesCollectionView.Add(new LineSeries(mapperCost)
						{
							Title = $"Ejercicio {PrimaryFilter.InitialDate.Year} Costo",
							LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
							Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataPrimary),
							Fill = Brushes.Transparent,
							Stroke = stroke2,
							PointForeground = stroke2,
							StrokeThickness = 3.0,
							LineSmoothness = 0.1,
							PointGeometrySize = 11.0
						});
						SeriesCollectionView.Add(new LineSeries(mapperUtility)
						{
							Title = $"Ejercicio {PrimaryFilter.InitialDate.Year} Utilidad",
							LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
							Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataPrimary),
							Fill = Brushes.Transparent,
							Stroke = stroke3,
							PointForeground = stroke3,
							StrokeThickness = 3.0,
							LineSmoothness = 0.1,
							PointGeometrySize = 11.0
						});
						SeriesCollectionExport.Add(new LineSeries(mapperCostClone)
						{
							Title = $"Ejercicio {PrimaryFilter.InitialDate.Year} Costo",
							LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
							Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataPrimary),
							Fill = Brushes.Transparent,
							Stroke = stroke2,
							PointForeground = stroke2,
							StrokeThickness = 3.0,
							LineSmoothness = 0.1,
							PointGeometrySize = 11.0
						});
						SeriesCollectionExport.Add(new LineSeries(mapperUtilityClone)
						{
							Title = $"Ejercicio {PrimaryFilter.InitialDate.Year} Utilidad",
							LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
							Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataPrimary),
							Fill = Brushes.Transparent,
							Stroke = stroke3,
							PointForeground = stroke3,
							StrokeThickness = 3.0,
							LineSmoothness = 0.1,
							PointGeometrySize = 11.0
						});
					}
					// The compare series reuse the same mappers, so the compare year's day or
					// month N lands on the same X position as the primary year's N.
					if (CompareFilter != null)
					{
						Color value4;
						SolidColorBrush stroke4 = ((!ColorsStroke.TryGetValue("EJ2_Venta", out value4)) ? Brushes.Black : new SolidColorBrush(value4));
						Color value5;
						SolidColorBrush stroke5 = ((!ColorsStroke.TryGetValue("EJ2_Costo", out value5)) ? Brushes.Black : new SolidColorBrush(value5));
						Color value6;
						SolidColorBrush stroke6 = ((!ColorsStroke.TryGetValue("EJ2_Utilidad", out value6)) ? Brushes.Black : new SolidColorBrush(value6));
						SeriesCollectionView.Add(new LineSeries(mapperSales)
						{
							Title = $"Ejercicio {CompareFilter.InitialDate.Year} Ventas",
							LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.PriceDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
							Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataCompare),
							Fill = Brushes.Transparent,
							Stroke = stroke4,
							PointForeground = stroke4,
							StrokeThickness = 3.0,
							LineSmoothness = 0.1,
							PointGeometrySize = 11.0
						});
						SeriesCollectionExport.Add(new LineSeries(mapperSalesClone)
						{
							Title = $"Ejercicio {CompareFilter.InitialDate.Year} Ventas",
							LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.PriceDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
							Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataCompare),
							Fill = Brushes.Transparent,
							Stroke = stroke4,
							PointForeground = stroke4,
							StrokeThickness = 3.0,
							LineSmoothness = 0.1,
							PointGeometrySize = 11.0
						});
						if (RuntimeEnvironment.SalesUtilityAccess)
						{
							SeriesCollectionView.Add(new LineSeries(mapperCost)
							{
								Title = $"Ejercicio {CompareFilter.InitialDate.Year} Costo",
								LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
								Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataCompare),
								Fill = Brushes.Transparent,
								Stroke = stroke5,
								PointForeground = stroke5,
								StrokeThickness = 3.0,
								LineSmoothness = 0.1,
								PointGeometrySize = 11.0
							});
							SeriesCollectionView.Add(new LineSeries(mapperUtility)
							{
								Title = $"Ejercicio {CompareFilter.InitialDate.Year} Utilidad",
								LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
								Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataCompare),
								Fill = Brushes.Transparent,
								Stroke = stroke6,
								PointForeground = stroke6,
								StrokeThickness = 3.0,
								LineSmoothness = 0.1,
								PointGeometrySize = 11.0
							});
							SeriesCollectionExport.Add(new LineSeries(mapperCostClone)
							{
								Title = $"Ejercicio {CompareFilter.InitialDate.Year} Costo",
								LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
								Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataCompare),
								Fill = Brushes.Transparent,
								Stroke = stroke5,
								PointForeground = stroke5,
								StrokeThickness = 3.0,
								LineSmoothness = 0.1,
								PointGeometrySize = 11.0
							});
							SeriesCollectionExport.Add(new LineSeries(mapperUtilityClone)
							{
								Title = $"Ejercicio {CompareFilter.InitialDate.Year} Utilidad",
								LabelPoint = (ChartPoint point) => string.Format($"{{1}} {{0:C{RuntimeEnvironment.CostDecimals}}}", point.Y, FormaterInstanceDate((DocumentsInDate)point.Instance)),
								Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataCompare),
								Fill = Brushes.Transparent,
								Stroke = stroke6,
								PointForeground = stroke6,
								StrokeThickness = 3.0,
								LineSmoothness = 0.1,
								PointGeometrySize = 11.0
							});
						}
					}
				}, DispatcherPriority.Background);
				break;
			}
			case ModePresentation.Units:
			{
				// The Y-axis formatter shows unit counts with UnitsDecimals places.
				Formatter = (double value) => value.ToString($"N{RuntimeEnvironment.UnitsDecimals}");
				CartesianMapper<DocumentsInDate> mapperUnits;
				CartesianMapper<DocumentsInDate> mapperUnitsClone;
				Func<ChartPoint, string> PointToString;
				Func<ChartPoint, string> PointToStringClone;
				switch (modeCompress)
				{
				default:
				{
					mapperUnits = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Day).Y((DocumentsInDate value, int index) => value.Units);
					mapperUnitsClone = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Day).Y((DocumentsInDate value, int index) => value.Units);
					// The tooltip shows the date and then the unit count with UnitsDecimals
					// places.
					PointToString = (ChartPoint point) => string.Format($"{{1}} {{0:N{RuntimeEnvironment.UnitsDecimals}}}", point.Y, string.Format("{0:dd/MMM/yyyy}", ((DocumentsInDate)point.Instance).Date));
					PointToStringClone = (ChartPoint point) => string.Format($"{{1}} {{0:N{RuntimeEnvironment.UnitsDecimals}}}", point.Y, string.Format("{0:dd/MMM/yyyy}", ((DocumentsInDate)point.Instance).Date));
					FormatterVCU_X = (double value) => ((int)value).ToString("N0");
					MinValueVCU_X = 1.0;
					break;
				}
				case ModeCompress.Month:
					mapperUnits = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Month).Y((DocumentsInDate value, int index) => value.Units);
					mapperUnitsClone = Mappers.Xy<DocumentsInDate>().X((DocumentsInDate value, int index) => value.Date.Month).Y((DocumentsInDate value, int index) => value.Units);
					PointToString = (ChartPoint point) => string.Format($"{{1}} {{0:N{RuntimeEnvironment.UnitsDecimals}}}", point.Y, string.Format("{0:MMMM}", ((DocumentsInDate)point.Instance).Date));
					PointToStringClone = (ChartPoint point) => string.Format($"{{1}} {{0:N{RuntimeEnvironment.UnitsDecimals}}}", point.Y, string.Format("{0:MMMM}", ((DocumentsInDate)point.Instance).Date));
					FormatterVCU_X = (double value) => (value > 0.0) ? string.Format("{0:MMM}", new DateTime(PrimaryFilter.InitialDate.Year, (int)value, 1)) : "";
					MinValueVCU_X = PrimaryFilter.InitialDate.Month;
					break;
				}
				ListOfProcessedDataPrimary?.ToList()?.ForEach(delegate(DocumentsInDate x)
				{
					EvaluateNegative |= x.Units < 0.0;
				});
				ListOfProcessedDataCompare?.ToList()?.ForEach(delegate(DocumentsInDate x)
				{
					EvaluateNegative |= x.Units < 0.0;
				});
				await Application.Current.Dispatcher.InvokeAsync(delegate
				{
					Color value;
					SolidColorBrush stroke = ((!ColorsStroke.TryGetValue("EJ1_Venta", out value)) ? Brushes.Black : new SolidColorBrush(value));
					Color value2;
					// The compare year's unit line uses the EJ2 sales colour.
					SolidColorBrush stroke2 = ((!ColorsStroke.TryGetValue("EJ2_Venta", out value2)) ? Brushes.Black : new SolidColorBrush(value2));
					SeriesCollectionView.Add(new LineSeries(mapperUnits)
					{
						Title = $"Ejercicio {PrimaryFilter.InitialDate.Year} Unidades",
						LabelPoint = PointToString,
						Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataPrimary),
						Fill = Brushes.Transparent,
						Stroke = stroke,
						PointForeground = stroke,
						StrokeThickness = 3.0,
						LineSmoothness = 0.1,
						PointGeometrySize = 11.0
					});
					SeriesCollectionExport.Add(new LineSeries(mapperUnitsClone)
					{
						Title = $"Ejercicio {PrimaryFilter.InitialDate.Year} Unidades",
						LabelPoint = PointToStringClone,
						Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataPrimary),
						Fill = Brushes.Transparent,
						Stroke = stroke,
						PointForeground = stroke,
						StrokeThickness = 3.0,
						LineSmoothness = 0.1,
						PointGeometrySize = 11.0
					});
					if (CompareFilter != null)
					{
						// As with amounts, the compare year overlays the primary year on the same
						// X positions.
						SeriesCollectionView.Add(new LineSeries(mapperUnits)
						{
							Title = $"Ejercicio {CompareFilter.InitialDate.Year} Unidades",
							LabelPoint = PointToString,
							Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataCompare),
							Fill = Brushes.Transparent,
							Stroke = stroke2,
							PointForeground = stroke2,
							StrokeThickness = 3.0,
							LineSmoothness = 0.1,
							PointGeometrySize = 11.0
						});
						SeriesCollectionExport.Add(new LineSeries(mapperUnitsClone)
						{
							Title = $"Ejercicio {CompareFilter.InitialDate.Year} Unidades",
							LabelPoint = PointToStringClone,
							Values = new ChartValues<DocumentsInDate>(ListOfProcessedDataCompare),
							Fill = Brushes.Transparent,
							Stroke = stroke2,
							PointForeground = stroke2,
							StrokeThickness = 3.0,
							LineSmoothness = 0.1,
							PointGeometrySize = 11.0
						});
					}
				}, DispatcherPriority.Background);
				break;
			}
			}
			// Any negative value in either list turns the Y-axis labels red; otherwise they go
			// back to black.
			if (EvaluateNegative)
			{
				Foreground_Y_VCU = Brushes.Red;
			}
			else
			{
				Foreground_Y_VCU = Brushes.Black;
			}
		});
		// The progress display is reset only after the series have been added on the UI thread.
		VisibilityProgress = Visibility.Collapsed;
		IsIndeterminate = false;
		DescriptionLabelProgress = "";
	}

	/// <summary>
	/// Builds the PDF table from the last redraw's mode and PrimaryFilter, with one cell set per
	/// record from cellProvider.
	/// </summary>
	public async Task<PdfPTable?> GetTablePdfForExport(UseExportPdfChartsWithTable ExportPDF)
	{
		string[] headersText;
		int[] tableColumsSizes;
		Func<DocumentsInDate, PdfPCell[]> cellProvider;
		DateTime initialDate;
		if (ModePresentation == ModePresentation.Imports)
		{
			// Cost and profit columns appear only with SalesUtilityAccess, matching the series
			// UpdateMaskGraph exported.
			if (RuntimeEnvironment.SalesUtilityAccess)
			{
				headersText = new string[5] { "Fecha", "Venta", "Descuento", "Costo", "Utilidad" };
				tableColumsSizes = new int[5] { 1, 1, 1, 1, 1 };
			}
			else
			{
				headersText = new string[3] { "Fecha", "Venta", "Descuento" };
				tableColumsSizes = new int[3] { 1, 1, 1 };
			}
			initialDate = PrimaryFilter.InitialDate;
			int month = initialDate.Month;
			initialDate = PrimaryFilter.FinalDate;
			// Same month-number rule as the chart. Single-month periods get day rows; longer ones
			// get upper-cased year-and-month rows.
			if (month == initialDate.Month)
			{
				cellProvider = delegate(DocumentsInDate param)
				{
					List<PdfPCell> list = new List<PdfPCell>();
					// In iTextSharp, alignment 0 is left and 2 is right, so dates sit left and
					// amounts right.
					PdfPCell item = new PdfPCell(new Phrase(string.Format("{0:dd/MM/yyyy}", param.Date).ToUpper(), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 0
					};
					list.Add(item);
					// The sales cell always holds gross SalesAmount, with the discount in its own
					// column, whatever IsIncludeDiscount says.
					PdfPCell item2 = new PdfPCell(new Phrase(param.SalesAmount.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 2
					};
					list.Add(item2);
					PdfPCell item3 = new PdfPCell(new Phrase(param.Discount.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 2
					};
					list.Add(item3);
					if (RuntimeEnvironment.SalesUtilityAccess)
					{
						PdfPCell item4 = new PdfPCell(new Phrase(param.AmountCost.ToString($"C{RuntimeEnvironment.CostDecimals}"), ExportPDF.ContentTableFont))
						{
							HorizontalAlignment = 2
						};
						list.Add(item4);
						PdfPCell item5 = new PdfPCell(new Phrase(param.Utility.ToString($"C{RuntimeEnvironment.CostDecimals}"), ExportPDF.ContentTableFont))
						{
							HorizontalAlignment = 2
						};
						list.Add(item5);
					}
					return list.ToArray();
				};
			}
			else
			{
				cellProvider = delegate(DocumentsInDate param)
				{
					List<PdfPCell> list = new List<PdfPCell>();
					PdfPCell item = new PdfPCell(new Phrase(string.Format("{0:yyyy MMMM}", param.Date).ToUpper(), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 0
					};
					list.Add(item);
					PdfPCell item2 = new PdfPCell(new Phrase(param.SalesAmount.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 2
					};
					list.Add(item2);
					PdfPCell item3 = new PdfPCell(new Phrase(param.Discount.ToString($"C{RuntimeEnvironment.PriceDecimals}"), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 2
					};
					list.Add(item3);
					if (RuntimeEnvironment.SalesUtilityAccess)
					{
						PdfPCell item4 = new PdfPCell(new Phrase(param.AmountCost.ToString($"C{RuntimeEnvironment.CostDecimals}"), ExportPDF.ContentTableFont))
						{
							HorizontalAlignment = 2
						};
						list.Add(item4);
						PdfPCell item5 = new PdfPCell(new Phrase(param.Utility.ToString($"C{RuntimeEnvironment.CostDecimals}"), ExportPDF.ContentTableFont))
						{
							HorizontalAlignment = 2
						};
						list.Add(item5);
					}
					return list.ToArray();
				};
			}
		}
		else
		{
			// Units tables always have a date column and a units column.
			headersText = new string[2] { "Fecha", "Unidades" };
			initialDate = PrimaryFilter.InitialDate;
			int month2 = initialDate.Month;
			initialDate = PrimaryFilter.FinalDate;
			if (month2 == initialDate.Month)
			{
				cellProvider = delegate(DocumentsInDate param)
				{
					List<PdfPCell> list = new List<PdfPCell>();
					// Day rows here use a year-month-day layout with the full month name, unlike
					// the amounts table's numeric day format.
					PdfPCell item = new PdfPCell(new Phrase(string.Format("{0:yyyy-MMMM-dd}", param.Date).ToUpper(), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 0
					};
					list.Add(item);
					PdfPCell item2 = new PdfPCell(new Phrase(param.Units.ToString($"N{RuntimeEnvironment.UnitsDecimals}"), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 2
					};
					list.Add(item2);
					return list.ToArray();
				};
				tableColumsSizes = new int[2] { 1, 1 };
			}
			else
			{
				cellProvider = delegate(DocumentsInDate param)
				{
					List<PdfPCell> list = new List<PdfPCell>();
					PdfPCell item = new PdfPCell(new Phrase(string.Format("{0:yyyy MMMM}", param.Date).ToUpper(), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 0
					};
					list.Add(item);
					PdfPCell item2 = new PdfPCell(new Phrase(param.Units.ToString($"N{RuntimeEnvironment.UnitsDecimals}"), ExportPDF.ContentTableFont))
					{
						HorizontalAlignment = 2
					};
					list.Add(item2);
					return list.ToArray();
				};
				tableColumsSizes = new int[2] { 1, 1 };
			}
		}
		// The last argument equals the number of export series UpdateMaskGraph adds per year: 3
		// with cost and profit, otherwise 1, and always 1 for units.
		return await Task.FromResult(ExportPDF.GenerateTableFromSeriesCollection(tableColumsSizes, headersText, cellProvider, SeriesCollectionExport, (ModePresentation == ModePresentation.Imports) ? (RuntimeEnvironment.SalesUtilityAccess ? 3 : 1) : 1));
	}

	/// <summary>
	/// Returns null until the view has set ViewTeam.
	/// </summary>
	public CartesianChart? GetChart()
	{
		return ViewTeam?.CartesianChartVCU;
	}

	/// <summary>
	/// Toggles one visible series by exact title. A series that has values is emptied and its
	/// values are stored; an empty one gets back the values stored under its title.
	/// </summary>
	public Task ExchangerVCU(string abc)
	{
		// Titles combine year and measure, so each visible series has a distinct title, and
		// matching is an ordinal string comparison.
		ISeriesView series = SeriesCollectionView.Select((ISeriesView x) => x).Where((ISeriesView x) => x.Title.Equals(abc)).FirstOrDefault();
		// A series with values counts as shown and is hidden. An empty series is treated as hidden
		// and gets restored.
		if (((ICollection)SeriesCollectionView[SeriesCollectionView.IndexOf(series)].Values).Count > 0)
		{
			ChartValues<DocumentsInDate> chartValues = new ChartValues<DocumentsInDate>();
			foreach (object value in (IEnumerable)SeriesCollectionView[SeriesCollectionView.IndexOf(series)].Values)
			{
				chartValues.Add((DocumentsInDate)value);
			}
			// The series stays in the collection with empty values, so its legend entry and
			// position are kept.
			SeriesCollectionView[SeriesCollectionView.IndexOf(series)].Values = new ChartValues<DocumentsInDate>();
			// Stores a copy of the values under the same title for the restore branch.
			_seriesCollectionViewExchanger.Add(new LineSeries
			{
				Title = series.Title,
				Values = chartValues
			});
		}
		else
		{
			ISeriesView series2 = _seriesCollectionViewExchanger.Select((ISeriesView x) => x).Where((ISeriesView x) => x.Title.Equals(abc)).FirstOrDefault();
			// An empty series with nothing stored under its title is left as it is.
			if (series2 == null)
			{
				return Task.CompletedTask;
			}
			ChartValues<DocumentsInDate> chartValues2 = new ChartValues<DocumentsInDate>();
			foreach (object value2 in (IEnumerable)_seriesCollectionViewExchanger[_seriesCollectionViewExchanger.IndexOf(series2)].Values)
			{
				chartValues2.Add((DocumentsInDate)value2);
			}
			// The stored values go back into the same visible series object.
			SeriesCollectionView[SeriesCollectionView.IndexOf(series)].Values = chartValues2;
			// Rebuilds the storage collection without the restored entry instead of removing it in
			// place.
			int indexToDelete = _seriesCollectionViewExchanger.IndexOf(series2);
			SeriesCollection seriesCollection = new SeriesCollection();
			int num = 0;
			foreach (ISeriesView item in _seriesCollectionViewExchanger)
			{
				if (num != indexToDelete)
				{
					seriesCollection.Add(item);
				}
				num++;
			}
			_seriesCollectionViewExchanger = seriesCollection;
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// Stores progress as a 0-to-1 fraction rounded to two places; for example, 1 of 3 gives 0.33.
	/// Notifications fire only when the rounded value changes, so there are at most about 100
	/// updates however many items are processed.
	/// </summary>
	protected Task SetValueProgress(double CurrentCount, double MaxValue)
	{
		double num = Math.Round(CurrentCount / MaxValue, 2, MidpointRounding.AwayFromZero);
		if (ValueProgress != num)
		{
			ValueProgress = num;
		}
		return Task.CompletedTask;
	}
}
