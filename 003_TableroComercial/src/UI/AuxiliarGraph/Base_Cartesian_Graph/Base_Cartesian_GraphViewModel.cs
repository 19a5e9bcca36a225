/*
 * Base view model for LiveCharts cartesian charts whose data is split into pages; it holds the
 * bound series, axis titles, formatters, axis bounds and progress state. Choosing a representation
 * runs the ChangeRepresentationMode hook, sets a page size of at most 10, then runs the pagination
 * command, which builds page buttons from ListAllData's count and selects the first. Selecting a
 * page restyles the buttons, records that page and calls FillDataInPage, or GenerateSeries when no
 * page button is given; every path ends by resetting both axes' zoom. Derived classes provide
 * ListAllData and override the empty virtual hooks that fill the series and export.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using LiveCharts;
using LiveCharts.Definitions.Series;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Core;
using System.Collections.ObjectModel;
using Tablero_Comercial.Entities.Domain;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Tablero_Comercial.UI.AuxiliarGraph.OthersComponents;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter;
using System.Linq;
using System.Windows.Threading;

namespace Tablero_Comercial.UI.AuxiliarGraph.Base_Cartesian_Graph
{
    class Base_Cartesian_GraphViewModel : ViewModelBase, IBase_Cartesian_GraphViewModel
    {

        #region Commands

        public ICommand ResetZoomCommand { get; protected set; }
        public ICommand EnterCreatePaginationCommand { get; protected set; }
        public ICommand ToNumberPageCommand { get; protected set; }
        public ICommand SelChangedRepresentationCommand { get; protected set; }
        public ICommand ExportCommand { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Compared against NumberOfPagination in ExecuteEnterPaginationCommand. Pagination is
        /// rebuilt only when the two differ, and the starting value of -1 is never a page size the
        /// code itself sets.
        /// </summary>
        private int LastConfigurePagination = -1;
        protected Dictionary<string, List<ModelDocument>> ReferenceModelCategory = new Dictionary<string, List<ModelDocument>>
        {
            {
                "Sales-Returns", new List<ModelDocument> {
                        new ModelDocument
                        {
                            Name = "(Todos)",
                            Value = "3,4,5,6"
                        },
                        new ModelDocument
                        {
                            Name = "Facturas / Devolución",
                            Value = "4,5"
                        },
                        new ModelDocument
                        {
                            Name = "Remisión / Devolución",
                            Value = "3,6"
                        } }
            },
            {
                "Sales", new List<ModelDocument> {
                        new ModelDocument
                        {
                            Name = "Facturas",
                            Value = "4"
                        },
                        new ModelDocument
                        {
                            Name = "Remisión",
                            Value = "3"
                        } }
            },
            {
                "Returns", new List<ModelDocument> {
                        new ModelDocument
                        {
                            Name = "Devolución sobre Venta",
                            Value = "5"
                        },
                        new ModelDocument
                        {
                            Name = "Devolución sobre Remisión",
                            Value = "6"
                        } }
            }
        };

        /// <summary>
        /// The complete data set. Its Count drives page size clamping and button creation, and
        /// FillDataInPage receives skip/take ranges measured against it.
        /// </summary>
        protected List<object> ListAllData { get; set; }
        /// <summary>
        /// Series kept for exporting. CanExportCommand allows export only when this holds at least
        /// one series.
        /// </summary>
        protected SeriesCollection _seriesExport { get; set; }
        protected bool _isExecutingExportPDF { get; set; } = false;

        /// <summary>
        /// Only _permissionPDF is checked by CanExportCommand in this class; _permissionExcel is
        /// left for derived classes.
        /// </summary>
        protected bool _permissionPDF { get; set; } = false;
        protected bool _permissionExcel { get; set; } = false;
        #endregion

        private Visibility _VisibilityFiltersAndMore;
        private string _Title = string.Empty;
        private ObservableCollection<ItemSimpleComboBox> _CollectionOf_Representation;
        private ItemSimpleComboBox _ItemOf_Representation;
        private bool _IsEnabledCheckDiscount = true;
        private bool _IsChekedIncludeDiscount;
        private ObservableCollection<ButtonPaginationContent> _CollectionOf_PaginationButton;
        /// <summary>
        /// The page button most recently selected through ExecuteToNumberPageCommand. Derived
        /// classes can use it to reload the current page.
        /// </summary>
        protected ButtonPaginationContent buttonPaginationContent;
        /// <summary>
        /// Starts with zooming on the Y axis only.
        /// </summary>
        private ZoomingOptions _ZoomingMode = ZoomingOptions.Y;
        private SeriesCollection _SeriesCollection = new SeriesCollection();
        private string _TitleAxisX = string.Empty;
        private Brush _Foreground_X = Brushes.Black;
        /// <summary>
        /// All four axis bounds start as NaN, the value ResetZoomX and ResetZoomY restore, which
        /// leaves LiveCharts axes to fit their range to the data.
        /// </summary>
        private double _MinValueXGraph = double.NaN;
        private double _MaxValueXGraph = double.NaN;
        private string _TitleAxisY = string.Empty;
        private Brush _Foreground_Y = Brushes.Black;
        private double _MinValueYGraph = double.NaN;
        private double _MaxValueYGraph = double.NaN;
        private Visibility _VisibilityProgress = Visibility.Collapsed;
        private bool _IsShowLabelsX = false;
        private Func<double, string> _FormatterAxisX;
        private Func<double, string> _FormatterAxisY;
        private bool _IsIndeterminate;
        private double _ValueProgress;
        protected int _NumberOfPagination;
        private bool _isExecutingToNumberPage = false;
        /// <summary>
        /// Writable by anyone but readable only by this class and its subclasses.
        /// </summary>
        public Window WinTeam { protected get; set; }
        #region Properties

        /// <summary>
        /// Every bindable property below stores its value and raises OnPropertyChanged with its own
        /// name. The string must match the property name exactly, or bindings will not refresh.
        /// </summary>
        public Visibility VisibilityFiltersAndMore
        {
            get { return _VisibilityFiltersAndMore; }
            set
            {
                _VisibilityFiltersAndMore = value;
                OnPropertyChanged("VisibilityFiltersAndMore");
            }
        }
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }
        public ObservableCollection<ItemSimpleComboBox> CollectionOf_Representation
        {
            get { return _CollectionOf_Representation; }
            set
            {
                _CollectionOf_Representation = value;
                OnPropertyChanged("CollectionOf_Representation");
            }
        }
        public ItemSimpleComboBox ItemOf_Representation
        {
            get { return _ItemOf_Representation; }
            set
            {
                _ItemOf_Representation = value;
                OnPropertyChanged("ItemOf_Representation");
            }
        }

        public bool IsChekedIncludeDiscount
        {
            get { return _IsChekedIncludeDiscount; }
            set
            {
                _IsChekedIncludeDiscount = value;
                // Dispatcher.Invoke is synchronous, so the ChangeCheckDiscount hook finishes on
                // the UI thread, already seeing the new field value, before PropertyChanged is
                // raised.
                App.Current.Dispatcher.Invoke(() => ChangeCheckDiscount(value));
                OnPropertyChanged("IsChekedIncludeDiscount");
            }
        }
        public bool IsEnabledCheckDiscount
        {
            get { return _IsEnabledCheckDiscount; }
            set
            {
                _IsEnabledCheckDiscount = value;
                OnPropertyChanged("IsEnabledCheckDiscount");
            }
        }

        public ObservableCollection<ButtonPaginationContent> CollectionOf_PaginationButton
        {
            get { return _CollectionOf_PaginationButton; }
            set
            {
                _CollectionOf_PaginationButton = value;
                OnPropertyChanged("CollectionOf_PaginationButton");
            }
        }

        public ZoomingOptions ZoomingMode
        {
            get { return _ZoomingMode; }
            set
            {
                _ZoomingMode = value;
                OnPropertyChanged("ZoomingMode");
            }
        }

        public SeriesCollection SeriesCollection
        {
            get { return _SeriesCollection; }
            set
            {
                _SeriesCollection = value;
                OnPropertyChanged("SeriesCollection");
            }
        }
        public string TitleAxisX
        {
            get { return _TitleAxisX; }
            set
            {
                _TitleAxisX = value;
                OnPropertyChanged("TitleAxisX");
            }
        }
        public bool IsShowLabelsX
        {
            get { return _IsShowLabelsX; }
            set
            {
                _IsShowLabelsX = value;
                OnPropertyChanged("IsShowLabelsX");
            }
        }
        public Func<double, string> FormatterAxisX
        {
            get { return _FormatterAxisX; }
            set
            {
                _FormatterAxisX = value;
                OnPropertyChanged("FormatterAxisX");
            }
        }
        public Brush Foreground_X
        {
            get { return _Foreground_X; }
            set
            {
                _Foreground_X = value;
                OnPropertyChanged("Foreground_X");
            }
        }
        public double MinValueXGraph
        {
            get { return _MinValueXGraph; }
            set
            {
                _MinValueXGraph = value;
                OnPropertyChanged("MinValueXGraph");
            }
        }
        public double MaxValueXGraph
        {
            get { return _MaxValueXGraph; }
            set
            {
                _MaxValueXGraph = value;
                OnPropertyChanged("MaxValueXGraph");
            }
        }

        public string TitleAxisY
        {
            get { return _TitleAxisY; }
            set
            {
                _TitleAxisY = value;
                OnPropertyChanged("TitleAxisY");
            }
        }

        public Func<double, string> FormatterAxisY
        {
            get { return _FormatterAxisY; }
            set
            {
                _FormatterAxisY = value;
                OnPropertyChanged("FormatterAxisY");
            }
        }
        public Brush Foreground_Y
        {
            get { return _Foreground_Y; }
            set
            {
                _Foreground_Y = value;
                OnPropertyChanged("Foreground_Y");
            }
        }
        public double MinValueYGraph
        {
            get { return _MinValueYGraph; }
            set
            {
                _MinValueYGraph = value;
                OnPropertyChanged("MinValueYGraph");
            }
        }
        public double MaxValueYGraph
        {
            get { return _MaxValueYGraph; }
            set
            {
                _MaxValueYGraph = value;
                OnPropertyChanged("MaxValueYGraph");
            }
        }
        public Visibility VisibilityProgress
        {
            get { return _VisibilityProgress; }
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged("VisibilityProgress");
            }
        }
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged("IsIndeterminate");
            }
        }
        public double ValueProgress
        {
            get { return _ValueProgress; }
            set
            {
                _ValueProgress = value;
                OnPropertyChanged("ValueProgress");
            }
        }


        public int NumberOfPagination
        {
            get { return _NumberOfPagination; }
            set
            {
                _NumberOfPagination = value;
                OnPropertyChanged("NumberOfPagination");
            }
        }

        #endregion
        /// <summary>
        /// Wires each command to its handler. ToNumberPageCommand and ExportCommand also get
        /// CanExecute guards.
        /// </summary>
        public Base_Cartesian_GraphViewModel() : base()
        {
            ResetZoomCommand = new ViewModelCommand(ExecuteResetZoomCommand);
            EnterCreatePaginationCommand = new RelayCommand<TextBox>(ExecuteEnterPaginationCommand);
            ToNumberPageCommand = new ViewModelCommand(ExecuteToNumberPageCommand, CanToNumberPageCommand);
            SelChangedRepresentationCommand = new RelayCommand<ComboBox>(ExecuteSelChangedRepresentationCommand);
            ExportCommand = new ViewModelCommand(ExecuteExportCommand, CanExportCommand);
        }

        #region Can's
        //Methods
        private bool CanToNumberPageCommand(object obj)
        {
            // Blocks page navigation while _isExecutingToNumberPage is true.
            return (_isExecutingToNumberPage == false);
        }
        private bool CanExportCommand(object obj)
        {
            // Export needs all three conditions: PDF permission, at least one series in
            // _seriesExport, and no PDF export already running. A null _seriesExport makes the
            // null-conditional yield null, which fails the == true test.
            return (_permissionPDF &&
                _seriesExport?.Any() == true &&
                _isExecutingExportPDF == false);
        }
        #endregion

        #region Execute's
        private void ExecuteResetZoomCommand(object obj)
        {
            // The clicked button's Tag picks the axis: "Y", "X" or "BothAxis". A missing button or
            // any other Tag does nothing.
            Button boton = obj as Button;
            switch (boton?.Tag as string)
            {
                case "Y":
                    ResetZoomY();
                    break;
                case "X":
                    ResetZoomX();
                    break;
                case "BothAxis":
                    ResetZoomX();
                    ResetZoomY();
                    break;
                default:
                    break;
            }
        }
        private void ExecuteEnterPaginationCommand(TextBox textBox)
        {
            // The text box stays disabled while pagination is rebuilt and is re-enabled in
            // finally, even when building fails.
            if (textBox != null) textBox.IsEnabled = false;
            try
            {
                if (LastConfigurePagination != NumberOfPagination)
                {
                    // With more than 50 records, a size of 0 or above 50 is clamped to 50. For
                    // example, 120 records with size 0 become pages 1 a 50, 51 a 100 and 101 a
                    // 120. With 50 or fewer, the size is passed through unchanged.
                    if ((ListAllData?.Count ?? 0) > 50)
                    {
                        if (NumberOfPagination == 0 || NumberOfPagination > 50)
                        {
                            NumberOfPagination = 50;
                        }
                    }
                    CollectionOf_PaginationButton = new ObservableCollection<ButtonPaginationContent>(CreatePagination(ListAllData?.Count ?? 0, NumberOfPagination));
                    // Opens the first page. If the collection is empty, FirstOrDefault gives null
                    // and ExecuteToNumberPageCommand falls back to GenerateSeries.
                    App.Current.Dispatcher.Invoke(() => ToNumberPageCommand.Execute(CollectionOf_PaginationButton.FirstOrDefault()));
                }
            }

            catch (Exception ex)
            {
                // On any failure the page buttons are replaced with an empty collection.
                CollectionOf_PaginationButton = new ObservableCollection<ButtonPaginationContent>();
            }
            finally
            {
                if (textBox != null) textBox.IsEnabled = true;
            }
        }
        private void ExecuteToNumberPageCommand(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (obj is ButtonPaginationContent newButtonPager)
                    {
                        // Matches pages by Id rather than by reference, so exactly the button with
                        // the chosen Id gets the active style and all others get the inactive one.
                        foreach (var item in CollectionOf_PaginationButton)
                        {
                            if (item.Id == newButtonPager.Id)
                            {
                                item.StyleButton = (Style)App.Current.FindResource("ActiveSectionButton");
                            }
                            else
                            {
                                item.StyleButton = (Style)App.Current.FindResource("NoActiveSectionButton");
                            }
                        }
                        buttonPaginationContent = newButtonPager;
                        // Hands the page's range to the derived class, for example Skip 10 and
                        // Take 10 for the second page of size 10.
                        FillDataInPage(newButtonPager.Skip, newButtonPager.Take);
                    }
                    else
                    {
                        // Null, a parameter that is not a page button, or an exception (for
                        // example, a null CollectionOf_PaginationButton) all lead to
                        // GenerateSeries instead of loading a page.
                        GenerateSeries();
                    }
                }
                else
                {
                    GenerateSeries();
                }
            }
            catch (Exception ex)
            {
                GenerateSeries();
            }
            finally
            {
                // Runs on every path, so the axes always return to their automatic range after the
                // displayed data changes.
                ResetZoomX();
                ResetZoomY();
            }
        }
        protected void ExecuteSelChangedRepresentationCommand(ComboBox box)
        {
            // The combo box is disabled during the change. Any exception is swallowed, and the box
            // is re-enabled in finally.
            if (box != null) box.IsEnabled = false;
            try
            {
                ChangeRepresentationMode(ItemOf_Representation);
                NumberOfPagination = (ListAllData?.Count ?? 0) > 10 ? 10 : (ListAllData?.Count ?? 0);
                App.Current.Dispatcher.Invoke(() => EnterCreatePaginationCommand.Execute(null));
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (box != null) box.IsEnabled = true;
            }
        }
        /// <summary>
        /// Empty by default; derived classes override it to perform the export.
        /// </summary>
        protected virtual void ExecuteExportCommand(object obj) { }
        #endregion

        #region Class methods

        /// <summary>
        /// Resetting to NaN removes any user zoom on that axis.
        /// </summary>
        public void ResetZoomX()
        {
            MinValueXGraph = double.NaN;
            MaxValueXGraph = double.NaN;
        }
        public void ResetZoomY()
        {
            MinValueYGraph = double.NaN;
            MaxValueYGraph = double.NaN;
        }

        /// <summary>
        /// Builds the page buttons for countElements items split into pages of the given size. Each
        /// button carries ToNumberPageCommand, so clicking it runs that command for its own range.
        /// </summary>
        private List<ButtonPaginationContent> CreatePagination(int countElements, int pagination)
        {
            List<ButtonPaginationContent> result = new List<ButtonPaginationContent>();
            try
            {
                if (pagination <= 0 || pagination >= countElements)
                {
                    result.Add(new ButtonPaginationContent
                    {
                        Id = 0,
                        Skip = 0,
                        Take = countElements,
                        Description = "Todo",
                        StyleButton = (Style)App.Current.FindResource("ActiveSectionButton"),
                        ToNumberPageCommandAsReference = ToNumberPageCommand
                    });
                    NumberOfPagination = 0;
                }
                else
                {
                    // Decimal division keeps the ceiling from being lost to integer truncation.
                    // For example, 23 items with size 10 give 3 blocks.
                    int blocks = (int)Math.Ceiling((decimal)countElements / pagination);
                    int iSkip = 0;
                    int iTake = pagination;
                    for (int iId = 1; iId <= blocks; iId++)
                    {
                        // Shortens the last page to the remaining items. Tracing 23 items with
                        // size 10: (0,10) "1 a 10", (10,10) "11 a 20", then (20,3) "21 a 23".
                        if (iSkip + iTake > countElements)
                        {
                            iTake = countElements - iSkip;
                            if (iTake <= 0)
                                break;
                        }

                        result.Add(new ButtonPaginationContent
                        {
                            Id = iId,
                            Skip = iSkip,
                            Take = iTake,
                            Description = $"{iSkip + 1} a {iSkip + iTake}",
                            StyleButton = (iId == 1 ? (Style)App.Current.FindResource("ActiveSectionButton") : (Style)App.Current.FindResource("NoActiveSectionButton")),
                            ToNumberPageCommandAsReference = ToNumberPageCommand
                        });
                        iSkip += iTake;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            // An exception is swallowed, and the buttons built up to that point are returned.
            return result;
        }

        /// <summary>
        /// Empty hooks for derived classes: react to a representation choice, react to the discount
        /// checkbox, build series when no page is selected, and fill the series for one skip/take
        /// page of ListAllData.
        /// </summary>
        protected virtual void ChangeRepresentationMode(ItemSimpleComboBox item) { }
        protected virtual void ChangeCheckDiscount(bool valueProp) { }
        protected virtual void GenerateSeries() { }
        protected virtual void FillDataInPage(int skip, int take) { }

        #endregion

    }
}
