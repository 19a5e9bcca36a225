/*
 * View model that turns the user's choices into a report filter and fills the document utility
 * grid. It can also open a chart window and offers the export list. Both constructors wire the
 * commands and create the grid view model, and the second one also applies the user's permissions
 * to the parent's buttons. Calculate first validates the customer search, then checks the date
 * range and hands the built filter to the grid. The grid loads on a background thread. The
 * IsExecutingCalculate and IsExecutingGraphing flags, set under their locks, keep their commands
 * disabled while work runs.
 */
#region

using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.UI.AuxiliarGraph.WindowGraph;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using static Tablero_Comercial.Domain.Authorization;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.UI.Main;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Tablero_Comercial.Entities.Domain.Classification;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Utility.DocumentUtility.Graph;
using Tablero_Comercial.UI.Utility.DocumentUtility.Dgv;

#endregion

namespace Tablero_Comercial.UI.Utility.DocumentUtility;

internal class DocumentUtilityViewModel : UtilityViewModelBase<Entities.Domain.DocumentUtility>, IBaseReportExport<Entities.Domain.DocumentUtility>
{ 
    public DocumentUtilityViewModel() : base()
    {
        TypeReportForFilter = TypeReport.DocumentUtility;
        ConceptCommand = new ViewModelCommand(ExecuteConceptCommand, CanConcept);
        CalculateCommand = new ViewModelCommand(ExecuteCalculateCommandAsync, CanCalculate);
        SelectChangedCommand = new ViewModelCommand(ExecuteSelChangeCommand, CanSelChange);
        CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
        // The grid view model receives the Excel permission and this instance as its owner.
        // ExecuteGraficar later casts SelectedViewModel back to this type.
        SelectedViewModel = new DgvDocumentUtilityViewModel(A_DocumentUtiliy.Excel, this);
    }

    /// <summary>
    /// Runs the parameterless constructor first, so the commands and grid already exist before the
    /// parent is updated.
    /// </summary>
    public DocumentUtilityViewModel(BaseReportViewModel ViewModelFather) : this()
    {
        ExportPermission8020 = A_DocumentUtiliy.Excel;
        ViewModelFather.BtnExportVisible = A_DocumentUtiliy.Excel ? Visibility.Visible : Visibility.Collapsed;
        ViewModelFather.BtnGraficarVisible = A_DocumentUtiliy.Graph ? Visibility.Visible : Visibility.Collapsed;
        ViewModelFather.BtnReport8020Visible = A_DocumentUtiliy.Report8020 ? Visibility.Visible : Visibility.Collapsed;
        // Registers this view model as the parent's active content and keeps a reference to the
        // parent.
        ViewModelFather.SelectedViewModel = this;
        this.ViewModelFather = ViewModelFather;
    }

    /// <summary>
    /// Customer search context that starts with the object representing all customers.
    /// </summary>
    private SearchAproximationSingleViewModel _searchAproxContext = new(new CustumerRepository(), Search.ObjectRepresentAll(), null, null, TypeCustomerProvider.Custumer);
    public SearchAproximationSingleViewModel SearchAproxContext
    {
        get => _searchAproxContext;
        set
        {
            _searchAproxContext = value;
            OnPropertyChanged(nameof(SearchAproxContext));

        }
    }



    /// <summary>
    /// Calculation needs a chosen document model and no calculation already running.
    /// </summary>
    protected override bool CanCalculate(object obj) => ModelDocumentItem != null && !IsExecutingCalculate;

