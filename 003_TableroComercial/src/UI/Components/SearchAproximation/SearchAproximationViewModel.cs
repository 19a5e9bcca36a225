/*
 * Drives a pair of WPF text boxes, TbElementInitial and TbElementFinal, that each pick a Search
 * element from an ISearchRepository by typing, by grid selection, by Enter or through the F3
 * dialog. Each keystroke restarts a 100 ms DispatcherTimer, and its tick runs the repository query
 * on a pool thread. The tick publishes SearchList and SearchItem only if no later keystroke, grid
 * selection or F3 cancelled that query. _instanceLock guards the shared selection state and busy
 * flags, while _searchingRepositoryAccessLock lets one repository query run at a time and makes
 * grid, Down and F3 actions wait for it. Enter waits on the AutoResetEvent until the latest tick
 * ends, then applies its choice on the UI thread. Setting ParametersData loads the first and last
 * elements as default selections.
 */
namespace Tablero_Comercial.UI.Components.SearchAproximation
{
#nullable enable
    using Core;
    using Core.Commands;
    using Entities.Domain;
    using UI.Dialogs.SearchF3;

    using System;  
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using System.Collections.Generic;

    internal class SearchAproximationViewModel : ViewModelBase
    {
        /// <summary>
        /// Signal for Wait One
        /// </summary>
        private EventWaitHandle signal = new AutoResetEvent(false);
        /// <summary>
        /// Cancellation of Token for Repository's Execution
        /// </summary>
        private CancellationTokenSource _cancelTokenPreviewSearch;
        /// <summary>
        /// DispatcherTimer for debunce buttons KeyDown
        /// </summary>
        private readonly DispatcherTimer _debounceTimer;
        /// <summary>
        /// Container's Intermitic Variable for Additional param consults
        /// </summary>
        private object[] _parametersData;

        #region Locks for Snyc´s Sections

        /// <summary>
        /// Object Instance of lock Exclussion for variables
        /// </summary>
        private readonly object _searchingRepositoryAccessLock = new();
        /// <summary>
        /// Object Instance of lock Exclussion for variables
        /// </summary>
        private readonly object _instanceLock = new();
        /// <summary>
        /// Object Instance of lock Exclussion for variables
        /// </summary>
        private readonly object _validateLock = new();

        #endregion Locks for Snyc´s Sections

        #region Propertys Injections

        /// <summary>
        /// Assigning this property immediately starts loading the default first and last
        /// selections, so SearchRepository must already be set beforehand, as the parameterized
        /// constructor does.
        /// </summary>
        public object[] ParametersData
        {
            get => _parametersData;
            set
            {
                _parametersData = value;
                InitializeAsynchronousData();
            }
        }

        /// <summary>
        /// Optional filter applied to every approximate search result and handed to the F3 dialog;
        /// null means no filtering.
        /// </summary>
        public Func<Search, bool> AnyConditionToApplicate { get; private set; }

        #endregion Propertys Injections

        #region Propertys

        /// <summary>
        /// Busy flags read by CanTextChanged: while any flag except IsExecutingSearch is true,
        /// text-change commands are refused, whereas IsExecutingSearch only tells Enter whether it
        /// must wait on the signal.
        /// </summary>
        public bool IsExecutingInitializeAsynchronousData { get; private set; }
        public bool IsExecutingEnterCommand { get; private set; }
        public bool IsExecutingSelectDgvCommand { get; private set; }
        public bool IsExecutingF3Command { get; private set; }
        public bool IsExecutingValidate { get; private set; }
        public bool IsExecutingSearch { get; private set; }

        /// <summary>
        /// Never returns null to bindings: when the backing list is cleared, the getter hands out a
        /// fresh empty list instead.
        /// </summary>
        public List<Search> SearchList
        {
            get => _searchList ?? new List<Search>();
            set
            {
                _searchList = value;
                OnPropertyChanged("SearchList");
            }
        }
        /// <summary>
        /// Falls back to the first result when nothing was picked explicitly, so after each search
        /// the top element counts as the current item.
        /// </summary>
        public Search SearchItem
        {
            get => _searchItem ?? _searchList?.FirstOrDefault() ?? null;
            set
            {
                _searchItem = value;
                OnPropertyChanged("SearchItem");
            }
        }

