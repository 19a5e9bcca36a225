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
using Tablero_Comercial.UI.Dialogs.SearchF3;

namespace Tablero_Comercial.UI.Components.SearchAproximation
{
    /// <summary>
    /// Backs a type-ahead search box: text changes are debounced, matches are fetched off the UI
    /// thread, Enter or the grid picks an item, F3 opens the detailed dialog, and validation falls
    /// back to the "none" item.
    /// </summary>
    class SearchAproximationSingleViewModel : ViewModelBase
    {
        /// <summary>
        /// Referencia para cancelar la tarea de obtención de la información aproximada de origen a la clave de búsqueda suministrada 
        /// </summary>
        private CancellationTokenSource _cancelTokenPreviewSearch;

        /// <summary>
        /// Clone source used by ValidateOrReplaceWithValidElement when the repository finds
        /// nothing; it stays null with the parameterless constructor.
        /// </summary>
        readonly Search objectRepresentNone;

        /// <summary>
        /// Reset when typing starts and set when a search ends; the Enter thread waits on it so
        /// Enter acts on the results of the last search.
        /// </summary>
        readonly EventWaitHandle signal = new AutoResetEvent(false);

        /// <summary>
        /// Every keystroke restarts this timer, so only text unchanged for 100 ms reaches the
        /// repository.
        /// </summary>
        readonly DispatcherTimer _debounceTimer;

        private object[] _parametersData;
        public object[] ParametersData
        {
            get { return _parametersData; }
            // Changing the parameters invalidates the current selection, so it goes back to the
            // "all" item.
            set { _parametersData = value; SearchSelect = Search.ObjectRepresentAll();}
        }

        public Func<Search, bool> AnyConditionToApplicate { get; private set; }

        public Action<Search> AnyActionOnSelect { get; private set; }

        public bool IsExecutingInitializeAsynchronousData { get; private set; }
        public bool IsExecutingEnterCommand { get; private set; }
        public bool IsExecutingSelectDgvCommand { get; private set; }
        public bool IsExecutingF3Command { get; private set; }
        public bool IsExecutingValidate { get; private set; }
        public bool IsExecutingSearch { get; private set; }

        private List<Search> _searchList;
        public IEnumerable<Search> SearchList
        {
            // Never returns null, so bindings and LINQ get an empty list while no search results
            // exist.
            get { return _searchList ?? new List<Search>(); }
            set { _searchList = (List<Search>)value; OnPropertyChanged("SearchList"); }
        }

        private Search _searchItem;
        public Search SearchItem
        {
            // With no explicit highlight, the first match counts as the highlighted item.
            get { return _searchItem ?? _searchList?.FirstOrDefault(); }
            set
            {
                _searchItem = value;
                OnPropertyChanged("SearchItem");
            }
        }

        private Search _searchSelect;
        public Search SearchSelect
        {
            get { return _searchSelect; }
            set
            {
                _searchSelect = value;
                OnPropertyChanged("SearchSelect");
            }
        }

        private bool _isOpenPopUp;
        public bool IsOpenPopUp
        {
            get { return _isOpenPopUp; }
            set { _isOpenPopUp = value; OnPropertyChanged("IsOpenPopUp"); }
        }

        public ICommand TextChangedCommand { get; private set; }

        public ICommand DownCommand { get; private set; }

        public ICommand F3Command { get; private set; }

        public ICommand SelectDgvCommand { get; private set; }

        public ICommand EnterCommand { get; private set; }

        public ISearchRepository SearchRepository { get; private set; }

        /// <summary>
        /// Serialises repository searches so two debounced searches never query at the same time.
        /// </summary>
        readonly object _searchingRepositoryAccessLock = new object();
        readonly object _instanceLock = new object();
        readonly object _validateLock = new object();

