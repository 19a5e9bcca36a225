using System.Threading;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;

namespace Tablero_Comercial.UI.Components.ActionCancelButtons
{
    /// <summary>
    /// Pair of buttons of a long process (calculate, export...): the action button runs
    /// ActionCommand and the cancel button, shown while the process runs, cancels
    /// CancelGlobalTokenSource, whose token the process checks.
    /// </summary>
    internal class ActionCancelButtonsViewModel : ViewModelBase
    {
        #region Attributes
        private CancellationTokenSource _cancelGlobalTokenSource;
        private Visibility _visibilityCancel = Visibility.Collapsed;
        private ICommand _actionCommand;
        private string _leyendButtonAction;
        private string _leyendButtonCancel;
        private string _toolTipContentEnabled;
        private string _toolTipContentNotEnabled;
        #endregion

        #region Properties
        /// <summary>
        /// Source of the running process; the owner replaces it before each run because a
        /// cancelled source stays cancelled.
        /// </summary>
        public CancellationTokenSource CancelGlobalTokenSource { get => _cancelGlobalTokenSource; set { _cancelGlobalTokenSource = value; OnPropertyChanged(); } }
        public Visibility VisibilityCancel { get => _visibilityCancel; set { _visibilityCancel = value; OnPropertyChanged(); } }
        public ICommand ActionCommand { get => _actionCommand; set { _actionCommand = value; OnPropertyChanged(); } }
        public string LeyendButtonAction { get => _leyendButtonAction; set { _leyendButtonAction = value; OnPropertyChanged(); } }
        public string LeyendButtonCancel { get => _leyendButtonCancel; set { _leyendButtonCancel = value; OnPropertyChanged(); } }
        /// <summary>
        /// Tooltip of the action button while it can run, and while it cannot (the owner writes
        /// there the conditions that are missing).
        /// </summary>
        public string ToolTipContentEnabled { get => _toolTipContentEnabled; set { _toolTipContentEnabled = value; OnPropertyChanged(); } }
        public string ToolTipContentNotEnabled { get => _toolTipContentNotEnabled; set { _toolTipContentNotEnabled = value; OnPropertyChanged(); } }

        public ICommand CancelCommand { get; }
        #endregion

        #region Constructor
        public ActionCancelButtonsViewModel()
        {
            CancelCommand = new ViewModelCommand(obj => CancelGlobalTokenSource?.Cancel());
        }
        #endregion
    }
}