        #region Element Selected Initial

        /// <summary>
        /// Without an explicit selection this falls back to the first element of the current result
        /// list, and to null while that list is cleared.
        /// </summary>
        public Search SearchSelectInitial
        {
            get => _searchSelectInitial ?? _searchList?.FirstOrDefault() ?? null;
            set
            {
                _searchSelectInitial = value;
                OnPropertyChanged("SearchSelectInitial");
            }
        }
        public bool IsOpenPopUpInitial
        {
            get => _isOpenPopUpInitial;
            set
            {
                _isOpenPopUpInitial = value;
                OnPropertyChanged("IsOpenPopUpInitial");
            }
        }

        #endregion Element Selected Initial

        #region Element Selected Final

        /// <summary>
        /// Falls back to the last element of the current result list, mirroring the initial
        /// selection.
        /// </summary>
        public Search SearchSelectFinal
        {
            get => _searchSelectFinal ?? _searchList?.LastOrDefault() ?? null;
            set
            {
                _searchSelectFinal = value;
                OnPropertyChanged("SearchSelectFinal");
            }
        }
        public bool IsOpenPopUpFinal
        {
            get => _isOpenPopUpFinal;
            set
            {
                _isOpenPopUpFinal = value;
                OnPropertyChanged("IsOpenPopUpFinal");
            }
        }

        #endregion Element Selected Final

        #region Commands

        public ICommand TextChangedCommand { get; private set; }
        public ICommand DownCommand { get; private set; }
        public ICommand F3Command { get; private set; }
        public ICommand SelectDgvCommand { get; private set; }
        public ICommand EnterCommand { get; private set; }

        #endregion Commands

        #region Repository

        public ISearchRepository SearchRepository { get; private set; }

        #endregion Repository

        #endregion Propertys

        #region Propertys Backing

        private List<Search> _searchList;
        private Search _searchItem;
        private Search _searchSelectInitial;
        private bool _isOpenPopUpInitial;
        private Search _searchSelectFinal;
        private bool _isOpenPopUpFinal;

        #endregion Propertys Backing

        /// <summary>
        /// Load for Asynchronous the data's first and last
        /// </summary>
        private async void InitializeAsynchronousData()
        {
            try
            {
                Task<Search?> GetFirst;
                Task<Search?> GetLast;
                Search? searchFirst;
                Search? searchLast;

                lock (_instanceLock)
                {
                    IsExecutingInitializeAsynchronousData = true;
                    // Gives the repository its own copy of the parameter array instead of the
                    // array held by the property.
                    object[] paramsRepository = ParametersData.ToArray();
                    GetFirst = SearchRepository.GetFirstElement(paramsRepository);
                    GetLast = SearchRepository.GetLastElement(paramsRepository);
                }

                searchFirst = await GetFirst;
                searchLast = await GetLast;

                lock (_instanceLock)
                {
                    SearchSelectInitial = searchFirst;
                    SearchSelectFinal = searchLast;
                }
            }
            catch (Exception ex)
            {
                Configuracion.GuardarError("TrowIn:" + GetType().Name + ".InitializeAsynchronousData_ErrorMessage:" + ex.Message);
            }
            finally
            {
                // Cleared in finally so that a failed load does not leave text-change commands
                // blocked forever.
                lock (_instanceLock)
                {
                    IsExecutingInitializeAsynchronousData = false;
                }
            }
        }

        /// <summary>
        /// Default Builder for Instance's Parameters
        /// </summary>
        /// <param name="searchRepository">Repository's Instance for use</param>
        public SearchAproximationViewModel(ISearchRepository searchRepository, Func<Search, bool>? AnyConditionToApplicate = null, params object[] data)
            : this()
        {
            this.AnyConditionToApplicate = AnyConditionToApplicate;
            SearchRepository = searchRepository;
            ParametersData = data;

        }

