/*
 * Holds the bindable state of a chart of top products per store: titles, axis brush, value
 * formatter, two series collections, an animation switch, progress indicator state and a click
 * command. Each property setter stores the new value and then calls OnPropertyChanged with the
 * property's name. The constructor only wires the click command, and nothing in this class fills
 * in chart data, so callers must set the properties themselves.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;

namespace Tablero_Comercial.UI.Sales.SalesByWarehouse.Graph
{
    class Graph_TopProductByStore_ViewModel : ViewModelBase
    {
        #region Property

        /// <summary>
        /// Keeps a reference to a view instance; setting it raises the same notification as the
        /// other properties.
        /// </summary>
        private Graph_TopProductByStore_View _viewOnDataTemplate;
        public Graph_TopProductByStore_View ViewOnDataTemplate
        {
            get { return _viewOnDataTemplate; }
            // The string passed to OnPropertyChanged must match the property name exactly, so
            // renaming a property means updating its string too.
            set { _viewOnDataTemplate = value; OnPropertyChanged("ViewOnDataTemplate"); }
        }

        private bool _disableAnimationChart;
        public bool DisableAnimationChart
        {
            get { return _disableAnimationChart; }
            set { _disableAnimationChart = value; OnPropertyChanged("DisableAnimationChart"); }
        }

        private string _Title_Graph;
        public string Title_Graph
        {
            get { return _Title_Graph; }
            set { _Title_Graph = value; OnPropertyChanged("Title_Graph"); }
        }

        private string _TitleAxisX;
        public string TitleAxisX
        {
            get { return _TitleAxisX; }
            set { _TitleAxisX = value; OnPropertyChanged("TitleAxisX"); }
        }

        private string _TitleAxisY;
        public string TitleAxisY
        {
            get { return _TitleAxisY; }
            set { _TitleAxisY = value; OnPropertyChanged("TitleAxisY"); }
        }

        private Brush _Foreground_Y;
        public Brush Foreground_Y
        {
            get { return _Foreground_Y; }
            set { _Foreground_Y = value; OnPropertyChanged("Foreground_Y"); }
        }

        /// <summary>
        /// Function that turns a numeric value into display text; it stays null until a caller sets
        /// one.
        /// </summary>
        private Func<double, string> _Formatter;
        public Func<double, string> Formatter
        {
            get { return _Formatter; }
            set { _Formatter = value; OnPropertyChanged("Formatter"); }
        }

        private LiveCharts.SeriesCollection _SeriesCollection;
        public LiveCharts.SeriesCollection SeriesCollection
        {
            get { return _SeriesCollection; }
            set { _SeriesCollection = value; OnPropertyChanged("SeriesCollection"); }
        }

        private LiveCharts.SeriesCollection _seriesCollectionAlt;
        public LiveCharts.SeriesCollection SeriesCollectionAlt
        {
            get { return _seriesCollectionAlt; }
            set { _seriesCollectionAlt = value; OnPropertyChanged("SeriesCollectionAlt"); }
        }

        /// <summary>
        /// Starts as Collapsed, so the progress indicator is hidden until a caller makes it
        /// visible.
        /// </summary>
        private Visibility _VisibilityProgress = Visibility.Collapsed;
        public Visibility VisibilityProgress
        {
            get { return _VisibilityProgress; }
            set { _VisibilityProgress = value; OnPropertyChanged("VisibilityProgress"); }
        }

        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set { _IsIndeterminate = value; OnPropertyChanged("IsIndeterminate"); }
        }

        /// <summary>
        /// Numeric progress value; unlike VisibilityProgress it has no initializer, so it starts at
        /// 0.
        /// </summary>
        private double _ValueProgress;
        public double ValueProgress
        {
            get { return _ValueProgress; }
            set { _ValueProgress = value; OnPropertyChanged("ValueProgress"); }
        }


        #endregion

        #region Commands

        public ICommand OnDataClickCommand { get; set; }

        #endregion

        #region Constructor

        public Graph_TopProductByStore_ViewModel ()
        {
            // RelayCommand receives the execute and can-execute delegates; it is assigned once
            // here, though the public setter lets callers replace it.
            OnDataClickCommand = new RelayCommand<object>(this.ExecuteOnDataClickCommand, this.CanOnDataClickCommand);
        }        

        #endregion

        #region Methods

        /// <summary>
        /// Always returns true, so the command is enabled whatever parameter it receives.
        /// </summary>
        private bool CanOnDataClickCommand(object obj)
        {
            return true;
        }

        private void ExecuteOnDataClickCommand(object obj)
        {
            
        }

        #endregion
    }
}
