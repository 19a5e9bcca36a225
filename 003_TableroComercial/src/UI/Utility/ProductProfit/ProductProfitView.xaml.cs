/*
 * Drives a profit-per-product report screen. The code-behind moves focus between the date pickers
 * and the document model box on Enter, and selects the search box text when it gains focus. The
 * view model keeps the chosen product type in step with the product search parameters. Calculate
 * validates the dates and the code range, builds a filter and loads the grid on a background task.
 * Graph opens a modal chart from the loaded rows. The IsExecutingCalculate and IsExecutingGraphing
 * flags, set under locks, keep those commands disabled while their work runs.
 */
using Tablero_Comercial.Domain;
using static Tablero_Comercial.Domain.Authorization;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using System;
using System.Windows.Input;
using System.Windows.Threading;
using Tablero_Comercial.Core.Commands;
using System.Collections.ObjectModel;
using System.Linq;
using Tablero_Comercial.UI.Main;
using System.Windows.Controls;
using System.Windows;
using Tablero_Comercial.UI.Utility.ProductProfit.Graph;
using Tablero_Comercial.UI.Utility.ProductProfit.Dgv;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.UI.AuxiliarGraph.WindowGraph;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.UI.Components.SearchAproximation;

namespace Tablero_Comercial.UI.Utility.ProductProfit
{
    /// <summary>
    /// Interaction logic for ProductProfitView.xaml
    /// </summary>
    public partial class ProductProfitView : UserControl
    {
        public ProductProfitView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enter moves focus to the final date picker. It is marked handled so the date picker does
        /// not also process the key.
        /// </summary>
        private void InitialDatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FinalDatePicker.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter jumps to the document model combo box and is marked handled so the picker ignores
        /// it.
        /// </summary>
        private void FinalDatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ModelDocumentComboBox.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The cast requires the sender to be a TextBox; any other sender throws
        /// InvalidCastException.
        /// </summary>
        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            UtilitiesActionsForEvents utiActioEv = new UtilitiesActionsForEvents();
            utiActioEv.SelectAllWithoutAddFocus((TextBox)sender);
        }

