using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Analysis.CustomerCredit.Tabs
{
    class HistoryOfDocumentsViewModel : ViewModelBase
    {
        #region UI Properties

        private List<DocumentComercial> _listPageOfDocuments;
        public List<DocumentComercial> ListPageOfDocuments { get => _listPageOfDocuments; set { _listPageOfDocuments = value; OnPropertyChanged(nameof(ListPageOfDocuments)); } }

        private int _paginationSelect;
        public int PaginationSelect { get => _paginationSelect; set { _paginationSelect = value; OnPropertyChanged(nameof(PaginationSelect)); } }

        private List<int> _listOptionsPagination;
        public List<int> ListOptionPagination { get => _listOptionsPagination; set { _listOptionsPagination = value; OnPropertyChanged(nameof(ListOptionPagination)); } }

        private List<ButtonPaginationDgvContent> _listNavigationPages;
        public List<ButtonPaginationDgvContent> ListNavigationPages { get => _listNavigationPages; set { _listNavigationPages = value; OnPropertyChanged(nameof(ListNavigationPages)); } }

        private ButtonPaginationDgvContent _currentPage;
        public ButtonPaginationDgvContent CurrentPage { get => _currentPage; set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); } }

        private int _totalRecords;
        public int TotalRecords { get => _totalRecords; set { _totalRecords = value; OnPropertyChanged(nameof(TotalRecords)); } }

        #endregion

        #region Declarations

        public ICommand ToFirstPageCommand { get; private set; }
        public ICommand PreviewPageCommand { get; private set; }
        public ICommand ToNumberPageCommand { get; private set; }
        public ICommand NextPageCommand { get; private set; }
        public ICommand ToLastPageCommand { get; private set; }
        public ICommand SelectChangePagination { get; private set; }

        private List<DocumentComercial> _allDocumentsComercial = new List<DocumentComercial>();
        private Dictionary<int, (int Skip, int Take)> _pagesRanges = new Dictionary<int, (int, int)>();
        
        private readonly AnalisClienteRepository _analisClienteRepository = new AnalisClienteRepository();

        #endregion

        #region Constructors 

        public HistoryOfDocumentsViewModel()
        {
            SelectChangePagination = new RelayCommand<object>(ExecuteSelectChangePagination, CanSelectChangePagination);
            ToFirstPageCommand = new ViewModelCommand(ExecuteToFirstPageCommand, CanToFirstPageCommand);
            PreviewPageCommand = new ViewModelCommand(ExecutePreviewPageCommand, CanPreviewPageCommand);
            ToNumberPageCommand = new ViewModelCommand(ExecuteToNumberPageCommand, CanToNumberPageCommand);
            NextPageCommand = new ViewModelCommand(ExecuteNextPageCommand, CanNextPageCommand);
            ToLastPageCommand = new ViewModelCommand(ExecuteToLastPageCommand, CanToLastPageCommand);
        }

        public HistoryOfDocumentsViewModel(int IdCustomer) : this()
        {
            LoadInitialResources(IdCustomer);
        }

        #endregion

        #region Methods 

        /// <summary>
        /// Carga y prepara los datos iniciales para la interfaz de historial de documentos.
        /// </summary>
        private async void LoadInitialResources(int IdCustomer)
        {
            // The method is async void, so the constructor returns before the documents arrive and
            // any exception here surfaces on the dispatcher instead of reaching the caller. All
            // the paging state below is only filled in once this await completes.
            _allDocumentsComercial = await _analisClienteRepository.GetCustomerDocument(IdCustomer);

            // A null result from the repository counts as zero records, so the empty path is taken
            // further down.
            TotalRecords = _allDocumentsComercial?.Count ?? 0;
            // With 237 documents, a 100 cap, 10 breakdowns and multiples of 5, this yields [100,
            // 50, 30, 25, 20, 15, 10]. With no documents it returns an empty list and also sets
            // PaginationSelect to 0.
            ListOptionPagination = GenerateOptionsPaginationBy(
                _allDocumentsComercial?.Count ?? 0,
                maxElementsInPage: 100,
                breakdownCap: 10,
                inMultiples: 5
            );

            // The first option is always the largest page size. An empty option list leaves 0,
            // which ExecuteSelectChangePagination treats as a single empty page.
            PaginationSelect = ListOptionPagination?.FirstOrDefault() ?? 0;

            // The same command the page-size selector uses is run here, so the initial load and a
            // later size change build the ranges and buttons the same way.
            if (SelectChangePagination?.CanExecute(null) ?? false)
            {
                SelectChangePagination.Execute(null);
            }
        }

        #endregion

        #region Commands

        #region Selection Pagination Command

        /// <summary>
        /// Verifica si es posible ejecutar el cambio de paginación.
        /// Solo permite la ejecución si no es en un estado previo ya en ejecución.
        /// </summary>
        /// <returns>True si se puede ejecutar el cambio de paginación, false en caso contrario.</returns>
        private bool CanSelectChangePagination(object obj) => PaginationSelect >= 0 && !_isExecutingSelectChangePagination;
        /// <summary>
        /// Each command has its own busy flag. CanExecute returns false while that command's
        /// Execute is running, and InvalidateRequerySuggested makes WPF query CanExecute again at
        /// both edges.
        /// </summary>
        private bool _isExecutingSelectChangePagination = false;

        /// <summary>
        /// Ejecuta el cambio de paginación basado en la selección actual.
        /// </summary>
        /// <param name="obj">Objeto pasado como parámetro, generalmente no se utiliza directamente.</param>
        private void ExecuteSelectChangePagination(object obj)
        {
            _isExecutingSelectChangePagination = true;
            CommandManager.InvalidateRequerySuggested();

            // A zero page size would divide by zero in GenerateDictionaryPagesRanges. An empty
            // list would produce no pages. Both cases instead get one page with range (0, 1),
            // which selects nothing from an empty list but keeps CurrentPage non-null.
            if (PaginationSelect == 0 || (_allDocumentsComercial?.Count ?? 0) == 0)
            {
                _pagesRanges = new Dictionary<int, (int Skip, int Take)> { { 1, (0, 1) } };
            }
            else 
            {
                // The ?? 1 only applies if the list is null, and that case was already sent to the
                // branch above.
                _pagesRanges = GenerateDictionaryPagesRanges(_allDocumentsComercial?.Count ?? 1, PaginationSelect);
            }

            int count = 1;
            // At most three numbered buttons are shown at a time. The first three pages are shown
            // here, with page 1 underlined as the current page.
            int limitedNavigationPage = 3;

            var navigationPages = new List<ButtonPaginationDgvContent>();
            // This relies on the dictionary enumerating pages in the order they were added, 1..n.
            // GenerateDictionaryPagesRanges adds them in that order and nothing is removed.
            foreach (var range in _pagesRanges)
            {
                if (count > limitedNavigationPage) break;
                navigationPages.Add(new ButtonPaginationDgvContent()
                {
                    Id = range.Key,
                    Skip = range.Value.Skip,
                    Take = range.Value.Take,
                    ToNumberPageCommandAsReference = ToNumberPageCommand,
                    TxtDecorations = count == 1 ? new System.Windows.TextDecorationCollection { TextDecorations.Underline } : null
                });
                count++;
            }

            ListNavigationPages = navigationPages;

            // When the page is not in the window, CurrentPage becomes null and the Skip/Take
            // fallbacks of 0 and 1 apply.
            CurrentPage = ListNavigationPages?.FirstOrDefault() ?? null;
            ListPageOfDocuments = _allDocumentsComercial?.Skip(CurrentPage?.Skip ?? 0)?.Take(CurrentPage?.Take ?? 1)?.ToList() ?? new List<DocumentComercial>();

            _isExecutingSelectChangePagination = false;
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region To Number Page Command 

        /// <summary>
        /// Determina si se puede ejecutar un comando hacia un número de página específico.
        /// </summary>
        /// <returns>True si no se está ejecutando actualmente el cambio a un número de página, false en caso contrario.</returns>
        private bool CanToNumberPageCommand(object obj) => !_isExecutingToNumberPage;
        private bool _isExecutingToNumberPage = false;

        /// <summary>
        /// Ejecuta el comando para cambiar a un número de página específico.
        /// </summary>
        private void ExecuteToNumberPageCommand(object obj)
        {
            _isExecutingToNumberPage = true;
            CommandManager.InvalidateRequerySuggested();

            if (obj is ButtonPaginationDgvContent btnContent)
            {
                var navigationPages = new List<ButtonPaginationDgvContent>();
                // The window is rebuilt around the clicked page: the previous page if one exists,
                // the clicked page underlined, and the next page if one exists. On page 1 or on
                // the last page the window has only two buttons.
                if (_pagesRanges?.TryGetValue(btnContent.Id - 1, out var rangeCurrentBack) ?? false)
                {
                    navigationPages.Add(new ButtonPaginationDgvContent()
                    {
                        Id = btnContent.Id - 1,
                        Skip = rangeCurrentBack.Skip,
                        Take = rangeCurrentBack.Take,
                        ToNumberPageCommandAsReference = ToNumberPageCommand,
                    });
                }

                navigationPages.Add(new ButtonPaginationDgvContent()
                {
                    Id = btnContent.Id,
                    Skip = btnContent.Skip,
                    Take = btnContent.Take,
                    ToNumberPageCommandAsReference = ToNumberPageCommand,
                    TxtDecorations = new System.Windows.TextDecorationCollection { TextDecorations.Underline }
                });

                if (_pagesRanges?.TryGetValue(btnContent.Id + 1, out var rangeCurrentAhead) ?? false)
                {
                    navigationPages.Add(new ButtonPaginationDgvContent()
                    {
                        Id = btnContent.Id + 1,
                        Skip = rangeCurrentAhead.Skip,
                        Take = rangeCurrentAhead.Take,
                        ToNumberPageCommandAsReference = ToNumberPageCommand,
                    });
                }

                // The clicked button's own Skip/Take is used, so it must come from the current
                // _pagesRanges. A button left over from an earlier page size would select the
                // wrong slice.
                ListPageOfDocuments = _allDocumentsComercial?.Skip(btnContent.Skip)?.Take(btnContent.Take)?.ToList() ?? new List<DocumentComercial>();
                ListNavigationPages = navigationPages;
                // The current page is taken from the new window by Id, so the underlined button
                // and CurrentPage point at the same instance.
                CurrentPage = ListNavigationPages?.Where(x => x.Id == btnContent.Id)?.FirstOrDefault() ?? null;
            }

            _isExecutingToNumberPage = false;
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region To First Page Command

        /// <summary>
        /// Determina si es posible ejecutar un comando para ir a la primera página.
        /// </summary>
        /// <returns>True si hay múltiples páginas y el ID de la página actual no es 1; de lo contrario, False.</returns>
        private bool CanToFirstPageCommand(object obj) => (_pagesRanges?.Count ?? 0) > 1 && (CurrentPage?.Id ?? 0) > 1 && !_isExecutingToFirstPage;
        private bool _isExecutingToFirstPage = false;

        /// <summary>
        /// Ejecuta el comando para ir a la primera página.
        /// </summary>
        private void ExecuteToFirstPageCommand(object obj)
        {
            _isExecutingToFirstPage = true;
            CommandManager.InvalidateRequerySuggested();

            int count = 1;
            int limitedNavigationPage = 3;

            var navigationPages = new List<ButtonPaginationDgvContent>();
            // This builds the same first-three window as ExecuteSelectChangePagination, without
            // rebuilding the ranges.
            foreach (var item in _pagesRanges ?? new Dictionary<int, (int Skip, int Take)>())
            {
                if (count > limitedNavigationPage) break;
                navigationPages.Add(new ButtonPaginationDgvContent()
                {
                    Id = item.Key,
                    Skip = item.Value.Skip,
                    Take = item.Value.Take,
                    ToNumberPageCommandAsReference = ToNumberPageCommand,
                    TxtDecorations = count == 1 ? new System.Windows.TextDecorationCollection { TextDecorations.Underline } : null
                });
                count++;
            }

            ListNavigationPages = navigationPages;

            CurrentPage = ListNavigationPages?.FirstOrDefault() ?? null;
            ListPageOfDocuments = _allDocumentsComercial?.Skip(CurrentPage?.Skip ?? 0)?.Take(CurrentPage?.Take ?? 1)?.ToList() ?? new List<DocumentComercial>();

            _isExecutingToFirstPage = false;
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region To Last Page Command 

        /// <summary>
        /// Determina si es posible ejecutar un comando para ir a la última página.
        /// </summary>
        /// <returns>True si hay múltiples páginas y el ID de la página actual no representa la última página; de lo contrario, False.</returns>
        private bool CanToLastPageCommand(object obj) => (_pagesRanges?.Count ?? 0) > 1 && (CurrentPage?.Id ?? 0) < (_pagesRanges?.Count ?? 0) && !_isExecutingToLastPage;
        private bool _isExecutingToLastPage = false;

        /// <summary>
        /// Ejecuta el comando para ir a la última página.
        /// </summary>
        private void ExecuteToLastPageCommand(object obj)
        {
            _isExecutingToLastPage = true;
            CommandManager.InvalidateRequerySuggested();

            int count = 1;
            int limitedNavigationPage = 3;

            var navigationPages = new List<ButtonPaginationDgvContent>();
            // Enumerable.Reverse walks from the last page backwards, so the first button built,
            // the underlined one, is the last page. For 7 pages it builds 7, 6, 5.
            foreach (var item in _pagesRanges?.Reverse() ?? new Dictionary<int, (int Skip, int Take)>())
            {
                if (count > limitedNavigationPage) break;
                navigationPages.Add(new ButtonPaginationDgvContent()
                {
                    Id = item.Key,
                    Skip = item.Value.Skip,
                    Take = item.Value.Take,
                    ToNumberPageCommandAsReference = ToNumberPageCommand,
                    TxtDecorations = count == 1 ? new System.Windows.TextDecorationCollection { TextDecorations.Underline } : null
                });
                count++;
            }

            // The list is flipped back to ascending order for display, for example 5, 6, 7. The
            // underlined last page then sits at the end, which is why LastOrDefault is used below.
            ListNavigationPages = navigationPages.AsEnumerable().Reverse().ToList();

            CurrentPage = ListNavigationPages?.LastOrDefault() ?? null;
            ListPageOfDocuments = _allDocumentsComercial?.Skip(CurrentPage?.Skip ?? 0)?.Take(CurrentPage?.Take ?? 1)?.ToList() ?? new List<DocumentComercial>();

            _isExecutingToLastPage = false;
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region Next Page Command

        /// <summary>
        /// Determina si se puede ejecutar un comando para avanzar a la página siguiente.
        /// </summary>
        /// <returns>True si hay múltiples páginas y el ID de la página actual no es la última; de lo contrario, False.</returns>
        private bool CanNextPageCommand(object obj) => (_pagesRanges?.Count ?? 0) > 1 && (CurrentPage?.Id ?? 0) < (_pagesRanges?.Count ?? 0) && !_isExecutingNextPage;
        private bool _isExecutingNextPage = false;

        /// <summary>
        /// Ejecuta el comando para avanzar a la página siguiente.
        /// </summary>
        private void ExecuteNextPageCommand(object obj) 
        {
            _isExecutingNextPage = true;
            CommandManager.InvalidateRequerySuggested();

            // The window becomes the old current page, the next page underlined, and the page
            // after that if it exists. For example, moving from page 4 shows 4, 5, 6.
            var navigationPages = new List<ButtonPaginationDgvContent>()
            {
                new ButtonPaginationDgvContent()
                {
                    // These fallbacks only matter when CurrentPage is null, which
                    // CanNextPageCommand already rules out.
                    Id = CurrentPage?.Id ?? 1,
                    Skip = CurrentPage?.Skip ?? 0,
                    Take = CurrentPage?.Take ?? 1,
                    ToNumberPageCommandAsReference = ToNumberPageCommand,
                }
            };

            var valueNextNow = (CurrentPage?.Id ?? 0) + 1;
            if (_pagesRanges?.TryGetValue(valueNextNow, out var rangeNext) ?? false)
            {
                navigationPages.Add(new ButtonPaginationDgvContent()
                {
                    Id = valueNextNow,
                    Skip = rangeNext.Skip,
                    Take = rangeNext.Take,
                    ToNumberPageCommandAsReference = ToNumberPageCommand,
                    TxtDecorations = new System.Windows.TextDecorationCollection { TextDecorations.Underline }
                });
            }

            var valuePreview = valueNextNow + 1;
            if (_pagesRanges?.TryGetValue(valuePreview, out var rangePreview) ?? false)
            {
                navigationPages.Add(new ButtonPaginationDgvContent()
                {
                    Id = valuePreview,
                    Skip = rangePreview.Skip,
                    Take = rangePreview.Take,
                    ToNumberPageCommandAsReference = ToNumberPageCommand,
                });
            }

            ListNavigationPages = navigationPages;
            // If the next page were missing from the ranges, CurrentPage would become null.
            // CanNextPageCommand only allows this command while Id < Count.
            CurrentPage = ListNavigationPages?.Where(x => x.Id == valueNextNow)?.FirstOrDefault() ?? null;
            ListPageOfDocuments = _allDocumentsComercial.Skip(CurrentPage?.Skip ?? 0)?.Take(CurrentPage?.Take ?? 1)?.ToList() ?? new List<DocumentComercial>();

            _isExecutingNextPage = false;
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Preview Page Command

        /// <summary>
        /// Determina si se puede ejecutar un comando para avanzar a la página anterior.
        /// </summary>
        /// <returns>True si hay múltiples páginas y el ID de la página actual es mayor a 1; de lo contrario, False.</returns>
        private bool CanPreviewPageCommand(object obj) => (_pagesRanges?.Count ?? 0) > 1 && (CurrentPage?.Id ?? 0) > 1 && !_isExecutingPreviewPage;
        private bool _isExecutingPreviewPage = false;

        /// <summary>
        /// Ejecuta el comando para avanzar a la página anterior.
        /// </summary>
        private void ExecutePreviewPageCommand(object obj) 
        {
            _isExecutingPreviewPage = true;
            CommandManager.InvalidateRequerySuggested();

            var navigationPages = new List<ButtonPaginationDgvContent>();

            // The window is built as the page before the previous one, the previous page
            // underlined, and the old current page. For example, moving back from page 5 shows 3,
            // 4, 5. From page 2 only 1 and 2 are shown.
            var valueCurrentNow = CurrentPage?.Id ?? 0;
            var valuePreviewNow = valueCurrentNow - 1;

            var valueFront = valuePreviewNow - 1;
            if (_pagesRanges?.TryGetValue(valueFront, out var rangeFront) ?? false)
            {
                navigationPages.Add(new ButtonPaginationDgvContent()
                {
                    Id = valueFront,
                    Skip = rangeFront.Skip,
                    Take = rangeFront.Take,
                    ToNumberPageCommandAsReference = ToNumberPageCommand,
                });
            }

            if (_pagesRanges?.TryGetValue(valuePreviewNow, out var rangePreview) ?? false)
            {
                navigationPages.Add(new ButtonPaginationDgvContent()
                {
                    Id = valuePreviewNow,
                    Skip = rangePreview.Skip,
                    Take = rangePreview.Take,
                    ToNumberPageCommandAsReference = ToNumberPageCommand,
                    TxtDecorations = new System.Windows.TextDecorationCollection { TextDecorations.Underline }
                });
            }

            navigationPages.Add(new ButtonPaginationDgvContent()
            {
                Id = CurrentPage?.Id ?? 1,
                Skip = CurrentPage?.Skip ?? 0,
                Take = CurrentPage?.Take ?? 1,
                ToNumberPageCommandAsReference = ToNumberPageCommand,
            });

            ListNavigationPages = navigationPages;
            // CanPreviewPageCommand guarantees Id > 1, so valuePreviewNow is at least 1 and is
            // found in the window.
            CurrentPage = ListNavigationPages?.Where(x => x.Id == valuePreviewNow)?.FirstOrDefault() ?? null;
            ListPageOfDocuments = _allDocumentsComercial?.Skip(CurrentPage?.Skip ?? 0)?.Take(CurrentPage?.Take ?? 1)?.ToList() ?? new List<DocumentComercial>();

            _isExecutingPreviewPage = false;
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #endregion

        #region Funciones

        /// <summary>
        /// Genera un diccionario de rangos de páginas basado en el número total de elementos y la paginación deseada.
        /// </summary>
        /// <param name="countElements">El número total de elementos a paginar.</param>
        /// <param name="pagination">El número de elementos por página.</param>
        /// <returns>Un diccionario donde la clave es el número de página y el valor es una tupla con el índice de inicio (Skip) y la cantidad de elementos (Take) para cada página.</returns>
        private Dictionary<int, (int Skip, int Take)> GenerateDictionaryPagesRanges(int countElements, int pagination)
        {
            // Ceiling keeps the remainder as a final partial page. For example, 23 elements at 10
            // per page gives 3 pages.
            int totalPages = (int)Math.Ceiling((double)countElements / pagination);

            Dictionary<int, (int Skip, int Take)> ranges = new Dictionary<int, (int, int)>();

            int currentSkip = 0;
            int currentTake = pagination;

            for (int page = 1; page <= totalPages; page++)
            {
                // Only the final page can overrun. For 23 elements at 10 per page, the ranges are
                // (0,10), (10,10) and (20,3).
                if (currentSkip + currentTake > countElements)
                {
                    currentTake = countElements - currentSkip;
                    // This stops when nothing is left, so no page with a zero or negative Take is
                    // ever added.
                    if (currentTake <= 0) break;
                }

                ranges.Add(page, (currentSkip, currentTake));
                currentSkip += currentTake;
            }

            return ranges;
        }

        /// <summary>
        /// Genera una lista de opciones de paginación optimizadas según el total de elementos,
        /// el máximo de elementos por página, y múltiplos de eficiencia (breakdownCap e inMultiples).
        /// </summary>
        /// <param name="countElements">Total de elementos disponibles.</param>
        /// <param name="maxElementsInPage">Cantidad máxima de elementos que se pueden mostrar por página.</param>
        /// <param name="breakdownCap">Número máximo de opciones de paginación a generar.</param>
        /// <param name="inMultiples">Factor por el cual se desea que los valores de paginación sean múltiplos.</param>
        /// <returns>Una lista de enteros con los valores sugeridos para paginación.</returns>
        private List<int> GenerateOptionsPaginationBy(int countElements, int maxElementsInPage, int breakdownCap = 1, int inMultiples = 1)
        {
            // Generar opciones de paginación basado en lo anterior
            List<int> options = new List<int>();

            // Validaciones 
            if (countElements <= 0 || maxElementsInPage <= 0 || breakdownCap <= 0 || inMultiples <= 0)
            {
                // Besides returning an empty list, this also resets the selected page size to 0,
                // so the caller ends up on the single empty page.
                PaginationSelect = 0;
                return options;
            }

            // Calcular la paginación principal basada en el total y máximo elementos 
            var mainPagination = countElements > maxElementsInPage ? maxElementsInPage : countElements;

            // Asegurarse de que mainPagination sea múltiplo de 'inMultiples'
            while (mainPagination > 0 && mainPagination % inMultiples > 0) mainPagination--;

            // If no multiple of inMultiples fits (for example, 3 elements with multiples of 5),
            // the unrounded size is used so that there is always at least one option.
            if (mainPagination <= 0) mainPagination = countElements > maxElementsInPage ? maxElementsInPage : countElements;

            // Añadir la paginación principal
            options.Add(mainPagination);

            // Calcular el paginado siguiente en relación a un desglose de cantidad 
            for (int i = 2; i <= breakdownCap; i++)
            {
                // Calcular siguiente valor basado en la paginación principal
                int valueGenerate = (int)Math.Floor((double)mainPagination / i);

                while (valueGenerate > 0 && valueGenerate % inMultiples > 0) valueGenerate--;

                // As with the main size, a split too small to round to a multiple keeps its
                // unrounded value. For 3 elements, i = 2 gives 1.
                if (valueGenerate <= 0) valueGenerate = (int)Math.Floor((double)mainPagination / i);

                // This stops once the main size divided by i is below 1, since every larger i
                // would also give 0.
                if (valueGenerate <= 0) break;

                // Evitar agregar valores duplicados consecutivos 
                if (valueGenerate != (options?.LastOrDefault() ?? 0)) options.Add(valueGenerate);
            }

            return options;
        }

        #endregion
    }
}