        /// <summary>
        /// Constructor para compilar por wpf
        /// </summary>
        public SearchAproximationSingleViewModel()
        {
            _debounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _debounceTimer.Tick += OnDebounceTimerTick;

            SearchSelect = Search.ObjectRepresentAll();

            TextChangedCommand = new RelayCommand<TextBox>(ExecuteTextChangedCommand, CanTextChanged);
            DownCommand = new RelayCommand<DataGrid>(ExecuteDownCommand);
            F3Command = new RelayCommand<TextBox>(ExecuteF3Command);
            SelectDgvCommand = new RelayCommand<TextBox>(ExecuteSelectDgvCommand);
            EnterCommand = new RelayCommand<TextBox>(ExecuteEnterCommand, CanEnterCommand);
        }

        /// <summary>
        /// ParametersData is assigned before SearchSelect, because its setter overwrites
        /// SearchSelect with the "all" item; the order makes the "none" item the start value.
        /// </summary>
        public SearchAproximationSingleViewModel(
            ISearchRepository searchRepository,
            Search ObjectRepresentNone,
            Func<Search, bool> AnyConditionToApplicate = null,
            Action<Search> AnyActionOnSelect = null,
            params object[] parametersData) : this()
        {
            this.AnyConditionToApplicate = AnyConditionToApplicate;
            this.AnyActionOnSelect = AnyActionOnSelect;
            SearchRepository = searchRepository;
            ParametersData = parametersData;
            SearchSelect = (Search)ObjectRepresentNone?.Clone();
            objectRepresentNone = ObjectRepresentNone;
        }

        /// <summary>
        /// Typing is ignored while a selection, F3 dialog, initial load or validation is running,
        /// because those set the text themselves.
        /// </summary>
        private bool CanTextChanged(TextBox textBox)
        {
            return textBox?.DataContext != null
                && !IsExecutingF3Command
                && !IsExecutingEnterCommand
                && !IsExecutingSelectDgvCommand
                && !IsExecutingInitializeAsynchronousData
                && !IsExecutingValidate;
        }

        /// <summary>
        /// Clears the previous results and the selected item on every keystroke so no stale match
        /// can be picked while the new search runs.
        /// </summary>
        private void ExecuteTextChangedCommand(TextBox textBox)
        {
            if (!IsExecutingSearch)
            {
                IsExecutingSearch = true;
            }

            lock (_instanceLock)
            {
                signal.Reset();

                _debounceTimer.Stop(); // Detener cualquier temporizador en curso

                // Resetear la información de busqueda coincidente en caso de cambio en el valor buscado
                SearchList = null;
                SearchItem = null;
                // Edits the current SearchSelect object in place; because selections are stored as
                // clones, the repository items are not changed.
                if (SearchSelect != null)
                {
                    SearchSelect.Id = -1;
                    SearchSelect.Name = "";
                }

                IsOpenPopUp = true;

                _debounceTimer.Tag = textBox; // Guardar la referencia al texto modificado por el evento
                // Cancels the search started by the previous tick so its late result is dropped.
                _cancelTokenPreviewSearch?.Cancel(); //Si la tarea de operación no se ha iniciado procede a cancelar el paso previo de obtención de falso objeto de búsqueda (ejecución 1.)

                _debounceTimer.Start();
            }
        }

