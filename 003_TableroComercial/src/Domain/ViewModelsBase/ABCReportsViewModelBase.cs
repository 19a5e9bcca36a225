/*
 * Computes an ABC (Pareto) classification of sales for agents, products or customers over a date
 * range, with totals, and exports the result to Excel. A calculate run builds a filter and reads
 * movements through DocumentRepository, then aggregates them with UseMovementRecordsProcessor. It
 * ranks the converted rows once per measure in ListOfRepresentation and merges the rankings into
 * one row per Id. A representation change then copies the chosen measure's rank figures onto each
 * row's visible fields and re-sorts the grid. Three busy flags disable the combo and command
 * checks while work runs. Export names its file from the filter that the last successful
 * calculation stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.UI.Components.ActionCancelButtons;
using Tablero_Comercial.UI.Components.DynamicTotalBar;
using Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel;
using Tablero_Comercial.UI.Dashboard.SalesandTops;

namespace Tablero_Comercial.Domain.ViewModelsBase
{
    /// <summary>
    /// SelChangeCommand is read in ExecuteCalculateCommand's finally block and ListOfRepresentation
    /// during calculation, so both must be set before a calculation runs.
    /// </summary>
    internal abstract class ABCReportsViewModelBase : ViewModelBase
    {
        #region Protected Members

        /// <summary>
        /// Chooses the classifier set, the movement transform and aggregation, the ABCEntity
        /// conversion and the export file label; a value other than Agent, Product or Customer
        /// leaves the filter's Classification and the file label unset.
        /// </summary>
        protected ByWay EntityFromABC;

        /// <summary>
        /// Snapshot of the filter used by the last calculation; export reads its dates for the file
        /// name, and it is reset to null when a calculation fails or is cancelled.
        /// </summary>
        protected FilterAnalysisABC _lastFilterAnalisisABC;
        /// <summary>
        /// Backing fields for the busy flags; writing them directly skips the
        /// IsEnabledComboRepresentation notification, so code goes through the wrapper properties.
        /// </summary>
        private bool isExecutingCalculate;
        private bool isExecutingExport;
        protected bool isExecutingSelChange;

        private UseClassifiers _useClassifiersContext;

        private ProgressBarWithDescriptionLabelViewModel _progressBarContext;
        private ActionCancelButtonsViewModel _calculateCancelContext;
        private ActionCancelButtonsViewModel _exportCancelContext;

        private DynamicTotalBarViewModel _dynamicTotalBarContext;

        private DateTime _initialDate;
        private DateTime _finalDate;

        private List<ItemComboEnum> _listOfRepresentation;
        private ItemComboEnum _itemOfRepresentation;

        private bool _IsCheckedIncludeInactive;
        private List<ABCEntity> _dgvList;
        private ABCEntity _itemSelDgv;

        #endregion
        #region Public Members

        /// <summary>
        /// The setter notifies IsEnabledComboRepresentation rather than its own name, so any change
        /// to the flag makes the bound combo re-read its enabled state.
        /// </summary>
        protected bool _isExecutingCalculate
        {
            get => isExecutingCalculate;
            set
            {
                isExecutingCalculate = value;
                OnPropertyChanged("IsEnabledComboRepresentation");
            }
        }
        /// <summary>
        /// Same pattern as _isExecutingCalculate, raised around the export run.
        /// </summary>
        protected bool _isExecutingExport
        {
            get => isExecutingExport;
            set
            {
                isExecutingExport = value;
                OnPropertyChanged("IsEnabledComboRepresentation");
            }
        }
        /// <summary>
        /// Set for the duration of a representation change so the combo cannot start a second
        /// reorder while one is in progress.
        /// </summary>
        public bool _isExecutingSelChange
        {
            get => isExecutingSelChange;
            set
            {
                isExecutingSelChange = value;
                OnPropertyChanged("IsEnabledComboRepresentation");
            }
        }
        /// <summary>
        /// The representation combo is enabled only when no calculation, export or representation
        /// change is running.
        /// </summary>
        public bool IsEnabledComboRepresentation => !_isExecutingCalculate && !_isExecutingExport && !_isExecutingSelChange;

        /// <summary>
        /// Variable de tipo <see cref="UseClassifiers"/> que gestiona los clasificadores para filtrar los datos
        /// </summary>
        public UseClassifiers UseClassifiersContext { get { return _useClassifiersContext; } set { _useClassifiersContext = value; OnPropertyChanged("UseClassifiersContext"); } }

        /// <summary>
        /// Variable de tipo <see cref="ProgressBarWithDescriptionLabelViewModel"/> que muestra el porcentaje de la barra de progreso de cada reporte
        /// </summary>
        public ProgressBarWithDescriptionLabelViewModel ProgressBarContext { get { return _progressBarContext; } set { _progressBarContext = value; OnPropertyChanged("ProgressBarContext"); } }
        /// <summary>
        /// Holds the calculation's cancel token source, which ExecuteCalculateCommand replaces with
        /// a new one at the start of each run.
        /// </summary>
        public ActionCancelButtonsViewModel CalculateCancelContext { get { return _calculateCancelContext; } set { _calculateCancelContext = value; OnPropertyChanged("CalculateCancelContext"); } }
        /// <summary>
        /// The constructor does not create this context, so it must be assigned before
        /// ExecuteExportCommand runs, because the export replaces its token source and toggles its
        /// cancel visibility.
        /// </summary>
        public ActionCancelButtonsViewModel ExportCancelContext { get { return _exportCancelContext; } set { _exportCancelContext = value; OnPropertyChanged("ExportCancelContext"); } }

        /// <summary>
        /// Variable de tipo <see cref="DynamicTotalBarViewModel"/> que muestra el total los resultados generados
        /// </summary>
        public DynamicTotalBarViewModel DynamicTotalBarContext { get { return _dynamicTotalBarContext; } set { _dynamicTotalBarContext = value; OnPropertyChanged(nameof(DynamicTotalBarContext)); } }


        /// <summary>
        /// Variable de tipo <see cref="DateTime"/> que representa la fecha inicial del Rango del reporte seleccionado
        /// </summary>
        public DateTime InitialDate
        {
            get => _initialDate;
            set
            {
                _initialDate = value;
                OnPropertyChanged(nameof(InitialDate));
            }
        }
        /// <summary>
        /// Variable de tipo <see cref="DateTime"/> que representa la fecha final del Rango del reporte seleccionado
        /// </summary>
        public DateTime FinalDate
        {
            get => _finalDate;
            set
            {
                _finalDate = value;
                OnPropertyChanged(nameof(FinalDate));
            }
        }
        /// <summary>
        /// Variable de tipo <see cref="List{T}"/> de <see cref="ItemComboEnum"/> que se utiliza para poblar el ComboBox que indica de que propiedad se obtendrá la representación de las columnas del porcentaje de representación para el reporte activo
        /// </summary>
        public List<ItemComboEnum> ListOfRepresentation
        {
            get => _listOfRepresentation;
            set
            {
                _listOfRepresentation = value;
                OnPropertyChanged(nameof(ListOfRepresentation));
            }
        }
        /// <summary>
        /// Variable de tipo <see cref="ItemComboEnum"/> que se utiliza para indica el valor actual seleccionado del listado <see cref="ListOfRepresentation"/>
        /// </summary>
        public ItemComboEnum ItemOfRepresentation
        {
            get => _itemOfRepresentation;
            set
            {
                _itemOfRepresentation = value;
                OnPropertyChanged(nameof(ItemOfRepresentation));
            }
        }

        /// <summary>
        /// Indica si se seleccionó la opción de incluir registros inactivos
        /// </summary>
        public bool IsCheckedIncludeInactive
        {
            get => _IsCheckedIncludeInactive;
            set
            {
                _IsCheckedIncludeInactive = value;
                OnPropertyChanged("IsCheckedIncludeInactive");
            }
        }
        /// <summary>
        /// Variable que almacena las estadísticas ABC del reporte generado solicitado
        /// </summary>
        public List<ABCEntity> DgvList
        {
            // Each row carries DictionaryPropsABCValue with one entry per ranked measure; Number,
            // the shares and Classification show only the measure last applied by
            // ExecuteSelChangeCommand.
            get => _dgvList;
            set
            {
                _dgvList = value;
                OnPropertyChanged(nameof(DgvList));
            }
        }
        /// <summary>
        /// Variable que almacena el registro seleccionado del reporte presentado
        /// </summary>
        public ABCEntity ItemSelDgv
        {
            get => _itemSelDgv;
            set
            {
                _itemSelDgv = value;
                OnPropertyChanged(nameof(ItemSelDgv));
            }
        }
        /// <summary>
        /// Atributo que almacena la Acción para visualizar la venta de Clasificadores
        /// </summary>
        public ICommand ClassifiersCommand { get; protected set; }

        /// <summary>
        /// Atributo que almacena la Acción para visualizar la venta de la ayuda del reporte
        /// </summary>
        public ICommand HelpCommand { get; protected set; }

        /// <summary>
        /// Atributo que almacena la Acción que se ejecuta cuando se seleccionado una nueva representación
        /// </summary>
        public ICommand SelChangeCommand { get; protected set; }

        /// <summary>
        /// Método que indica si se puede ejecutar el comando para seleccionar un cambio de Representación en los resultados obtenidos
        /// </summary>
        protected virtual bool CanSelChangeCommand(ItemComboEnum obj)
        {
            // Needs a non-null item, no running operation and at least one result row; a null
            // DgvList makes the check false rather than throwing.
            if (obj is not null)
                return !_isExecutingCalculate && !_isExecutingExport && !_isExecutingSelChange && DgvList?.Any() is true;

            return false;
        }
        /// <summary>
        /// Método que ejecuta el comando para seleccionar un cambio de Representación en los resultados obtenidos
        /// </summary>
        protected virtual async void ExecuteSelChangeCommand(ItemComboEnum obj)
        {
            try
            {
                // The flag is raised before the background work starts so the combo is disabled
                // for the whole reorder.
                Mouse.OverrideCursor = Cursors.Wait;
                _isExecutingSelChange = true;

                // The list is rebuilt on a worker thread and the whole DgvList is reassigned,
                // which raises one change notification for the grid.
                await Task.Run(() =>
                {
                    // Rows are mutated in place with the chosen measure's figures and then sorted
                    // ascending by Number, so the grid follows that measure's rank; with Units
                    // selected, a row ranked 3rd by units gets Number 3.
                    DgvList = DgvList
                    .AsParallel()
                    .WithDegreeOfParallelism(UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor())
                    .Select(item =>
                    {
                        if (item.DictionaryPropsABCValue.TryGetValue((ABCPropertyValue)obj.EnumItem, out PropsABCOnValue propABC))
                        {
                            item.Number = propABC.Number;
                            item.RelativePartInv = propABC.RelativePartInv;
                            item.CumulativePartInv = propABC.CumulativePartInv;
                            item.CumulativePartItem = propABC.CumulativePartItem;
                            item.Classification = propABC.Classification;
                        }
                        else item.Number = -1;
                        return item;
                    })
                    .OrderBy(x => x.Number)
                    .ToList();
                });
            }
            catch (Exception ex)
            {
                // On failure the error is shown and logged and DgvList keeps its previous value,
                // because the reassignment never completed.
                MessageBox.Show($"{ex.Message}\nSe Produjo una excepción durante el re-calculado del DataGrid para el cambio de propiedad de representación seleccionada",
                                "Se ha producido una excepción",
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                Configuracion.GuardarError($"TrowIn: {GetType().Name}.ExecuteSelChangeCommand\tErrorMessage:{ex.Message}");
            }
            finally
            {
                _isExecutingSelChange = false;
                Mouse.OverrideCursor = null;

                // The busy flag changed outside any input event, so command CanExecute checks are
                // asked to run again to re-enable the buttons.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Método que indica si se puede ejecutar el comando para visualizar la ayuda del reporte seleccionado
        /// </summary>
        protected virtual bool CanHelpCommand(object obj) => false;
        /// <summary>
        /// Método que ejecuta el comando para visualizar la ayuda del reporte seleccionado
        /// </summary>
        protected abstract void ExecuteHelpCommand(object obj);

        /// <summary>
        /// Método que indica si se puede ejecutar el comando para visualizar los Clasificadores que se visualizarán en el reporte selecionado
        /// </summary>
        protected virtual bool CanClassifiersCommand(object obj) => false;
        /// <summary>
        /// Método que ejecuta el comando para visualizar los Clasificadores que se visualizarán en el reporte selecionado
        /// </summary>
        protected abstract void ExecuteClassifiersCommand(object obj);

        /// <summary>
        /// Método que indica si se puede ejecutar el comando Exportar del Reporte Activo
        /// </summary>
        protected virtual bool CanExportCommand(object obj) => false;
        /// <summary>
        /// Método que ejecuta el comando Exportar del Reporte Activo
        /// </summary>
        protected virtual async void ExecuteExportCommand(object obj)
        {
            try
            {
                // Raised first and followed by a requery, so calculate and the combo are disabled
                // before the dialog opens.
                _isExecutingExport = true;

                CommandManager.InvalidateRequerySuggested();
                // A new token source is created for each export and passed to CreateExcel, so a
                // cancel applies only to the current export.
                ExportCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();
                ExportCancelContext.VisibilityCancel = Visibility.Visible;

                // Reports go to a "Reportes Tablero" folder under the CompanyRoute setting,
                // created on first use so the dialog can open there.
                string fileCompleteName = Tablero_Comercial.Properties.Settings.Default.CompanyRoute + @"\Reportes Tablero";
                if (!Directory.Exists(fileCompleteName))
                    Directory.CreateDirectory(fileCompleteName);

                string? strNoItem = null;
                // Label for the file name; for any other ByWay value it stays null and is
                // interpolated as an empty segment.
                switch (EntityFromABC)
                {
                    case ByWay.Agent:
                        strNoItem = "Agente";
                        break;

                    case ByWay.Product:
                        strNoItem = "Producto";
                        break;

                    case ByWay.Customer:
                        strNoItem = "Cliente";
                        break;
                }

                // The name follows the pattern Reporte_Analisis_ABC_<label>_<initial
                // dd-MM-yyyy>_al_<final dd-MM-yyyy>_Generado_<now to the second>, using the last
                // calculation's dates rather than the current date pickers, so
                // _lastFilterAnalisisABC must be non-null.
                SaveFileDialog dialogSave = new()
                {
                    InitialDirectory = fileCompleteName,
                    DefaultExt = ".xlsx",
                    Filter = "Libros de Excel (.xlsx)|*.xlsx",
                    FileName = $"Reporte_Analisis_ABC_{strNoItem}_{_lastFilterAnalisisABC.InitialDate:dd-MM-yyyy}_al_{_lastFilterAnalisisABC.FinalDate:dd-MM-yyyy}_Generado_{DateTime.Now:dd-MM-yyyy-HH-mm-ss}"
                };

                // ShowDialog returns a nullable bool; .Value is true only when the user confirmed
                // a file.
                if (dialogSave.ShowDialog().Value)
                {
                    // An existing file is deleted before writing, but only when ArchivoAbierto
                    // reports that it is not in use.
                    if (File.Exists(dialogSave.FileName))
                    {
                        if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                        {
                            MessageBox.Show("No se puede generar documento Excel de exportación, el archivo se encuentra abierto y no puede ser remplazado",
                                            "Excel",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Asterisk);
                            // Leaving here still runs the finally block, so the busy flag and
                            // progress UI are reset.
                            return;
                        }

                        File.Delete(dialogSave.FileName);
                    }

                    // The user is asked about opening the file only when CreateExcel reports
                    // success; a false result skips the prompt silently.
                    if (await CreateExcel(dialogSave.FileName, DgvList, ExportCancelContext.CancelGlobalTokenSource) is true &&
                        MessageBox.Show("¿Deseas abrir el archivo?",
                                        "Abrir excel",
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // UseShellExecute lets the operating system open the .xlsx with whatever
                        // application is associated with it.
                        Process.Start(new ProcessStartInfo(dialogSave.FileName) { UseShellExecute = true });
                    }
                }
            }
            catch (Exception ex)
            {
                // A TaskCanceledException from a cancelled export ends the run without a message
                // or log entry; other exceptions are shown and logged.
                if (ex is not TaskCanceledException)
                {
                    MessageBox.Show($"{ex.Message}\nVuelva a Exportar Reporte",
                                    "Se ha producido una excepción",
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Hand);
                    Configuracion.GuardarError($"TrowIn: {GetType().Name}.ExecuteExportCommand\tErrorMessage:{ex.Message}");
                }
            }
            finally
            {
                // Resets the progress bar as well as the export controls, since CreateExcel may
                // have driven the shared ProgressBarContext.
                _isExecutingExport = false;

                Mouse.OverrideCursor = null;
                ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
                ProgressBarContext.IsIndeterminate = false;
                ProgressBarContext.ValueProgress = 0;
                ProgressBarContext.DescriptionLabelProgress = "";
                ExportCancelContext.VisibilityCancel = Visibility.Collapsed;

                CommandManager.InvalidateRequerySuggested();
            }
        }
        /// <summary>
        /// Writes list to filename and returns true when the workbook was produced; the token
        /// source lets the Cancel button stop it.
        /// </summary>
        protected abstract Task<bool> CreateExcel(string filename, List<ABCEntity> list, CancellationTokenSource cancellationTokenSource);

        /// <summary>
        /// Método que indica si se puede ejecutar el comando Calcular del Reporte Activo
        /// </summary>
        protected virtual bool CanCalculateCommand(object obj) => false;
        /// <summary>
        /// Método que ejecuta el comando Calcular del Reporte Activo
        /// </summary>
        protected virtual async void ExecuteCalculateCommand(object obj)
        {
            // Separates a real error from a cancellation or an empty result, so the finally block
            // does not show an empty-result notice on top of an error message.
            bool _isThrowEx = false;
            try
            {
                _isExecutingCalculate = true;
                CommandManager.InvalidateRequerySuggested();

                Mouse.OverrideCursor = Cursors.Wait;
                // Each run gets a fresh token source; it is passed both to Task.Run and to the
                // repository query.
                CalculateCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();

                // An invalid range returns before the previous results are cleared, so the grid
                // keeps them; the finally block still runs and shows the empty notice only if
                // DgvList was already empty.
                if (IsValidRangeDate(InitialDate, FinalDate) is false) return;

                // Previous results and totals are cleared before the run, so an error or
                // cancellation never leaves old figures beside a new range.
                ItemSelDgv = null;
                DgvList = null;

                DynamicTotalBarContext.SetAllValuesCero();

                // Passing the token to Task.Run means a cancel requested before the task starts
                // throws immediately and reaches the catch block.
                await Task.Run(async () =>
                {
                    ProgressBarContext.IsIndeterminate = true;
                    ProgressBarContext.VisibilityProgress = Visibility.Visible;
                    ProgressBarContext.DescriptionLabelProgress = "Obtenido valores iniciales";
                    CalculateCancelContext.VisibilityCancel = Visibility.Visible;

                    // Captures the current dates, inactive flag and entity in one object; the
                    // repository query, the movement transform and a later export all read this
                    // same snapshot.
                    _lastFilterAnalisisABC = new FilterAnalysisABC()
                    {
                        ModelDocument = "3,4,5,6",
                        InitialDate = InitialDate,
                        IsItIncludingInactive = IsCheckedIncludeInactive,
                        FinalDate = FinalDate,
                        EntityFromReport = EntityFromABC
                    };

                    // Only the classifier array that matches the report's entity is converted and
                    // attached to the filter.
                    switch (_lastFilterAnalisisABC.EntityFromReport)
                    {
                        case ByWay.Agent:
                            _lastFilterAnalisisABC.Classification = Classification.ConvertToListArrayFromArrayClassfier(UseClassifiersContext.ClassificationAgent.ArrayOfClassifier, true);
                            break;

                        case ByWay.Product:
                            _lastFilterAnalisisABC.Classification = Classification.ConvertToListArrayFromArrayClassfier(UseClassifiersContext.ClassificationProduct.ArrayOfClassifier, true);
                            break;

                        case ByWay.Customer:
                            _lastFilterAnalisisABC.Classification = Classification.ConvertToListArrayFromArrayClassfier(UseClassifiersContext.ClassificationCustomer.ArrayOfClassifier, true);
                            break;
                    }

                    IDocumentRepository documentRepository = new DocumentRepository();

                    ProgressBarContext.DescriptionLabelProgress = "Consultando repositorio de datos";
                    // The query receives the filter, the user level and the cancel token.
                    List<DocumentMovent> list = await documentRepository.GetDocumentsABC(_lastFilterAnalisisABC,
                                                                                         RuntimeEnvironment.LevelUser,
                                                                                         CalculateCancelContext.CancelGlobalTokenSource.Token);

                    UseMovementRecordsProcessor useMovementRecordsProcessor = new();

                    ProgressBarContext.DescriptionLabelProgress = "Procesando importes de los registros";
                    ProgressBarContext.IsIndeterminate = false;
                    // i runs from 1 to list.Count, so the bar reaches 100% on the last record.
                    int i = 1;
                    foreach (DocumentMovent item in list)
                    {
                        // Cancellation is checked on every record and throws, so partial
                        // aggregation is never converted or ranked.
                        if (CalculateCancelContext?.CancelGlobalTokenSource?.Token.IsCancellationRequested == true)
                            CalculateCancelContext.CancelGlobalTokenSource.Token.ThrowIfCancellationRequested();

                        // Each movement is adjusted first, then transformed for the entity in
                        // summarized mode, then handed to AggregationByWay, which accumulates into
                        // the processor's DocumentMovementsOut.
                        item.AjustInCurrencyIfRequire();
                        useMovementRecordsProcessor.AggregationByWay(useMovementRecordsProcessor.TransformItemByWay(_lastFilterAnalisisABC,
                                                                                                                    item,
                                                                                                                    ModeReportGeneration.summarized,
                                                                                                                    EntityFromABC),
                                                                     ModeReportGeneration.summarized,
                                                                     EntityFromABC);
                        ProgressBarContext.SetValueProgressNonConcurrent(i++, list.Count);
                    }

                    ProgressBarContext.IsIndeterminate = true;
                    ProgressBarContext.DescriptionLabelProgress = "Realizando Conversiones de datos";
                    // Turns each aggregated row into an ABCEntity for EntityFromABC; these rows
                    // are the input to every ranking pass.
                    List<ABCEntity> DataPreProcess = useMovementRecordsProcessor!.DocumentMovementsOut
                                                                        .ConvertAll(x => x.ToABCEntity(EntityFromABC));

                    ProgressBarContext.DescriptionLabelProgress = "Realizando Análisis ABC";
                    // Each measure in ListOfRepresentation gives a ranked copy of every row with a
                    // one-entry dictionary. Grouping by Id merges the copies, so with Net and
                    // Units and 50 rows, 100 copies become 50 rows whose dictionary holds both
                    // measures. A measure listed twice, or a repeated Id, makes ToDictionary throw
                    // on the duplicate key.
                    DgvList = ListOfRepresentation.SelectMany(propertySelect => CalculateValuesOnSelector(DataPreProcess, (ABCPropertyValue)propertySelect.EnumItem))
                                                   .GroupBy(itemSingle => itemSingle.Id)
                                                   .Select(itemGroup =>
                                                   {
                                                       // The base figures are copied from the first copy in
                                                       // the group; the rank fields stay unset until the
                                                       // representation change after the run fills them.
                                                       ABCEntity dr = itemGroup.First();

                                                       return new ABCEntity
                                                       {
                                                           Id = dr.Id,
                                                           Code = dr.Code,
                                                           Name = dr.Name,
                                                           Units = dr.Units,
                                                           Net = dr.Net,
                                                           Discount = dr.Discount,
                                                           Cost = dr.Cost,
                                                           Utility = dr.Utility,
                                                           Margin = dr.Margin,
                                                           DictionaryPropsABCValue = itemGroup.SelectMany(item => item.DictionaryPropsABCValue).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                                                       };
                                                   })
                                                   .ToList();

                    // Selects the first row, or null when there are no results.
                    ItemSelDgv = DgvList?.FirstOrDefault();

                    // Totals are computed only for a non-empty list; otherwise they stay at the
                    // zeros set before the run.
                    if (DgvList?.Any() is true)
                        CalculateAndSetTotals(DgvList);
                }, CalculateCancelContext.CancelGlobalTokenSource.Token);
            }
            catch (Exception ex)
            {
                // Any failure, including cancellation, discards the results, totals and stored
                // filter, so an export cannot use the filter of a run that did not finish.
                DgvList = null;
                ItemSelDgv = null;
                _lastFilterAnalisisABC = null;
                DynamicTotalBarContext.SetAllValuesCero();

                if (ex is not OperationCanceledException)
                {
                    _isThrowEx = true;
                    MessageBox.Show($"{ex.Message}\nVuelva a Calcular Reporte",
                                    "Se ha producido una excepción",
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Hand);
                    Configuracion.GuardarError($"TrowIn: {GetType().Name}.ExecuteCalculateCommand\tErrorMessage:{ex.Message}");
                }
            }
            finally
            {
                // The empty-result notice appears only when no error message was already shown.
                if (!_isThrowEx && DgvList?.Any() is not true)
                    MessageBox.Show("La generación del reporte no contiene resultados",
                                    "Resultado Vació",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation);

                // Flags and progress UI are reset before the requery, so the CanExecute check
                // below sees no running operation.
                _isExecutingCalculate = false;
                Mouse.OverrideCursor = null;
                ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
                ProgressBarContext.IsIndeterminate = false;
                ProgressBarContext.ValueProgress = 0;
                ProgressBarContext.DescriptionLabelProgress = "";
                CalculateCancelContext.VisibilityCancel = Visibility.Collapsed;

                CommandManager.InvalidateRequerySuggested();

                // Applies the current representation to the new rows, which fills Number and
                // Classification and sorts the grid; it runs only when an item is selected and
                // rows exist.
                if (SelChangeCommand.CanExecute(ItemOfRepresentation))
                {
                    // The command is executed through the application dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelChangeCommand.Execute(ItemOfRepresentation);
                    });
                };
            }
        }
        /// <summary>
        /// Sums net, discount and utility in one pass; for rows with net 100 and 50 and discount 10
        /// and 5, it sets records 2, net 150, discount 15 and net-desc 135. The keys must exist in
        /// DictionaryOf_Totals, as the constructor creates them.
        /// </summary>
        protected void CalculateAndSetTotals(List<ABCEntity> listOfValues)
        {
            (double net, double discount, double utility) = listOfValues.Aggregate((net: 0.0, discount: 0.0, utility: 0.0),
               (acc, x) => (acc.net + x.Net,
                            acc.discount + x.Discount,
                            acc.utility + x.Utility));


            DynamicTotalBarContext.DictionaryOf_Totals["records"].Value = listOfValues.Count;
            DynamicTotalBarContext.DictionaryOf_Totals["net"].Value = net;
            DynamicTotalBarContext.DictionaryOf_Totals["discount"].Value = discount;
            DynamicTotalBarContext.DictionaryOf_Totals["net-desc"].Value = net - discount;
            DynamicTotalBarContext.DictionaryOf_Totals["utility"].Value = utility;
        }
        /// <summary>
        /// Ranks the rows by one measure in descending order and gives each a copy carrying its
        /// rank, its share, its cumulative shares and its A/B/C class. A selector is chosen only
        /// for Net, Units and Utility. The counters live in the closure, so a second enumeration
        /// would continue from the totals left by the first.
        /// </summary>
        protected IEnumerable<ABCEntity> CalculateValuesOnSelector(List<ABCEntity> DataPreProcess, ABCPropertyValue PropertySelect)
        {
            //Determinar criterio de selección.
            Func<ABCEntity, double>? selectorValue = null;
            switch (PropertySelect)
            {
                case ABCPropertyValue.Net:
                    selectorValue = x => x.Net;
                    break;

                case ABCPropertyValue.Units:
                    selectorValue = x => x.Units;
                    break;

                case ABCPropertyValue.Utility:
                    selectorValue = x => x.Utility;
                    break;
            }

            //Realizar calculo ABC.
            int number = 0;
            double cumulativePartInv = 0;
            // The grand total of the measure is the denominator of every row's share.
            double AllInv = DataPreProcess.Sum(selectorValue);
            double AllItem = DataPreProcess.Count;
            string previewClassification = "";

            return DataPreProcess
                    .OrderByDescending(selectorValue)
                    .Select(item =>
                    {
                        // The ranking is written to the Clone() result, and its dictionary is
                        // replaced with a single entry for this measure, ready for merging by Id.
                        ABCEntity itemEntity = (ABCEntity)item.Clone();

                        // When the total is zero, 0/0 gives NaN, every threshold comparison below
                        // is false, and every row is classed A.
                        double relativePartInv = selectorValue(itemEntity) / AllInv;
                        cumulativePartInv += relativePartInv;
                        // number is incremented before the division, so ranks start at 1 and the
                        // last row's item share is exactly 1.
                        double cumulativePartItem = (++number) / AllItem;

                        // C needs a cumulative share above .95 after a B or C row; B needs one
                        // above .80 after an A or B row; otherwise the row is A. For values 50, 48
                        // and 2 (total 100), the cumulative shares are .5, .98 and 1.0, giving A,
                        // then B (not C, because the row before was A), then C. So the class moves
                        // at most one letter per row.
                        string classification = cumulativePartInv > .95f && (previewClassification.Equals("C") || previewClassification.Equals("B")) ? "C" :
                                                                 cumulativePartInv > .80f && (previewClassification.Equals("B") || previewClassification.Equals("A")) ? "B" : "A";
                        previewClassification = classification;

                        itemEntity.DictionaryPropsABCValue = new Dictionary<ABCPropertyValue, PropsABCOnValue>()
                        {
                            {
                                PropertySelect,
                                new PropsABCOnValue
                                    {
                                        Number = number,
                                        RelativePartInv = relativePartInv,
                                        CumulativePartInv = cumulativePartInv,
                                        CumulativePartItem = cumulativePartItem,
                                        Classification = classification
                                    }
                            }
                        };
                        return itemEntity;
                    });
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Creates the classifiers, progress and calculation-cancel contexts and the five totals
        /// that CalculateAndSetTotals updates; ExportCancelContext is not created here.
        /// </summary>
        protected ABCReportsViewModelBase()
        {
            _useClassifiersContext = new UseClassifiers();
            _progressBarContext = new ProgressBarWithDescriptionLabelViewModel();
            _calculateCancelContext = new ActionCancelButtonsViewModel()
            {
                CancelGlobalTokenSource = new CancellationTokenSource(),
                LeyendButtonAction = "Calcular",
                LeyendButtonCancel = "Cancelar Proceso"
            };

            // The keys records, net, discount, net-desc and utility must match the ones
            // CalculateAndSetTotals writes; ConverterParam sets how each value is formatted.
            _dynamicTotalBarContext = new DynamicTotalBarViewModel()
            {
                DictionaryOf_Totals = new Dictionary<string, TextBlockContentTotal>()
                {
                    {
                        "records",
                        new TextBlockContentTotal()
                        {
                            Label = "Registros",
                            Value = 0,
                            ConverterParam = "N0"
                        }
                    },
                    {
                        "net",
                        new TextBlockContentTotal()
                        {
                            Label = "Neto",
                            Value = 0.00,
                            ConverterParam = "Price"
                        }
                    },
                    {
                        "discount",
                        new TextBlockContentTotal()
                        {
                            Label = "Descuento",
                             Value = 0.00,
                            ConverterParam = "Price"
                        }
                    },
                    {
                        "net-desc",
                        new TextBlockContentTotal()
                        {
                            Label = "Neto - Descuento",
                            Value = 0.00,
                            ConverterParam = "Price"
                        }
                    },
                    {
                        "utility",
                        new TextBlockContentTotal()
                        {
                            Label = "Utilidad",
                            Value = 0.00,
                            ConverterParam = "Cost"
                        }
                    }
                }
            };

            // The default range is the current month: the first day, and the first day of the next
            // month minus one day, which gives the last day whatever the month's length.
            _initialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            _finalDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
        }
        #endregion
    }
}