        /// <summary>
        /// Optional Builder to use Buttons F3
        /// </summary>
        public SearchAproximationViewModel()
        {
            _debounceTimer = new DispatcherTimer
            { Interval = TimeSpan.FromMilliseconds(100) };
            _debounceTimer.Tick += OnDebounceTimerTick;

            TextChangedCommand = new RelayCommand<TextBox?>(ExecuteTextChangedCommand, CanTextChanged);
            DownCommand = new RelayCommand<DataGrid?>(ExecuteDownCommand);
            F3Command = new RelayCommand<TextBox?>(ExecuteF3Command);
            SelectDgvCommand = new RelayCommand<TextBox?>(ExecuteSelectDgvCommand);
            EnterCommand = new RelayCommand<TextBox?>(ExecuteEnterCommand, CanEnterCommand);
        }

        #region Commands Methods

        /// <summary>
        /// Validate before Detonate for <see cref="TextChangedCommand"/>
        /// </summary>
        private bool CanTextChanged(TextBox? textBox)
        {
            // The TextBox must have a DataContext; a null TextBox also fails this test.
            bool isParameterValid = textBox?.DataContext != null;
            // IsExecutingSearch is deliberately not part of this check, so typing during a running
            // search still restarts the debounce and cancels the older query.
            bool isOtherExecutionRunning = IsExecutingF3Command
                                        || IsExecutingEnterCommand
                                        || IsExecutingSelectDgvCommand
                                        || IsExecutingInitializeAsynchronousData
                                        || IsExecutingValidate;
            return isParameterValid && !isOtherExecutionRunning;
        }
        /// <summary>
        /// Command triggered when text in <see cref="TextBox"/> changes
        /// </summary>
        private void ExecuteTextChangedCommand(TextBox? textBox)
        {
            if (!IsExecutingSearch)
                IsExecutingSearch = true;

            lock (_instanceLock)
            {
                signal.Reset();
                _debounceTimer?.Stop();

                // Because the list is cleared first, SearchSelectInitial and SearchSelectFinal
                // below return only an explicit selection, not a list fallback.
                SearchList = null;
                SearchItem = null;

                switch (textBox.Name)
                {
                    case "TbElementInitial":
                        if (SearchSelectInitial != null)
                        {
                            // The selected object is changed in place to Id -1 and an empty name,
                            // so typed text no longer counts as a chosen element until a new one
                            // is picked or ValidateOrReplaceWithValidElement replaces it.
                            SearchSelectInitial.Id = -1;
                            SearchSelectInitial.Name = "";
                        }
                        IsOpenPopUpInitial = true;
                        break;
                    case "TbElementFinal":
                        if (SearchSelectFinal != null)
                        {
                            SearchSelectFinal.Id = -1;
                            SearchSelectFinal.Name = "";
                        }
                        IsOpenPopUpFinal = true;
                        break;
                }

                // The tick handler reads the TextBox back from the timer's Tag, since the Tick
                // event carries no command parameter.
                _debounceTimer.Tag = textBox;
                // Cancels the in-flight query of the previous tick so its results are discarded
                // when it completes.
                _cancelTokenPreviewSearch?.Cancel();

                _debounceTimer.Start();
            }
        }
        /// <summary>
        /// Tick Event of <see cref="DispatcherTimer"/> 
        /// </summary>
        private async void OnDebounceTimerTick(object? sender, EventArgs e)
        {
            CancellationTokenSource? tickTokenSource = null;
            try
            {
                _debounceTimer?.Stop();
                var cancellationTokenSource = new CancellationTokenSource();
                tickTokenSource = cancellationTokenSource;

                // Text and name are read here on the UI thread, before the search runs, so the
                // query uses the text as it was when typing paused.
                var textBox = ((TextBox)((DispatcherTimer)sender!).Tag);
                var keySearch = textBox.Text;
                var textBoxName = textBox.Name;

                // The query starts before its token source is published, so a cancel issued during
                // this gap still targets the previous tick's source.
                var task = GetListAproxSearch(keySearch, cancellationTokenSource);

                var cancellationToken = cancellationTokenSource.Token;

                lock (_instanceLock)
                {
                    _cancelTokenPreviewSearch = cancellationTokenSource;
                }

                var (searchList, searchItem) = await task;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    Console.WriteLine("Dispatcher Invoke - TextBox:" + textBoxName + " - Parámetro: " + keySearch);
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        SearchList = searchList;
                        SearchItem = searchItem;
                    }
                });
            }
            catch (TaskCanceledException)
            {
                // Silenciar la excepción cuando la tarea se cancela
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                lock (_instanceLock)
                {
                    // This runs on success, cancellation and failure alike. A waiting Enter thread
                    // is released once the latest tick ends, with no newer keystroke pending.
                    if (!_debounceTimer.IsEnabled && ReferenceEquals(_cancelTokenPreviewSearch, tickTokenSource))
                    {
                        IsExecutingSearch = false;
                        signal.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Command triggered when <see cref="Key.Down"/> is pressed to navigate the showing data
        /// </summary>
        private void ExecuteDownCommand(DataGrid? dataGrid)
        {
            lock (_instanceLock)
            {
                lock (_searchingRepositoryAccessLock)
                {
                    try
                    {
                        dataGrid?.Focus();
                        if ((dataGrid?.SelectedCells?.Count ?? 0) > 0)
                            dataGrid!.CurrentCell = dataGrid!.SelectedCells[0];
                        else if ((dataGrid?.Items?.Count ?? 0) > 0)
                        {
                            dataGrid!.SelectedItem = dataGrid!.Items[0];
                            dataGrid!.CurrentCell = dataGrid!.SelectedCells[0];
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        MessageBox.Show("Ocurrió un error en la selección automática de un elemento \n seleccione manualmente un elemento para poder desplazarse por los resultados",
                                        "Error de selección Automática",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                    }
                }
            }
        }
        /// <summary>
        /// Validate before Detonate for <see cref="EnterCommand"/>
        /// </summary>
        private bool CanEnterCommand(TextBox? obj) => !IsExecutingEnterCommand;
        /// <summary>
        /// Command triggered when Enter is pressed
        /// </summary>
        private void ExecuteEnterCommand(TextBox? param)
        {
            bool executingSearch;

            lock (_instanceLock)
            {
                IsExecutingEnterCommand = true;
                executingSearch = IsExecutingSearch;
            }

            Thread thread = new(() =>
            {
                if (executingSearch) signal.WaitOne();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    lock (_instanceLock)
                    {
                        try
                        {
                            Console.WriteLine("Acceso a enter");
                            // Enter with no result item while a popup is open closes both popups
                            // and selects all the text so the user can retype.
                            if (SearchItem == null && (IsOpenPopUpInitial || IsOpenPopUpFinal))
                            {
                                IsOpenPopUpInitial = false;
                                IsOpenPopUpFinal = false;

                                SelectTextBoxAll(param!);

                            }
                            else if (IsOpenPopUpFinal)
                            {
                                // With the final popup open, the highlighted result is copied by
                                // Clone into the final selection, so later edits to the list item
                                // do not change it.
                                SearchSelectFinal = (Search)SearchItem?.Clone()!;
                                SelectTextBox(param!);
                                IsOpenPopUpFinal = false;
                            }
                            else
                            {
                                // Enter in the final box always advances focus to the next
                                // control, whichever branch follows.
                                if (param!.Name.Equals("TbElementFinal"))
                                    param.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                                if (IsOpenPopUpInitial)
                                {
                                    SearchSelectInitial = (Search)SearchItem!.Clone()!;                                                                       
                                    SelectTextBox(param!);
                                    IsOpenPopUpInitial = false;
                                }
                                else if (param.Name.Equals("TbElementInitial"))
                                {
                                    // With the popup closed, Enter in the initial box makes the
                                    // final selection match it: with codes "A" and "B", the final
                                    // becomes a clone of "A"; with equal codes it is left alone.
                                    if (SearchSelectInitial?.Code != SearchSelectFinal?.Code)
                                        SearchSelectFinal = (Search)SearchSelectInitial?.Clone()!;
                                    param.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Configuracion.GuardarError("TrowIn:" + GetType().Name + ".ExecuteEnterCommand_ErrorMessage:" + ex.Message);
                        }
                        finally
                        {
                            IsExecutingEnterCommand = false;
                        }
                    }
                });
            });

            thread.Start();
        }
        /// <summary>
        /// Command triggered when SelectionChanged elemet in <see cref="DataGrid"/>
        /// </summary>
        private void ExecuteSelectDgvCommand(TextBox? param)
        {
            lock (_instanceLock)
            {
                try
                {
                    IsExecutingSelectDgvCommand = true;
                    _cancelTokenPreviewSearch?.Cancel();

                    lock (_searchingRepositoryAccessLock)
                    {
                        if (SearchItem == null)
                        {
                            // With no item selected, the text is fully selected so the user can
                            // type a new search.
                            SelectTextBoxAll(param!);
                        }
                        else
                        {
                            if (param!.Name.Equals("TbElementInitial"))
                            {
                                // param.Tag is set to false only when the selected code differs
                                // from the current selection; picking the element already chosen
                                // leaves Tag unchanged.
                                if (!SearchSelectInitial.Code.Equals(SearchItem?.Code ?? string.Empty))
                                    param.Tag = false;
                                SearchSelectInitial = (Search)SearchItem?.Clone()!;
                                IsOpenPopUpInitial = false;
                            }
                            else if (param.Name.Equals("TbElementFinal"))
                            {
                                if (!(SearchItem?.Code?.Equals(SearchSelectFinal?.Code ?? string.Empty) ?? false))
                                    param.Tag = false;
                                SearchSelectFinal = (Search)SearchItem?.Clone()!;
                                IsOpenPopUpFinal = false;
                            }
                            SelectTextBox(param!);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Configuracion.GuardarError("TrowIn:" + GetType().Name + ".ExecuteSelectDgvCommand_ErrorMessage:" + ex.Message);
                }
                finally
                {
                    IsExecutingSelectDgvCommand = false;
                }
            }
        }
        /// <summary>
        /// Command triggered when <see cref="Key.F3"/> is pressed to open a Dialog for Help Select an Element
        /// </summary>
        private void ExecuteF3Command(TextBox? param)
        {
            lock (_instanceLock)
            {
                try
                {
                    IsExecutingF3Command = true;
                    _cancelTokenPreviewSearch?.Cancel();

                    lock (_searchingRepositoryAccessLock)
                    {
                        // Clears the list before opening the dialog, so the grid no longer shows
                        // results of the cancelled search.
                        SearchList = null;
                        SearchItem = null;

                        var dialog = new SearchF3View(SearchRepository, AnyConditionToApplicate, param!.Text, ParametersData);
                        if (dialog?.ShowDialog() ?? false)
                        {
                            var itemSelected = (Search)dialog.Item?.Clone()!;

                            if (param!.Name.Equals("TbElementInitial"))
                            {
                                SearchSelectInitial = (Search)itemSelected?.Clone()!;
                            }
                            else if (param.Name.Equals("TbElementFinal"))
                            {
                                SearchSelectFinal = (Search)itemSelected?.Clone()!;
                            }

                            SelectTextBox(param);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Configuracion.GuardarError("TrowIn:" + GetType().Name + ".ExecuteF3Command_ErrorMessage:" + ex.Message);
                }
                finally
                {
                    IsExecutingF3Command = false;
                }
            }
        }

        #endregion Commands Methods

        #region Complementary Methods

        /// <summary>
        /// Runs the repository query on a pool thread. The token passed to Task.Run keeps the work
        /// from starting if it is already cancelled, and the lock allows one query at a time, so
        /// overlapping ticks run one after another. Returns the filtered list and its first
        /// element, or two nulls without a repository.
        /// </summary>
        private Task<(List<Search?>? searchList, Search? searchItem)> GetListAproxSearch(string keySearch, CancellationTokenSource? cancellationTokenSource)
        {
            return Task.Run(() =>
            {
                lock (_searchingRepositoryAccessLock)
                {
                    ISearchRepository? repository = SearchRepository;

                    Console.WriteLine(string.Format("Detonación Repositorio - Clave Búsqueda: {0} - Identificador Cancelación: {1}", keySearch, cancellationTokenSource!.Token.GetHashCode()));
                    // A null key is sent as an empty string; the token lets the repository abandon
                    // a superseded query.
                    IEnumerable<Search?>? iList = repository?.GetElementsSearch(keySearch ?? "", cancellationTokenSource?.Token ?? default, ParametersData);

                    if (AnyConditionToApplicate != null)
                        iList = iList?.Where(AnyConditionToApplicate);

                    // Materialized inside the lock, so any deferred repository enumeration and the
                    // filter both finish before another query may start.
                    List<Search?>? listSearch = iList?.ToList();

                    if (cancellationTokenSource!.Token.IsCancellationRequested)
                        Console.WriteLine(string.Format("Cancelación Repositorio - Clave Búsqueda: {0} - Identificador Cancelación: {1}", keySearch, cancellationTokenSource.Token.GetHashCode()));

                    return (listSearch, listSearch?.FirstOrDefault());
                }
            }, cancellationTokenSource?.Token ?? default);
        }

        #endregion Complementary Methods

        #region Component Validate

        /// <summary>
        /// Re-reads both selections by Id and keeps each one the repository still returns; where
        /// the lookup gives null, as it may for the Id -1 that typing sets, the first or last
        /// element is used instead. Both lookups are started before either is awaited, and failures
        /// are logged, not thrown.
        /// </summary>
        public async Task ValidateOrReplaceWithValidElement()
        {
            try
            {
                Task<Search?> getByIdInitial;
                Task<Search?> getByIdFinal;
                object[] paramsRepository;
                Search? itemInitial;
                Search? itemFinal;
                Search? searchInitial;
                Search? searchFinal;

                lock (_instanceLock)
                {
                    IsExecutingValidate = true;
                    // A missing selection is looked up with Id -1, the same value that typing
                    // assigns.
                    var searchIdInitial = SearchSelectInitial?.Id ?? -1;
                    var searchIdFinal = SearchSelectFinal?.Id ?? -1;
                    paramsRepository = ParametersData.ToArray();
                    getByIdInitial = SearchRepository?.GetElementById(searchIdInitial)!;
                    getByIdFinal = SearchRepository?.GetElementById(searchIdFinal)!;
                }

                itemInitial = await getByIdInitial;
                itemFinal = await getByIdFinal;

                // The fallback queries pass the copied parameters, but the lookups by Id above do
                // not use them.
                if (itemInitial == null)
                    searchInitial = await SearchRepository?.GetFirstElement(paramsRepository)!;
                else searchInitial = itemInitial;

                if (itemFinal == null)
                    searchFinal = await SearchRepository?.GetLastElement(paramsRepository)!;
                else searchFinal = itemFinal;

                lock (_instanceLock)
                {
                    SearchSelectInitial = searchInitial;
                    SearchSelectFinal = searchFinal;
                }

            }
            catch (Exception ex)
            {
                Configuracion.GuardarError("TrowIn:" + GetType().Name + ".ValidateOrReplaceWithValidElement_ErrorMessage:" + ex.Message);
            }
            finally
            {
                // Clearing the flag in finally lets text-change commands run again even when
                // validation fails.
                lock (_instanceLock)
                {
                    IsExecutingValidate = false;
                }
            }
            
        }
      

        #endregion Component Validate
    }
#nullable restore
}