        private async void OnDebounceTimerTick(object sender, EventArgs e)
        {
            string name, text;
            CancellationToken cancellationToken;
            CancellationTokenSource cts = null;

            try
            {
                // Stops the timer so one pause in typing runs a single search.
                _debounceTimer?.Stop(); // Considerar detener el timer durante la búsqueda silenciosa (ejecución 2.)

                TextBox textBox = (TextBox)((DispatcherTimer)sender).Tag;

                text = textBox.Text;
                name = textBox.Name;

                // Obtener texto aproximado de la búsqueda por cada cambio de letra o caracter del texto búsqueda (search asíncrono)
                cts = new CancellationTokenSource();

                cancellationToken = cts.Token;

                Task<(List<Search> elementosLista, Search elementItem)> searchTask = GetListAproxSearch(text, cts);

                lock (_instanceLock)
                {
                    // Stored under the lock so typing, Enter, F3 and grid selection can cancel
                    // this search.
                    _cancelTokenPreviewSearch = cts; //Generar referencia del cts para cancelar la operación posterior (ejecución 1.)
                }

                (List<Search> elementosLista, Search elementItem) = await searchTask;

                //Cambiar tipo para que permita acceder a la interfaz gráfica - proceso síncrono
                Application.Current.Dispatcher.Invoke(() =>
                {
                    System.Console.WriteLine("Dispatcher Invoke - TextBox:" + name + " - Parámetro: " + text);
                    // The search ran on a pool thread; results are written on the UI thread and
                    // only if nothing cancelled the search meanwhile.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        SearchList = elementosLista;
                        SearchItem = elementItem;
                    }
                });
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
            finally
            {
                // Desbloquear el hilo bloqueado
                lock (_instanceLock)
                {
                    // Runs even after cancellation or an error, so a waiting Enter thread is
                    // released, unless a newer keystroke has already scheduled or started another
                    // search.
                    if (!_debounceTimer.IsEnabled && ReferenceEquals(_cancelTokenPreviewSearch, cts))
                    {
                        IsExecutingSearch = false;
                        signal.Set();
                    }
                }
            }
        }

