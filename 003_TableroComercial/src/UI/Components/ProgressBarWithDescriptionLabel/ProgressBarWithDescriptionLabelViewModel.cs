using System;
using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel
{
    /// <summary>
    /// Progress bar of a long process with a label that says which step runs. ValueProgress is a
    /// fraction from 0 to 1, the same scale as the BaseReport bar.
    /// </summary>
    internal class ProgressBarWithDescriptionLabelViewModel : ViewModelBase
    {
        #region Attributes
        private readonly object _lockValueProgress = new object();
        private string _descriptionLabelProgress = string.Empty;
        private bool _isIndeterminate;
        private Visibility _visibilityProgress = Visibility.Collapsed;
        private double _valueProgress;
        #endregion

        #region Properties
        public string DescriptionLabelProgress { get => _descriptionLabelProgress; set { _descriptionLabelProgress = value; OnPropertyChanged(); } }
        public bool IsIndeterminate { get => _isIndeterminate; set { _isIndeterminate = value; OnPropertyChanged(); } }
        public Visibility VisibilityProgress { get => _visibilityProgress; set { _visibilityProgress = value; OnPropertyChanged(); } }
        public double ValueProgress { get => _valueProgress; set { _valueProgress = value; OnPropertyChanged(); } }

        /// <summary>
        /// For writers that report the fraction themselves; Progress posts each report to the
        /// thread that created this view model (the UI thread).
        /// </summary>
        public IProgress<double> Progress { get; }
        #endregion

        #region Constructor
        public ProgressBarWithDescriptionLabelViewModel()
        {
            Progress = new Progress<double>(value => ValueProgress = value);
        }
        #endregion

        #region Methods
        /// <summary>
        /// For one worker thread: sets valueInIteration / totalValues rounded to two decimals
        /// through the dispatcher, and only when the rounded value changes, so a long loop makes
        /// about a hundred UI calls. For example 37 of 200 gives 0.19.
        /// </summary>
        public void SetValueProgressNonConcurrent(double valueInIteration, double totalValues)
        {
            double valueprogress = Math.Round(valueInIteration / totalValues, 2, MidpointRounding.AwayFromZero);
            if (ValueProgress != valueprogress)
            {
                Application.Current.Dispatcher.Invoke(() => ValueProgress = valueprogress, System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// For parallel workers that already marshal the call to the UI thread: the value is set
        /// under a lock and never moves backwards, because the workers finish out of order.
        /// </summary>
        public void SetValueProgressConcurrent(double valueInIteration, double totalValues)
        {
            double valueprogress = Math.Round(valueInIteration / totalValues, 2, MidpointRounding.AwayFromZero);
            lock (_lockValueProgress)
            {
                if (valueprogress > ValueProgress) ValueProgress = valueprogress;
            }
        }
        #endregion
    }
}