    private async void ExecuteCalculateCommandAsync(object? obj)
    {
        try
        {
            // Setting the flag makes CanCalculate return false, which disables the command until
            // the finally block clears it.
            lock (controlCalculate)
            {
                IsExecutingCalculate = true;
            }

            // Awaited before GetFilter runs, so the filter reads a validated selection.
            await SearchAproxContext.ValidateOrReplaceWithValidElement();


            bool isValid;
            lock (controlCalculate)
            {
                isValid = IsValidRangeDate(InitialDate, FinalDate);
                SelectedViewModel.Filter = GetFilter();
                // Returning for an invalid range still runs the finally block, which clears the
                // flag and hides the cancel control.
                if (!isValid) return;
            }

            IsCancelVisibility = Visibility.Visible;
            // The grid loads on a thread-pool thread. Awaiting it keeps the finally block from
            // running until the load has finished or failed.
            await Task.Run(SelectedViewModel.LoadDgvWithFilter);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Algo fallo durante el calculo del reporte \n" + ex.Message,
                "Utilidad por documento", MessageBoxButton.OK, MessageBoxImage.Error);
            Configuracion.GuardarError($"CaughtExceptionWhenUsedBy:[{RuntimeEnvironment.IdUser}] Exception:[{ex}]");
        }
        finally
        {
            IsExecutingCalculate = false;
            IsCancelVisibility = Visibility.Collapsed;
            Mouse.OverrideCursor = null;
            // Forces WPF to re-query CanExecute, so the calculate button enables again at once.
            CommandManager.InvalidateRequerySuggested();
        }
    }


    /// <summary>
    /// Charting needs the Graph permission, a grid with rows, and no chart window already open.
    /// </summary>
    public override bool CanGraficar() => (A_DocumentUtiliy?.Graph ?? false) && !DgvIsEmptyOrNull() && !IsExecutingGraphing;

    public override void ExecuteGraficar()
    {
        try
        {
            WindowGraphView graphWindow;
            lock (controlGraphing)
            {
                IsExecutingGraphing = true;
                // The chart gets the selected model, the grid's current list, and the PDF and
                // Excel permissions that control its own export options.
                graphWindow = new WindowGraphView(
                        RuntimeEnvironment.GetValidWindowForOwner<MainView>(),
                        new GraphDocumentUtility(ModelDocumentItem,
                            ((DgvDocumentUtilityViewModel)SelectedViewModel).DgvUtilityList,
                            A_DocumentUtiliy.PDF, A_DocumentUtiliy.Excel));
            }
            // ShowDialog blocks until the window closes. Until then IsExecutingGraphing stays true
            // and CanGraficar returns false.
            graphWindow.ShowDialog();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Algo fallo durante la vista de graficación \n" + ex.Message,
                "Utilidad por documento", MessageBoxButton.OK, MessageBoxImage.Error);
            Configuracion.GuardarError($"CaughtExceptionWhenUsedBy:[{RuntimeEnvironment.IdUser}] Exception:[{ex}]");
        }
        finally
        {
            IsExecutingGraphing = false;
            Mouse.OverrideCursor = null;
            CommandManager.InvalidateRequerySuggested();
        }
    }
    /// <summary>
    /// Checked concepts are joined by commas: with ids 3 and 7 checked, IdConceptDocument is "3,7",
    /// and with none checked it is empty. InitialCode is empty when the selected search item has Id
    /// 0, and FinalCode is always empty. Both classification arrays are converted with the same
    /// true argument.
    /// </summary>
    public override FilterReport GetFilter() => new()
    {
        ModelDocument = ModelDocumentItem.Value,
        ModelName = ModelDocumentItem.Name,
        IdConceptDocument = string.Join(",", ConceptList.Where(item => item.IsChecked).Select(item => item.Id).ToList()),
        InitialCode = SearchAproxContext.SearchSelect.Id == 0 ? string.Empty : SearchAproxContext.SearchSelect.Code,
        FinalCode = string.Empty,
        InitialDate = InitialDate,
        FinalDate = FinalDate,
        TypeReportValue = TypeReportForFilter,
        ClassificationCustumer = Classification.ConvertToListArrayFromArrayClassfier(ClassificationCustomer.ArrayOfClassifier, true),
        ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true)
    };

    /// <summary>
    /// Five exports, all grouped by document. They differ only in ModeReport, and their Description
    /// values serve as report names.
    /// </summary>
    protected override List<Export> GetListExports() => new()
    {
        new Export {Id = 1, Description ="Reporte-Utilidad-Documento_Resumido", NameReportShort = "Reporte Resumido",
            ModeByWay = ByWay.Document, ModeReport = ModeReportGeneration.summarized},
        new Export {Id = 2, Description ="Reporte-Utilidad-Documento_Resumido_Detallado", NameReportShort = "Reporte Detallado",
            ModeByWay = ByWay.Document, ModeReport = ModeReportGeneration.Detailed},
        new Export {Id = 3, Description ="Reporte-Utilidad-Documento_Documento-Cliente-Agente-Producto", NameReportShort = "Reporte Documento - Cliente - Agente - Producto",
            ModeByWay = ByWay.Document, ModeReport = ModeReportGeneration.DCAP},
        new Export {Id = 4, Description ="Reporte-Utilidad-Documento_Documentos por concepto", NameReportShort = "Reporte Documentos por concepto",
            ModeByWay = ByWay.Document, ModeReport = ModeReportGeneration.DocumentsConcept},
        new Export {Id = 5, Description ="Reporte-Utilidad-Documento_Documento-Producto-Envió", NameReportShort = "Reporte Documento - Producto - Envió",
            ModeByWay = ByWay.Document, ModeReport = ModeReportGeneration.DocumentsProductShipment},
    };
}
