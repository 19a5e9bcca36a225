/*
 * Drives the search dialog with a debounced, cancellable lookup. Each search request cancels the
 * running lookup, clears the results and restarts a 100 ms timer. When the timer fires, it queries
 * the repository on a worker thread, filters with the optional condition and publishes the list
 * and its first element, unless a newer request has canceled it meanwhile. The Down command moves
 * keyboard focus into the results grid, and the Enter and click commands copy the current item
 * into the view's Item and close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Components.SearchAproximation;

#region Code

namespace Tablero_Comercial.UI.Dialogs.SearchF3
{
    internal class SearchF3ViewModel : ViewModelBase
    {
        /// <summary>
        /// Serializes the command handlers and the timer tick over the shared timer, token source
        /// and result state.
        /// </summary>
        private readonly object _instanceLock = new object();
        /// <summary>
        /// Lets at most one repository query run at a time; a later lookup waits on its worker
        /// thread until the earlier one returns.
        /// </summary>
        private readonly object _searchingRepositoryAccessLock = new object();
        private readonly SearchF3View _view;

        /// <summary>
        /// Source of the lookup in progress; the next search request cancels it so its result is
        /// dropped.
        /// </summary>
        private CancellationTokenSource _cancelTokenPreviewSearch;
        private readonly DispatcherTimer _debounceTimer;
        private List<Search> _searchList;
        private Search _searchItem;
        private string _searchKey;

        #region Properties

        public object[] ParametersData { get; private set; }

        public Func<Search, bool> AnyConditionToApplicate { get; private set; }

        public bool IsExecutingEnterSelectCommand { get; private set; }

        public bool IsExecutingSearch { get; private set; }

        public List<Search> SearchList
        {
            // Never hands out null: with no results, a fresh empty list is returned on every read.
            get => _searchList ?? new List<Search>();
            set { _searchList = value; OnPropertyChanged(); }
        }

        public Search SearchItem
        {
            // With no explicit selection the first result is returned, so accepting right after a
            // search picks the top row.
            get => _searchItem ?? SearchList?.FirstOrDefault();
            set { _searchItem = value; OnPropertyChanged(); }
        }

        public string SearchKey
        {
            get => _searchKey;
            set { _searchKey = value; OnPropertyChanged(); }
        }

        public ICommand SearchCommand { get; set; }
        public ICommand DownCommand { get; set; }
        public ICommand EnterSelectCommand { get; set; }
        public ICommand ClickDgvSelectCommand { get; set; }
        public ISearchRepository SearchRepository { get; private set; }

        #endregion

        #region Constructors   

        /// <summary>
        /// Costructor Base
        /// </summary>
        public SearchF3ViewModel()
        {
            // The timer belongs to the constructing thread's dispatcher, so its ticks run on that
            // UI thread.
            _debounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _debounceTimer.Tick += OnDebounceTimerTick;
            SearchCommand = new RelayCommand<string>(ExecuteSearchCommand, CanTextChanged);
            DownCommand = new RelayCommand<DataGrid>(ExecuteDownCommand);
            // Enter and a grid click share one handler, both enabled only while the result list
            // has elements.
            EnterSelectCommand = new RelayCommand<Window>(ExecuteSelectCommand, CanSelect);
            ClickDgvSelectCommand = new RelayCommand<Window>(ExecuteSelectCommand, CanSelect);
        }

        public SearchF3ViewModel(SearchF3View searchF3View, ISearchRepository searchRepository, Func<Search, bool> AnyConditionToApplicate, string searchKeyOrigin, params object[] parametersData) : this()
        {
            _view = searchF3View;
            SearchRepository = searchRepository;
            ParametersData = parametersData;
            this.AnyConditionToApplicate = AnyConditionToApplicate;
            // Chained to the parameterless constructor so the commands already exist; calling
            // Execute directly starts the first lookup for the incoming key without consulting
            // CanTextChanged.
            SearchCommand.Execute(searchKeyOrigin);
        }

        #endregion

        private bool CanSelect(Window obj) => SearchList?.Any() ?? false;

        private bool CanTextChanged(string searchKey) => !IsExecutingEnterSelectCommand;

        private void ExecuteDownCommand(DataGrid dataGrid)
        {
            lock (_instanceLock)
            {
                try
                {
                    dataGrid?.Focus();
                    // Reuses an existing selection as the current cell; otherwise selects the
                    // first row so arrow keys start from the top.
                    if (dataGrid?.SelectedCells?.Count > 0)
                    {
                        dataGrid.CurrentCell = dataGrid.SelectedCells[0];
                    }
                    else if (dataGrid?.Items?.Count > 0)
                    {
                        dataGrid.SelectedItem = dataGrid.Items[0];
                        // If selecting the row leaves SelectedCells empty, indexing it throws
                        // ArgumentOutOfRangeException, which is caught below to ask for a manual
                        // selection.
                        dataGrid.CurrentCell = dataGrid.SelectedCells[0];
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    MessageBox.Show("Ocurrió un error en la selección automática de un elemento \n seleccione manualmente un elemento para poder desplazarse por los resultados", "Error de selección Automática", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void ExecuteSelectCommand(Window window)
        {
            lock (_instanceLock)
            {
                // Because SearchItem falls back to the first result, the view gets that row when
                // nothing was picked explicitly; the window passed as parameter is the one closed.
                _view.Item = SearchItem;
                window.DialogResult = true;
                window.Close();
            }
        }

        private void ExecuteSearchCommand(string searchKey)
        {
            lock (_instanceLock)
            {
                // Debounce: each keystroke cancels the running lookup and restarts the timer, so
                // typing a, ab, abc within 100 ms of each other runs one query, for abc, 100 ms
                // after the last key.
                _cancelTokenPreviewSearch?.Cancel();
                _debounceTimer?.Stop();
                // Clearing both empties the grid and disables the select commands until the new
                // result arrives.
                SearchList = null;
                SearchItem = null;
                // The key travels in the timer's Tag, so the tick reads whichever key was stored
                // last.
                _debounceTimer.Tag = searchKey;
                if (!IsExecutingSearch) IsExecutingSearch = true;
                _debounceTimer.Start();
            }
        }

        private async void OnDebounceTimerTick(object sender, EventArgs e)
        {
            try
            {
                string keySearch;
                CancellationToken cancellationToken;
                List<Search> searchList;
                Search searchItem;
                Task<(List<Search> searchList, Search searchItem)> searchTask;

                lock (_instanceLock)
                {
                    // Stopped first so the timer fires once per request instead of repeating every
                    // 100 ms.
                    _debounceTimer?.Stop();
                    keySearch = (string)((DispatcherTimer)sender).Tag;
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    cancellationToken = cancellationTokenSource.Token;
                    // Published under the lock so a request arriving during the lookup cancels
                    // exactly this source.
                    _cancelTokenPreviewSearch = cancellationTokenSource;
                    // The task starts inside the lock but is awaited outside it, so other requests
                    // are not held up while the repository runs.
                    searchTask = GetListAproxSearch(keySearch, cancellationTokenSource);
                }

                (List<Search> searchList, Search searchItem) response = await searchTask;
                searchList = response.searchList;
                searchItem = response.searchItem;

                lock (_instanceLock)
                {
                    // A canceled lookup still completes with a list, because GetListAproxSearch
                    // only logs cancellation; the token captured for this tick is what decides
                    // whether it is shown.
                    Application.Current.Dispatcher.Invoke(() => {

                        Console.WriteLine("Dispatcher Invoke - Parámetro: " + keySearch);

                        if (!cancellationToken.IsCancellationRequested)
                        {
                            //Para evitar que una respuesta pasada frene a la actual.
                            //Por eso se valida si el Token esta cancelado antes de actualizar.
                            var list = searchList;
                            var item = searchItem;
                            SearchList = list;
                            SearchItem = item;
                        }
                    });
                }

            }
            catch (TaskCanceledException)
            {
                // Task.Run raises this when the token was already canceled before a worker picked
                // up the lookup.
                return; //Esto se hace para que no pase ninguna excepción
            }
            catch (Exception ex)
            {
                // Any other failure, including one from the repository, is shown instead of
                // escaping this async void handler onto the dispatcher.
                MessageBox.Show($"{ex}");
            }
            finally
            {
                lock (_instanceLock)
                {
                    // Cleared on every exit path, including cancellation and errors.
                    IsExecutingSearch = false;
                }

            }
        }

        /// <summary>
        /// Runs the query on a thread-pool thread; passing the token to Task.Run skips the work
        /// entirely if it is already canceled when scheduled.
        /// </summary>
        private Task<(List<Search> searchList, Search searchItem)> GetListAproxSearch(string keySearch, CancellationTokenSource cancellationTokenSource) => Task.Run(() =>
        {
            lock (_searchingRepositoryAccessLock)
            {
                Console.WriteLine($"Detonación Repositorio - Clave Búsqueda: {keySearch} - Identificador Cancelación: {cancellationTokenSource.Token.GetHashCode()}");

                // A null key is sent as an empty string, and ParametersData go to the repository
                // unchanged.
                var search = SearchRepository?.GetElementsSearch(keySearch ?? "", cancellationTokenSource?.Token ?? CancellationToken.None, ParametersData);
                var enumerableFiltered = AnyConditionToApplicate != null ? search?.Where(AnyConditionToApplicate) : search;
                // ToList runs inside the repository lock, so a lazily produced sequence is fully
                // read before the next query may start.
                var searchList =  enumerableFiltered?.ToList();

                // Cancellation here is only logged; the list is still returned and the tick's
                // token check discards it.
                if (cancellationTokenSource.Token.IsCancellationRequested)
                {
                    Console.WriteLine($"Cancelación Repositorio - Clave Búsqueda: {keySearch} - Identificador Cancelación: {cancellationTokenSource.Token.GetHashCode()}");
                }
                // The first filtered element becomes the preselected row; it is null when there
                // are no results or the repository returned null.
                var searchItem = searchList?.FirstOrDefault();
                return (searchList: searchList, searchItem: searchItem);
            }
        }, cancellationTokenSource?.Token ?? default);
    } 
}
#endregion