        /// <summary>
        ///  Comando para enviar el foco a la lista de objetos aproximados
        /// </summary>
        /// <param name="DataGrid"></param>
        private void ExecuteDownCommand(DataGrid dataGrid)
        {
            lock (_instanceLock)
            {
                try
                {
                    dataGrid?.Focus();
                    // Moves keyboard focus into the grid on the existing selection, or on the
                    // first row when nothing is selected.
                    if (dataGrid?.SelectedCells?.Count > 0)
                    {
                        dataGrid.CurrentCell = dataGrid.SelectedCells[0];
                    }
                    else if (dataGrid?.Items?.Count > 0)
                    {
                        dataGrid.SelectedItem = dataGrid.Items[0];
                        // SelectedCells can still be empty right after SelectedItem is set; the
                        // ArgumentOutOfRangeException handler below covers that case.
                        dataGrid.CurrentCell = dataGrid.SelectedCells[0];
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    MessageBox.Show("Ocurrió un error en la selección automática de un elemento \n seleccione manualmente un elemento para poder desplazarse por los resultados", 
                        "Error de selección Automática",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        private bool CanEnterCommand(TextBox obj)
        {
            return !IsExecutingEnterCommand;
        }

        /// <summary>
        /// Evento para procesar los datos de búsqueda al presionar la tecla enter con el cursor dentro del campo de texto
        /// </summary>
        /// <param name="Textbox"></param>
        private void ExecuteEnterCommand(TextBox param)
        {
            
            // Snapshot under the lock decides whether the worker thread has to wait for the
            // running search.
            bool isExecutingSearch;

            lock (_instanceLock)
            {
                IsExecutingEnterCommand = true;
                isExecutingSearch = IsExecutingSearch;
            }

            // A separate thread is used because waiting on the signal on the UI thread would block
            // the tick that sets it.
            System.Threading.Thread hilo = new System.Threading.Thread((ThreadStart)delegate
            {

                if (isExecutingSearch)
                {
                    signal.WaitOne();
                }

                {
                    // Cambiar tipo para que permita acceder a la interfaz gráfica - proceso síncrono
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        lock (_instanceLock)
                        try
                        {
                            System.Console.WriteLine("Acceso a enter");
                            IsExecutingEnterCommand = true;
                            _cancelTokenPreviewSearch?.Cancel(); //Si la tarea de operación no se ha iniciado procede a cancelar el paso previo de obtención de falso objeto de búsqueda (ejecución 1.)

                            // With the popup open and no match, Enter keeps the text and closes
                            // the list; with a match it selects a clone; with the popup closed it
                            // only moves focus on from the TbElementInitial box.
                            if (this.SearchItem == null && IsOpenPopUp)
                            {
                                IsOpenPopUp = false;
                                SelectTextBoxAll(param);
                            }
                            else if (IsOpenPopUp)
                            {
                                this.SearchSelect = (Search)this.SearchItem.Clone();
                                SelectTextBox(param);
                                IsOpenPopUp = false;
                            }
                            else
                            {
                                if (param.Name.Equals("TbElementInitial"))
                                {
                                    param.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                }
                            }

                            //Ejecutar acción especifica despues de la selección del control
                            AnyActionOnSelect?.Invoke(this.SearchSelect);
                        }
                        catch (Exception e)
                        {
                            // Errors are logged rather than shown, and the finally below still
                            // clears the Enter flag.
                            Configuracion.GuardarError("TrowIn:"+ GetType().Name + ".ExecuteEnterCommand_ErrorMessage:" + e.Message);
                            return;
                        }
                        finally
                        {
                            IsExecutingEnterCommand = false;
                        }
                    });
                }
            });

            hilo.Start();
        }

        /// <summary>
        /// Evento de despliegue de información detallada al presionar la tecla F3 con el cursor dentro del campo de texto
        /// </summary>
        private void ExecuteF3Command(TextBox param)
        {
            lock (_instanceLock)
            {
                try
                {
                    IsExecutingF3Command = true;

                    _cancelTokenPreviewSearch?.Cancel(); //Si la tarea de operación no se ha iniciado procede a cancelar el paso previo de obtención de falso objeto de búsqueda (ejecución 1.)

                    //Resetear las dependencias relacionales
                    SearchList = null;
                    SearchItem = null;

                    // ShowDialog blocks inside the lock, so other locked commands wait until the
                    // dialog closes.
                    SearchF3View searchF3View = new SearchF3View(SearchRepository, AnyConditionToApplicate, param.Text, ParametersData);

                    if (searchF3View?.ShowDialog() == true)
                    {
                        // A confirmed dialog with no item leaves SearchSelect null.
                        this.SearchSelect = (Search)searchF3View.Item?.Clone();
                        SelectTextBox(param);
                        AnyActionOnSelect?.Invoke(this.SearchSelect);
                    }
                }
                catch (Exception ex)
                {
                    Configuracion.GuardarError("TrowIn:" + GetType().Name + ".ExecuteF3Command_ErrorMessage:" + ex.Message);
                    return;
                }
                finally
                {
                    IsExecutingF3Command = false;
                }
            }
        }

        /// <summary>
        /// Evento de selección de un elemento aproximado desde la lista al presionar la tecla Enter con el cursor sobre la lista mencionada
        /// </summary>
        private void ExecuteSelectDgvCommand(TextBox param)
        {
            lock (_instanceLock)
            {
                try
                {
                    IsExecutingSelectDgvCommand = true;

                    _cancelTokenPreviewSearch?.Cancel(); //Si la tarea de operación no se ha iniciado procede a cancelar el paso previo de obtención de falso objeto de búsqueda (ejecución 1.)

                    // Pressing Enter in the grid with no item only reselects the text and keeps
                    // the popup open.
                    if (SearchItem == null)
                    {
                        SelectTextBoxAll(param);
                    }
                    else
                    {
                        // Stored as a clone so that the in-place edits made while typing never
                        // touch list items.
                        this.SearchSelect = (Search)this.SearchItem?.Clone();
                        IsOpenPopUp = false;
                        SelectTextBox(param);
                    }

                    //Ejecutar acción especifica despues de la selección del control
                    AnyActionOnSelect?.Invoke(this.SearchSelect);
                }
                catch (Exception ex)
                {
                    Configuracion.GuardarError("TrowIn:" + GetType().Name + ".ExecuteSelectDgvCommand_ErrorMessage:" + ex.Message);
                    return;
                }
                finally
                {
                    IsExecutingSelectDgvCommand = false;
                }
            }
        }

        /// <summary>
        /// Obtiene coincidencias de elemento por una clave proporcionada y una referencia de cancelación de tarea retornando una tupla con la lista de elementos coincidentes y un elemento auto seleccionado
        /// </summary>
        /// <param name="keySearch">Clave de coincidencia para la búsqueda</param>
        /// <param name="cancellationTokenSource">Referencia a la cancelación de tarea de ejecución</param>
        /// <returns></returns>
        private Task<(List<Search> elementosLista, Search elementItem)> GetListAproxSearch(string keySearch, CancellationTokenSource cancellationTokenSource)
        {
            // Cancelling before the task starts makes awaiting it throw TaskCanceledException,
            // which the tick handler treats as a silent stop.
            return Task.Run(() =>
            {
                lock (_searchingRepositoryAccessLock)
                {
                    //Detonación del repositorio
                    System.Console.WriteLine("Detonación Repositorio - Clave Búsqueda: {0} - Identificador Cancelación: {1}",
                        keySearch,
                        cancellationTokenSource.Token.GetHashCode());

                    // A null repository or an empty result yields a null list and a null item
                    // instead of an exception.
                    IEnumerable<Search> elementosLista = SearchRepository?.GetElementsSearch(keySearch ?? "", cancellationTokenSource?.Token ?? default, ParametersData);

                    IEnumerable<Search> condition = AnyConditionToApplicate != null ? elementosLista?.Where(AnyConditionToApplicate) : elementosLista;

                    List<Search> elementosFinalLista = condition?.ToList();

                    // Cancellation after the query has run is only logged here; the tick handler
                    // drops the result.
                    if (cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        //Cancelación por parte del cliente
                        System.Console.WriteLine("Cancelación Repositorio - Clave Búsqueda: {0} - Identificador Cancelación: {1}",
                        keySearch,
                        cancellationTokenSource.Token.GetHashCode());
                    }

                    Search elementItem = elementosFinalLista?.FirstOrDefault();
                    return (elementosFinalLista, elementItem);
                }
            }, cancellationTokenSource?.Token ?? new CancellationToken());
        }

        /// <summary>
        /// Extrae la información de búsqueda coincidente con el objeto de control de busqueda aproximada 
        /// en caso de no coincidir remplaza el valor con un elemento previamente predeterminado
        /// </summary>
        public async Task ValidateOrReplaceWithValidElement()
        {
            try
            {
                //Se extrae el resultado de la tarea 
                Task<Search> taskSelectedElemnt;

                lock (_instanceLock)
                {
                    IsExecutingValidate = true;

                    // -1 is the id used when nothing is selected, the same value set while typing.
                    int codigoArticuloFind = SearchSelect?.Id ?? -1;

                    System.Console.WriteLine("Validación Repositorio - Clave Búsqueda: {0}",
                    codigoArticuloFind);

                    object[] parameters = (object[])ParametersData.ToArray();

                    // A null repository gives a null task; awaiting it throws and the error is
                    // logged below.
                    taskSelectedElemnt = SearchRepository?.GetElementById(codigoArticuloFind);
                }

                Search selectedElement = await taskSelectedElemnt;

                lock (_instanceLock)
                {
                    //Se evalua el resultado de respuesta de la tarea
                    SearchSelect = selectedElement ?? (Search)objectRepresentNone.Clone();
                }

                return;
            }
            catch (Exception ex)
            {
                Configuracion.GuardarError("TrowIn:" + GetType().Name + ".ValidateOrReplaceWithValidElement_ErrorMessage:" + ex.Message);
                return;
            }
            finally
            {
                lock (_instanceLock)
                {
                    IsExecutingValidate = false;
                }
            }
        }
    }
}