        /// <summary>
        /// A new document model reloads its concepts through SelectChangedCommand.
        /// </summary>
        private void ModelDocumentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ICommand command = (DataContext as ProductProfitViewModel)?.SelectChangedCommand;
            if (command?.CanExecute(null) == true) command.Execute(null);
        }
    }

    internal class ProductProfitViewModel : UtilityViewModelBase<Product>, IBaseReportExport<Product>, IBaseReportExport
    {
        private SearchAproximationViewModel _searchAproxContext;
        public SearchAproximationViewModel SearchAproxContext
        {
            get => _searchAproxContext; set
            {
                _searchAproxContext = value;
                OnPropertyChanged(nameof(SearchAproxContext));
            }
        }
        private TypeProduct _TypeProductSelect = new TypeProduct
        {
            TypoProduc = TypoProduc.AllProduc,
            IdTypesIncludes = new List<int> { 1, 2, 3 },
            Name = "Todos",

        };
        public TypeProduct TypeProductSelect
        {
            get { return _TypeProductSelect; }
            set
            {
                _TypeProductSelect = value;
                OnPropertyChanged(nameof(TypeProductSelect));
                // Forwards each new selection so the product search uses the matching product
                // type. While the constructor runs, SearchAproxContext is still null, so nothing
                // is forwarded.
                ComboBoxTypeProduct_SelectionChanged(value);
            }
        }
        private ObservableCollection<TypeProduct> _TypeProductCollection = new ObservableCollection<TypeProduct>
        {
            new TypeProduct { TypoProduc = TypoProduc.AllProduc, IdTypesIncludes = new List<int> {1,2,3 }, Name = "Todos" },
            new TypeProduct { TypoProduc = TypoProduc.ProductPackages, IdTypesIncludes = new List<int> {1,2 }, Name = "Productos" },
            new TypeProduct { TypoProduc = TypoProduc.Service, IdTypesIncludes = new List<int> { 3 }, Name = "Servicios" },
        };
        public ObservableCollection<TypeProduct> TypeProductCollection
        {
            get { return _TypeProductCollection; }
            set
            {
                _TypeProductCollection = value;
                OnPropertyChanged(nameof(TypeProductCollection));
            }
        }
        /// <summary>
        /// Has no can-execute predicate, so the command is always enabled.
        /// </summary>
        public ICommand ClaCommand { get; }

        public ProductProfitViewModel()
        {
            TypeReportForFilter = TypeReport.ProductProfit;
            TypeProductSelect = TypeProductCollection.First();
            // TypeProductSelect was set before this context existed, so the current product type
            // is passed in directly.
            SearchAproxContext = new SearchAproximationViewModel(new ProductRepository(), null,
                new object[] { TypeProductSelect?.TypoProduc ?? TypoProduc.AllProduc });
            // The grid view model gets the Excel permission and a reference back to this view
            // model.
            SelectedViewModel = new DgvProductProfitViewModel(A_ProductProfit.Excel, this);
            ConceptCommand = new ViewModelCommand(ExecuteConceptCommand, CanConcept);
            CalculateCommand = new ViewModelCommand(ExecuteCalculateCommandAsync, CanCalculate);
            SelectChangedCommand = new ViewModelCommand(ExecuteSelChangeCommand, CanSelChange);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
            ClaCommand = new ViewModelCommand(ExecuteProductClaCommand);
        }

        /// <summary>
        /// Used when the screen sits inside a base report. Each button's visibility follows its
        /// permission, and this view model becomes the host's selected view model.
        /// </summary>
        public ProductProfitViewModel(BaseReport.BaseReportViewModel BaseReportmodel) : this()
        {
            ExportPermission8020 = A_ProductProfit.Excel;
            BaseReportmodel.BtnExportVisible = A_ProductProfit.Excel ? Visibility.Visible : Visibility.Collapsed;
            BaseReportmodel.BtnGraficarVisible = A_ProductProfit.Graph ? Visibility.Visible : Visibility.Collapsed;
            BaseReportmodel.BtnReport8020Visible = A_ProductProfit.Report8020 ? Visibility.Visible : Visibility.Collapsed;
            BaseReportmodel.SelectedViewModel = this;
            ViewModelFather = BaseReportmodel;
        }

        /// <summary>
        /// The button is enabled only once a document model is chosen and no calculation is
        /// running. This also ensures that GetFilter never reads a null ModelDocumentItem here.
        /// </summary>
        protected override bool CanCalculate(object obj)
        {
            return ModelDocumentItem != null && !IsExecutingCalculate;
        }

        private async void ExecuteCalculateCommandAsync(object obj)
        {
            try
            {
                lock (controlCalculate)
                {
                    // The flag is set before any await so that CanCalculate disables the button at
                    // once.
                    IsExecutingCalculate = true;
                }
                // por si la vista pierde el foco y el usuario le da clic a calcular
                await SearchAproxContext.ValidateOrReplaceWithValidElement();
                lock (controlCalculate)
                {
                    // The && short-circuits, so the product code range is checked only when the
                    // dates are valid.
                    bool productCodesValid = IsValidRangeDate(InitialDate, FinalDate) &&
                            IsValidRangeCode(SearchAproxContext.SearchSelectInitial.Code, SearchAproxContext.SearchSelectFinal.Code,
                            "Productos");
                    var filter = GetFilter();
                    // The type ids come from the chosen product type; for example, "Servicios"
                    // sends [3].
                    filter.IdTypesProductsIncludes = TypeProductSelect.IdTypesIncludes;
                    // The filter is assigned to the grid even when validation fails, because the
                    // return comes after this line.
                    SelectedViewModel.Filter = filter;
                    if (!(productCodesValid))
                         return;
                }
                // Datos que solicitan al cancelar la carga
                IsCancelVisibility = Visibility.Visible;
                // Loading runs on the thread pool so the UI stays responsive. The cancel button
                // stays visible until the finally block runs.
                await Task.Run(SelectedViewModel.LoadDgvWithFilter);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Algo fallo durante el calculo del reporte \n" + ex.Message, "Utilidad por producto", MessageBoxButton.OK, MessageBoxImage.Error);
                Configuracion.GuardarError(
                    $"CaughtExceptionWhenUsedBy:[{RuntimeEnvironment.IdUser}] Exception:[{ex}]");
            }
            finally
            {
                // Runs on every exit, including a failed validation or an exception. It clears the
                // flag and the override cursor, and InvalidateRequerySuggested makes the commands
                // re-evaluate whether they can run.
                IsExecutingCalculate = false;
                IsCancelVisibility = Visibility.Collapsed;
                Mouse.OverrideCursor = null;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #region Graficar
        public override bool CanGraficar()
        {
            // A null A_ProductProfit counts as no graph permission. There must also be loaded
            // rows, and no chart window may already be open.
            return (A_ProductProfit?.Graph ?? false) && !DgvIsEmptyOrNull() && !IsExecutingGraphing;
        }

        public override void ExecuteGraficar()
        {
            try
            {
                WindowGraphView window;
                lock (controlGraphing)//Esto evitara eceuciones cruzadas se bloqueara y se terminara la variable(s) estaticas
                {
                    IsExecutingGraphing = true;
                     // The cast relies on SelectedViewModel being the DgvProductProfitViewModel
                     // created in the constructor. The chart receives the loaded rows and the PDF
                     // and Excel permissions, and the main view owns the window.
                     window =
                        new WindowGraphView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(),
                        new GraphProductProfit(ModelDocumentItem, ((DgvProductProfitViewModel)SelectedViewModel).DgvUtilityList, A_ProductProfit.PDF, A_ProductProfit.Excel));
                }
                // ShowDialog blocks until the window closes. IsExecutingGraphing stays true until
                // then, so a second chart cannot be opened.
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Algo fallo durante la vista de gratificación \n" + ex.Message, "Utilidad por producto", MessageBoxButton.OK, MessageBoxImage.Error);
                Configuracion.GuardarError(
                    $"CaughtExceptionWhenUsedBy:[{RuntimeEnvironment.IdUser}] Exception:[{ex}]");
            }
            finally
            {
                IsExecutingGraphing = false;
                Mouse.OverrideCursor = null;
                CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        private void ComboBoxTypeProduct_SelectionChanged(TypeProduct typeProductSelect)
        {
            // Replaces the search parameter array; a null selection falls back to AllProduc.
            if (SearchAproxContext != null)
                SearchAproxContext.ParametersData = new object[] { typeProductSelect?.TypoProduc ?? TypoProduc.AllProduc };
        }

        protected override List<Export> GetListExports()
        {
            // Offers only one export, a summary grouped by product.
            return new List<Export>
            {
                //Nuevo metodo de exportar
                new Export{Id = 1, ModeReport = ModeReportGeneration.summarized, ModeByWay = ByWay.Product, Description = "Reporte-Utilidad-Producto_Resumido",
                    NameReportShort = "Reporte Resumido"},
            };
        }

        /// <summary>
        /// Requires ModelDocumentItem to be non-null. For example, checked concepts with ids 4 and
        /// 7 give "4,7", and no checked concepts give an empty string. A search selection whose Id
        /// is 0 means none was picked, so its code becomes empty and that end of the range is left
        /// open.
        /// </summary>
        public override FilterReport GetFilter() =>
            new FilterReport
            {
                ModelDocument = ModelDocumentItem.Value,
                ModelName = ModelDocumentItem.Name,
                IdConceptDocument = string.Join(",", ConceptList.Where(item => item.IsChecked).Select(item => item.Id).ToList()),
                InitialCode = SearchAproxContext.SearchSelectInitial.Id == 0 ? string.Empty :
                                SearchAproxContext.SearchSelectInitial.Code,
                FinalCode = SearchAproxContext.SearchSelectFinal.Id == 0 ? string.Empty :
                                SearchAproxContext.SearchSelectFinal.Code,
                InitialDate = InitialDate,
                FinalDate = FinalDate,
                TypeReportValue = TypeReportForFilter,
                ClassificationCustumer = Classification.ConvertToListArrayFromArrayClassfier(ClassificationCustomer.ArrayOfClassifier, true),
                ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true)
            };
    }

}
