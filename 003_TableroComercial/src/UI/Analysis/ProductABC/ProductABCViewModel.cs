/*
 * Backs the product ABC report screen. The constructor decides which measures the user may
 * analyse: sales amount, units, and profit only with cost access. It selects the first measure and
 * wires the calculate, export, classifier, help and selection-change commands. Each Can* check
 * returns whether its button is enabled and also builds the disabled tooltip, listing every failed
 * condition from shared base-class state such as the last filter, the grid rows and the three busy
 * flags. Export needs a prior calculation; CreateExcel then runs on a worker thread, fills one
 * worksheet per measure with values and formulas from row 8, formats it, saves, quits Excel and
 * releases every COM reference.
 */
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Analysis.ProductABC.HelpProductABC;
using Tablero_Comercial.UI.Components.ActionCancelButtons;
using Tablero_Comercial.UI.Dashboard.SalesandTops;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using Tablero_Comercial.UI.Main;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using RuntimeEnvironment = Tablero_Comercial.Domain.RuntimeEnvironment;

namespace Tablero_Comercial.UI.Analysis.ProductABC
{
    /// <summary>
    /// ViewModel para el reporte de análisis ABC de productos
    /// </summary>
    internal class ProductABCViewModel : ABCReportsViewModelBase
    {
        /// <summary>
        /// Método que se carga de forma asíncrona al instanciar el clase
        /// </summary>
        private async void LoadInitialResourcesAsync() => // acciones para cargar rerecursos asíncronos por ahora solo lo usa para cargar el utilizador de clasificadores
            await UseClassifiersContext.InitialicedClassificationProduct();

        /// <summary>
        /// Constructor públicp de la clase
        /// </summary>
        public ProductABCViewModel()
        {
            // especifica la entidad de la entidad que se estará trabajando
            EntityFromABC = ByWay.Product;

            // inicialización de componente de control de cancelación de proceso solo para el botón de calcular
            CalculateCancelContext.ToolTipContentEnabled = "Consultara información a la base de datos y procesara en base a los filtros establecidos, si no se selecciona ningún clasificador no se filtra por este parámetro";

            // inicialización del componente de control de cancelación de proceso solo para el botón de exportar
            ExportCancelContext = new ActionCancelButtonsViewModel
            {
                // se inicializa la fuente de tocken para la cancelación del proceso
                CancelGlobalTokenSource = new CancellationTokenSource(),
                // se le indica la descripción del botón de exportar
                LeyendButtonAction = "Exportar Productos",
                // se le indica la descripción del botón de cancelar
                LeyendButtonCancel = "Cancelar",
                // descripción del elemento ABC que exportará información
                ToolTipContentEnabled = "Exportara la información calculada a un libro de excel en todas las formas de representación disponibles, cada una en una hoja diferente"
            };

                // The count and order of this list drive the export. CreateExcel creates one
                // worksheet per entry in this order and casts each EnumItem to ABCPropertyValue,
                // so every entry must carry that enum. Without cost access the profit entry is
                // left out, so those users get two sheets instead of three and can never pick
                // profit as the measure.
                ListOfRepresentation = !RuntimeEnvironment.SalesUtilityAccess ? // Se verifica si el usuario cuenta con el acceso a costo y utilización des piezas
                    new List<ItemComboEnum> // en caso de que no tenga acceso se envía solo las opciones de unidades y importes
                    {
                            new ItemComboEnum
                            {
                                // Both branches begin with this same sales-amount entry, so the
                                // default selection made at the end of the constructor is the
                                // sales amount whatever the user's access.
                                Id = 1,
                                Description = "Importe de ventas",
                                EnumItem = ABCPropertyValue.Net
                            },
                            new ItemComboEnum
                            {
                                Id = 2,
                                Description = "Unidades",
                                EnumItem = ABCPropertyValue.Units
                            }
                    } : //en caso de que tenga acceso a los costos saldrá la opción adicional de valor de utilidad
                    new List<ItemComboEnum>
                    {
                            new ItemComboEnum
                            {
                                // This branch repeats the first two entries unchanged and only
                                // appends profit, so the sales-amount and units sheets are built
                                // the same way for both kinds of user.
                                Id = 1,
                                Description = "Importe de ventas",
                                EnumItem = ABCPropertyValue.Net
                            },
                            new ItemComboEnum
                            {
                                Id = 2,
                                Description = "Unidades",
                                EnumItem = ABCPropertyValue.Units
                            },
                            new ItemComboEnum
                            {
                                Id = 3,
                                Description = "Utilidad",
                                EnumItem = ABCPropertyValue.Utility
                            }
                    };
            // se inician las tareas asíncronas siguientes
            LoadInitialResourcesAsync();


            // Comando para las acciones de cálculo
            CalculateCancelContext.ActionCommand = new ViewModelCommand(ExecuteCalculateCommand, CanCalculateCommand);

            // comando para acciones de clasificadores
            ClassifiersCommand = new ViewModelCommand(ExecuteClassifiersCommand, CanClassifiersCommand);

            // comando para acciones de exportación
            ExportCancelContext.ActionCommand = new ViewModelCommand(ExecuteExportCommand, CanExportCommand);

            // se inicia los comando de ayuda
            HelpCommand = new ViewModelCommand(ExecuteHelpCommand, CanHelpCommand);

            // This runs after the list is built, so the first entry (sales amount) is preselected.
            // CanCalculateCommand refuses to run while this value is null, which happens here only
            // if the list has no entries.
            ItemOfRepresentation = ListOfRepresentation?.FirstOrDefault();

            // Inicializa el comando de selección de cliente y de selección de representación
            SelChangeCommand = new RelayCommand<ItemComboEnum>(ExecuteSelChangeCommand, CanSelChangeCommand);

        }

        /// <summary>
        /// Validador del comando de ayuda
        /// </summary>
        /// <param name="obj"> objeto nullable</param>
        /// <returns>siempre regresará verdadero</returns>
        protected override bool CanHelpCommand(object obj) => true;

        /// <summary>
        /// Ejecutor de las acciones para llamar a la ayuda
        /// </summary>
        /// <param name="obj">objeto de parámetros nulos</param>
        protected override void ExecuteHelpCommand(object obj)
        {
            // variable para almacenar la ventana principal si existe para pasar a la ventana de ayuda como ventana precedente
            System.Windows.Window owner = null;
            // se incia un ciclo para buscar las ventanas actualmente activas en el ensamblado principal
            foreach (object item in Application.Current.Windows)
            {
                // se verifica que el proceso de busqueda sea una instancia de la ventana principal 
                if (item is MainView main && main.IsVisible) // si si lo es y se encueta visible se instancia a la variable de la ventana principal y termina el ciclo
                {
                    // Only a visible main window is taken as owner, so the help dialog is never
                    // parented to a hidden instance. If no visible one is found, owner stays null
                    // and the dialog opens without a parent.
                    owner = main;
                    // Leaving the loop here keeps the first visible match even when several main
                    // windows are open.
                    break;
                }
            }

            // se crea la ventana de ayuda
            HelpProductABCView message = new HelpProductABCView(
                owner // se especifica la ventana padre
                );

            // la se muestra la ventana de ayuda 
            _ = message.ShowDialog();

        }

        /// <summary>
        /// Verificara si se puede ejecutar la selección de clasificadores
        /// </summary>
        /// <param name="obj">Parámetro de objeto nulo para cumplir con el interface</param>
        /// <returns>verdadero o falso dependiendo de las validaciones del sistema</returns>
        protected override bool CanClassifiersCommand(object obj)
            => Authorization.A_ProductABCReport?.Access == true && //verificación de permisos para realizar la acción
            UseClassifiersContext?.ClassificationProduct?.ArrayOfClassifier?.Select
            (
                x =>
                x != null
            )?.Aggregate
            (
                true, (acc, x) => acc && x
            ) == true; // verificación de que existan clasificadores no nullos para cargar la ventana de clasificadores

        /// <summary>
        /// Ejecuta el hacer visible la ventana de clasificadores
        /// </summary>
        /// <param name="obj">Parámetro de objeto nulo para cumplir con el interface</param>
        protected override void ExecuteClassifiersCommand(object obj)
        {
            //Se instancia la ventana llamada form de selector de categorías
            SelectSorterView modal = new SelectSorterView(

                //Características base para la instancia de la ventana de dialogo
                RuntimeEnvironment.GetValidWindowForOwner<MainView>(), //Se obtiene el contexto de quien lo esta llamando
                                                                                                                      //se ejecuta de forma modal por que tiene que escoger una
                                                                                                                      //opción para poder regresar a la ventana de que la llamo

                //Se pasan los argumentos necesarios para el formulario de seleccion de clasificador
                UseClassifiersContext.ClassificationProduct //Se pasa la clasificación global de productos
                                        //que es donde se guardara la respuesta del clasificador
            );

            //Si la respuesta del formulario de selección abre con éxito y regresa un estado verdadero se retupla el valor de
            //la categoría de productos seleccionados globalmente
            if (modal.ShowDialog() == true)
                UseClassifiersContext.ClassificationProduct =
                    modal.ClassificationResponse;
        }

        /// <summary>
        /// Verificará si se puede ejecutar el proceso de exportación
        /// </summary>
        /// <param name="obj">Parámetro de Objeto nulo para cumplir con el interface</param>
        /// <returns>Será verdadero o falso dependiendo si se tienen las condiciones para ejecutar la exportación</returns>
        protected override bool CanExportCommand(object obj)
        {

            // nueva varible para acumular los motivos por lo que no se puede ir calculado sean los que sean para poder anexarlos
            // como descripción en la matra de progreso cuando un proceso no se permite ejecutar
            string result = "";

            // se verifica el permiso de acceso a este reporte para anexar en el mensaje en caso de no contar con él
            if (!(Authorization.A_ProductABCReport?.Access == true))
                result += "\nNo se cuenta con acceso a este reporte";

            // se verifica el permiso de acceso a este reporte en forma de exportación para anexar en el mensaje en caso de no contar con él
            if (!(Authorization.A_ProductABCReport?.Excel == true))
                result += "\nNo se cuenta con permiso de exportación de este reporte";

            // verificar si hay formas de representación validas
            if (!(ListOfRepresentation?.Any() == true))
                result += "\nNo se encontraron opciones de representación disponibles";

            // si el reporte no se ha calculado antes y cargado al lienzo de exportación no permite continuar 
            if (_lastFilterAnalisisABC is null)
                result += "\nNo se ha calculado este reporte";

            // si el reporte no presenta info no permite continuar
            if (!(DgvList?.Any() == true))
            {
                // A null grid counts as empty, because ?.Any() yields null and the comparison with
                // true fails. Each failed check appends its own line to result. For example, with
                // no access and no rows the tooltip reads "Algunas condiciones no permiten:"
                // followed by the access line and this line, each starting on a new line.
                result += "\nNo hay datos para exportar";
            }

            // En caso de que el proceso de cálculo o exportación se esté ejecutando actualmente
            if (_isExecutingCalculate ||
                _isExecutingExport ||
                _isExecutingSelChange)
                result += "\nUn procedimiento en ejecución";

            // si la variable de resultado está llena se asigna la descripción de la variable a la descripción del componente para que en la matra de
            if (!string.IsNullOrEmpty(result))
                ExportCancelContext.ToolTipContentNotEnabled = "Algunas condiciones no permiten:" + result;
            // en dado caso de que todo se ejecute es bien se deja vacío
            else
                ExportCancelContext.ToolTipContentNotEnabled = "";

            // verificar permisos de acceso al reporte
            return Authorization.A_ProductABCReport?.Access == true     //validación de que tenta con acceso a este reporte
                && Authorization.A_ProductABCReport?.Excel == true      // validación de que tenga acceso a la exportación
                && ListOfRepresentation?.Any() == true                  //validación de que tenga representaciones disponibles
                && _lastFilterAnalisisABC != null                  // validación de que el reporte haya sido previamente calculado
                && DgvList?.Any() == true                               // validación de que haya datos para exportar
                                                                        // una operación esté ejecutando en este proceso 
                && !(
                    _isExecutingCalculate || //se verifica que no se esté ejecutando un proceso de cálculo
                    _isExecutingExport || // se verifica que no se esté ejecutando un proceso de exportación
                    _isExecutingSelChange
                    );     //se verifica que no se esté ejecutando una acción de los combobox

        }


        /// <summary>
        /// Verificará si se puede ejecutar el proceso de cálculo
        /// </summary>
        /// <param name="obj">Parámetro de Objeto nulo para cumplir con el interface</param>
        /// <returns>Será verdadero o falso dependiendo si se tienen las condiciones para ejecutar el cálculo</returns>
        protected override bool CanCalculateCommand(object obj)
        {
            // nueva varible para acumular los motivos por lo que no se puede ir calculado sean los que sean para poder anexarlos
            // como descripción en la matra de progreso cuando un proceso no se permite ejecutar
            string result = "";

            // se verifica el permiso de acceso a este reporte para anexar en el mensaje en caso de no contar con él
            if (!(Authorization.A_ProductABCReport?.Access == true))
                result += "\nNo se cuenta con acceso a este reporte";

            // si no hay forma de representación inicial seleccionada no se puede ejecutar el cálculo en la primera selección
            if (ItemOfRepresentation is null)
                result += "\nNo se ha seleccionado ninguna forma de representación";

            // Se verifica que los clasificadores no vengan nulos para poder permitir correr el proceso de cálculo
            if (!(
                    UseClassifiersContext?.ClassificationProduct
                    ?.ArrayOfClassifier?.Aggregate
                    (true, (acc, x) => acc && x != null) == true))
                result += "\nProblemas con los clasificadores";


            // En caso de que el proceso de cálculo o exportación se esté ejecutando actualmente
            if (_isExecutingCalculate ||
                _isExecutingExport ||
                _isExecutingSelChange)
                result += "\nUn procedimiento en ejecución";

            // si la variable de resultado está llena se asigna la descripción de la variable a la descripción del componente para que en la matra de
            if (!string.IsNullOrEmpty(result))
                CalculateCancelContext.ToolTipContentNotEnabled = "Algunas condiciones no permiten:" + result;
            // en dado caso de que todo se ejecute es bien se deja vacío
            else
                CalculateCancelContext.ToolTipContentNotEnabled = "";

            // confirmar el permiso de consultar la información
            return Authorization.A_ProductABCReport?.Access == true //se verifica que tenga acceso a este reporte de facturación
                && ListOfRepresentation?.Any() == true              // quiere decir que se hayan cargo formas de representación en la lista
                && ItemOfRepresentation != null                     // que exista una forma de representación seleccionada
                // que nos se esté ejecutando ningún proceso
                && (
                UseClassifiersContext?.ClassificationProduct?.ArrayOfClassifier?.Aggregate
                    (true, (acc, x) => acc && x != null) == true     // verificación que los clasificadores no vengan nulos
                )
                && !(
                _isExecutingCalculate ||    // el comandohace la verificación de que no se se esté ejecutarndo un proceso de cálculo
                _isExecutingExport || // el comandohace la verificación de que no se se esté ejecutarndo un proceso de exportación
                _isExecutingSelChange
                );     //se verifica que no se esté ejecutando una acción de los combobox

        }

        /// <summary>
        /// Este proceso de ejecutara la exportación de la infromación a excel por cada una de las reprsentaciones seleccionadas
        /// </summary>
        /// <param name="filename">cadena de caracteres con la ruta y nombre del archivo en donde se exportara la información</param>
        /// <param name="list">lista de información para la exportación</param>
        /// <param name="cancellationTokenSource">Token de cancelación en caso de que se requiera interrumpir el proceso</param>
        /// <returns>es una tarea de verificación de la exportación, será verdadero o false leuego de haber instanciado un nuevo
        /// archivo excel y haberle enviado toda la información de cálculo para su exportación</returns>
        protected override Task<bool> CreateExcel(string filename, List<ABCEntity> list, CancellationTokenSource cancellationTokenSource) =>
            Task.Run(() =>
            {
                // variable para ek objeto de aplicación
                Microsoft.Office.Interop.Excel.Application xlApp = null;
                // variable para el libro creado
                Workbook xlWorkBook = null;
                // variable para las hojas de trabajo
                List<Worksheet> xlWorkSheet = null;

                // se inicia el try catch 
                try
                {

                    // The body runs on a thread-pool thread, so the wait cursor is set through the
                    // UI dispatcher. The cancellation token passed to Task.Run only keeps the work
                    // from starting if it is already cancelled at that moment; nothing inside this
                    // body reads it.
                    Application.Current.Dispatcher.Invoke(delegate { Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait; });

                    // inicializa la barra de cálculo
                    if (!ProgressBarContext.IsIndeterminate) ProgressBarContext.IsIndeterminate = true;

                    // valor de progreso inicial en cero
                    ProgressBarContext.ValueProgress = 0;

                    // mensaje del progreso
                    ProgressBarContext.DescriptionLabelProgress = "Inicializando Instancia de Excel";

                    // visibilidad de la barra de progreso
                    ProgressBarContext.VisibilityProgress = Visibility.Visible;


                    // inicializar el objeto de aplicación de excel
                    xlApp = new Microsoft.Office.Interop.Excel.Application();


                    // crear un nuevo libro de excel
                    xlWorkBook = xlApp.Workbooks.Add(Type.Missing);


                    // se instancian la lista de libros
                    List<Worksheet> libro = new List<Worksheet>();

                    // se agrega a la lista el primer libro
                    libro.Add(xlWorkBook.Worksheets[1]);

                    // The field holds the same list object as libro, so sheets added in the loop
                    // below are also released in the finally block, even when a later step throws.
                    // The loop reuses the workbook's first sheet and adds Count - 1 more; for
                    // example, three measures give the original sheet plus two new ones.
                    xlWorkSheet = libro;

                    // se inicia un for que iniciará en 1 para que comienza agregando a partir de 1 el resto de los libros
                    for (int i = 1; i < ListOfRepresentation.Count; i++)
                        // se agrega un to la lista a partir del 1
                        libro.Add(xlWorkBook.Worksheets.Add());

                    // for que instanciara un libro por cada representación que haya sido solicitada
                    for (int c = 0; c < ListOfRepresentation.Count; c++)
                    {
                        // se extrae la prop enum de forma de representación para poder iterar delegados de linq agragate etc  
                        ABCPropertyValue enumValueInIteration = (ABCPropertyValue)ListOfRepresentation[c].EnumItem;

                        // se asigna el nombre de la hoja en función del enum
                        string sheetName = enumValueInIteration.NamesSheetByEnum();

                        // creación de la lista de encabezados
                        List<object> headers = new List<object>
                            {
                                //Etiqueta,
                                "",
                                //Número progresivo , 
                                "#",
                                //Código, 
                                "Código",
                                //Nombre, 
                                "Producto",
                                //Unidades, 
                                "Unidades",
                                //Ventas, 
                                "Importe Ventas",
                                //Descuento, 
                                "Descuento",
                                //Costo, 
                                "Costo",
                                //Utilidad, 
                                "Utilidad",
                                //Margen, 
                                "Margen",
                                //Participación Relativa, 
                                $"Participación\r\nRelativa\r\n{sheetName}",
                                //Participación Acumulada, 
                                $"Participación\r\nAcumulada\r\n{sheetName}",
                                //Clasificación ABC, 
                                "Clasificación\r\nABC",
                                //Participación Acumulada Producto, 
                                "Participación\r\nAcumulada\r\nProducto",
                                //Porcentaje de Reprecentación,
                                $"Porcentaje de\r\nRepresentación\r\nClasificación\r\n{sheetName}",
                                //Porcentaje de Reprecentación Producto,
                                $"Porcentaje de\r\nRepresentación\r\nClasificación\r\nProducto",
                                //Búsqueda para limitane A,
                                "Búsqueda de\r\nValor\r\nlimitante A"
                            };

                        // se actualiza la barra de progreso
                        ProgressBarContext.DescriptionLabelProgress = $"Insertando encabezado de exportación Hoja {sheetName}";

                        // instancia de la fila en la que empezarán los encabezados
                        int rowHeadersBegin = 8,
                            rowHeadersEnd = rowHeadersBegin,
                            // fila en la que se empezarán a insertar los datos
                            rowBodyBegin = rowHeadersBegin;

                        // se configura el obj Headers para la inserción del título, descripciones 
                        ParamsHeaderExportWorksheet paramsHeader = new ParamsHeaderExportWorksheet
                        {
                            // libro en el que se encuentra la hoja
                            Workbook = xlWorkBook,
                            // hoja de trabajo que insertará el título y las descripciones
                            Worksheet = libro[c],
                            // columna de inicial para insertar el título
                            FirstColumn = 1,
                            // columna final para insertar el título
                            LastColumn = 11,
                            // nombre del sistema
                            SystemName = RuntimeEnvironment.SystemName,
                            // versión del sistema
                            SystemVersion = RuntimeEnvironment.Version,
                            // fehca de generación del documento
                            DTGeneration = DateTime.Now,
                            // nombre de la empresa
                            Company = Properties.Settings.Default.CompanyName,
                            // título de la exportación
                            ExportTitle = "Análisis ABC de Producto",
                            // descripción de fechas iniciales-finales
                            DescriptionLabel1 = $"Fecha Inicial: {_lastFilterAnalisisABC.InitialDate:dd/MM/yyyy} a  Fecha Final: {_lastFilterAnalisisABC.FinalDate:dd/MM/yyyy}",
                            // descripción de si incluye o no incluye inactivos
                            DescriptionLabel2 = _lastFilterAnalisisABC.IsItIncludingInactive ? "Incluye Inactivos" : "No Incluye Inactivos"
                        };

                        // insertar el título y las descripciones de la hoja
                        Headers.HeaderExportWorksheetBy(paramsHeader);

                        // se configura el obj HeadersColumns para la inserción de encabezados de columnas
                        ParamsHeaderColumnsWorksheet paramsHeadersColumns = new ParamsHeaderColumnsWorksheet
                        {
                            // libro en el que se encuentra la hoja
                            Workbook = xlWorkBook,
                            // hoja en donde se insertarán las columnas
                            Worksheet = libro[c],
                            // lisdta de encabezados que se instertarán las columnas
                            ColumnHeaders = headers.ToArray(),
                            // fila en la que se ubicarán los encabezados en la hoja
                            Row = (uint)(rowHeadersBegin - 1),
                            LeftColumn = 1,
                            IsWithAutoFilter = true,
                            // color de interior de los encabezados
                            InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                            // color de fuente de los encabezados
                            FontColor = RuntimeEnvironment.FontColorHeaders
                        };

                        // inserta los encabezados
                        Headers.HeaderColumnsWorksheetBy(paramsHeadersColumns);


                        // instancia del objeto que almacenará los valores de la inserción
                        object[,] values = new object[list.Count, headers.Count];

                        // se desactiva la barra de progreso para que no se muestre la que se bloquee
                        ProgressBarContext.IsIndeterminate = false;

                        // se cambia la instrucción a la matra de progreso
                        ProgressBarContext.DescriptionLabelProgress = $"Procesando filas Hoja {sheetName}";

                        // asignar nombre a la hoja en función de la enum
                        libro[c].Name = sheetName;

                        // ordenar la lista por número y configuración del delegado de paralleling
                        OrderedParallelQuery<ABCEntity> orderedItems = list
                                // se convierte la lista en una consulta paralela
                            .AsParallel()
                            // se inicia y se especifica el grado de paralelismo a utilizar basado en un porcentaje del procesador
                            .WithDegreeOfParallelism(UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor())
                            // enseguida se inicia el select allí es donde se hace parallel el bucle
                            .Select(delegate (ABCEntity item)
                            {
                                // variable para obtener los datos de abc en función de la enum
                                if (item.DictionaryPropsABCValue.TryGetValue(enumValueInIteration, out PropsABCOnValue propsValue
                                    ))
                                {
                                    // The results for the current measure are copied onto the
                                    // shared fields of the same ABCEntity objects. After this
                                    // sheet they hold this measure's ranking, and the next sheet
                                    // overwrites them. PLINQ hands each element to a single
                                    // worker, so no two workers write the same item.
                                    item.Number = propsValue.Number;
                                    item.RelativePartInv = propsValue.RelativePartInv;
                                    // CumulativePartInv of the last A and last B rows later feeds
                                    // the class percentage column O.
                                    item.CumulativePartInv = propsValue.CumulativePartInv;
                                    // CumulativePartItem of the last A and last B rows later feeds
                                    // the product-share class column P.
                                    item.CumulativePartItem = propsValue.CumulativePartItem;
                                    // Classification is compared below with "A" and "B" to find
                                    // the last row of each class.
                                    item.Classification = propsValue.Classification;
                                }
                                else
                                    item.Number = -1;

                                // An item with no entry for this measure keeps its previous share
                                // values but gets Number -1, so the OrderBy puts it ahead of every
                                // ranked item. The query is lazy. Each later enumeration (the
                                // limit search, the two LastOrDefault calls and the foreach)
                                // reruns this select, which writes the same values again.
                                return item;
                            })
                        // en pasos siguientes viene el ordenamiento agragate que también trabajará con parallel
                        // este es un ordenamiento parelelo
                        .OrderBy(x => x.Number);

                        // The measure decides which column the relative share divides. The headers
                        // put Unidades in column 5, Importe Ventas in 6 and Utilidad in 9
                        // (1-based), matching the indexes passed in the switch. A measure outside
                        // these cases leaves the letter null and the total 0.
                        string excelLetterColumnForRepresentation = null;
                        // The total covers the whole list and is written as a literal into every
                        // share formula. For example, sales of 250 and 750 give 1000, so a row at
                        // 250 gets =F8/1000, which is 0.25.
                        double sumRepresentation = 0;
                        switch (enumValueInIteration)
                        {
                            // en caso de ser por unidades
                            case ABCPropertyValue.Units:

                                // se extrata la letra de la columna letra de la columna para unidades
                                excelLetterColumnForRepresentation = UtilitiesForExcel.GetExcelColumnName(5);
                                // sacar sumatoria total de unidades
                                sumRepresentation = list.Sum(x => x.Units);

                                // Units are summed over every item in the list, including any
                                // without an entry for this measure, so each share is taken
                                // against the full list total.
                                break;

                            // en caso de ser por importe ventas
                            case ABCPropertyValue.Net:

                                // se extrata la letra de la columna letra de la columna para importe de ventas
                                excelLetterColumnForRepresentation = UtilitiesForExcel.GetExcelColumnName(6);
                                // sacar sumatoria total de importe de ventas
                                sumRepresentation = list.Sum(x => x.Net);

                                // The sales amount is the default measure, selected first in the
                                // constructor.
                                break;


                            // en caso de ser por utilidad
                            case ABCPropertyValue.Utility:

                                // se extrata la letra de la columna letra de la columna para utilidad
                                excelLetterColumnForRepresentation = UtilitiesForExcel.GetExcelColumnName(9);
                                // sacar sumatoria total de utilidad
                                sumRepresentation = list.Sum(x => x.Utility);

                                // Profit only reaches this switch for users with cost access,
                                // since the list gets that entry only then.
                                break;
                        }

                        // variable para poder declarar una linea de código más grande sin generar warnings
                        int counterBodyInt = 0,
                            searchValueLimitAPlus = rowHeadersBegin + list.Count - 1,
                            rowHeadersBeginPlus = rowHeadersBegin;

                        // obtener el número de la linea del límite de A en base del número total de registros
                        rowHeadersEnd = rowHeadersBeginPlus + (orderedItems
                            .OrderBy(x => Math.Abs(x.SearchValueLimitA))
                            .FirstOrDefault()?.Number ?? 0) - 1;

                        // variable para primera y última clasificación
                        ABCEntity lastClassificationA = orderedItems.LastOrDefault(x => x.Classification.Equals("A")),
                            lastClassificationB = orderedItems.LastOrDefault(x => x.Classification.Equals("B"));

                        // variables para guardar las participaciones de clasificación
                        double cumulativeValueA = lastClassificationA != null ? !double.IsNaN(lastClassificationA.CumulativePartInv) ?
                                lastClassificationA.CumulativePartInv : 0 :
                                lastClassificationA?.CumulativePartInv ?? 0,
                             cumulativeValueItemA = lastClassificationA != null ? !double.IsNaN(lastClassificationA.CumulativePartItem) ?
                                lastClassificationA.CumulativePartItem : 0 :
                                lastClassificationA?.CumulativePartItem ?? 0,
                             cumulativeValueB = lastClassificationB != null ? !double.IsNaN(lastClassificationB.CumulativePartInv) ?
                                lastClassificationB.CumulativePartInv : 0 :
                                lastClassificationB?.CumulativePartInv ?? 0,
                             cumulativeValueItemB = lastClassificationB != null ? !double.IsNaN(lastClassificationB.CumulativePartItem) ?
                                lastClassificationB.CumulativePartItem : 0 :
                                lastClassificationB?.CumulativePartItem ?? 0;

                        // for para ordenar la info en una lista y enviarla a la hoja de excel
                        foreach (ABCEntity item in orderedItems)
                        {
                            // se ingresa la descripción
                            values[
                                counterBodyInt,
                                0
                                ] = "";

                            // se ingresa el número
                            values[
                                counterBodyInt,
                                1
                                ] = item.Number;

                            // se ingresa el código de producto   
                            values[
                                counterBodyInt,
                                2
                                ] = item.Code.NormaliceTextCodesForExcel();

                            // se ingresa la descripción del producto   
                            values[
                                counterBodyInt,
                                3
                                ] = item.Name.NormaliceTextNamesForExcel();

                            // se ingresa Unidades   
                            values[
                                counterBodyInt,
                                4
                                ] = item.Units;

                            // se ingresa ventas     
                            values[
                                counterBodyInt,
                                5
                                ] = item.Net;

                            // se ingresa el Descuento  
                            values[
                                counterBodyInt,
                                6
                                ] = item.Discount;


                            // validación de si en forma de acceso tiene a la utilidad y a la forma de representación para mostrar solo la información que se pueda mostrar en pantalla
                            // se ingresa el  Costo 
                            // se valida si cuenta con acceso a costos para poder mostrar el valor en la cuadrícula
                            values[
                               counterBodyInt,
                                7
                                ] = RuntimeEnvironment.SalesUtilityAccess ? item.Cost : 0;


                            // se ingresa  la Utilidad
                            // se valida si cuenta con acceso a costos para poder mostrar el valor en la cuadrícula
                            values[
                               counterBodyInt,
                                8
                                ] = RuntimeEnvironment.SalesUtilityAccess ? item.Utility : 0;



                            // se ingresa el  Margen
                            // se valida si cuenta con acceso a costos para poder mostrar el valor en la cuadrícula
                            values[
                               counterBodyInt,
                                9
                                ] = RuntimeEnvironment.SalesUtilityAccess ? item.Margin : 0;


                            // se ingresa la participación relativa 
                            values[
                                counterBodyInt,
                                10
                                ] = $"={excelLetterColumnForRepresentation}" +
                                $"{rowBodyBegin}/{sumRepresentation.ToString(CultureInfo.InvariantCulture)}";

                            // se ingresa  la participación acumulada
                            // validacion de caso en el que sea el primer elemento de la lista para que solo haga referencia a si mismo
                            values[
                                counterBodyInt,
                                11
                                ] = counterBodyInt > 0 ?
                                $"=L{rowBodyBegin - 1} + K{rowBodyBegin}" :
                                // deformula
                                $"=K{rowHeadersBegin}";

                            // se ingresa  la participación clasificación
                            values[
                                counterBodyInt,
                                12
                                ] =
                                $"=IF(AND(L{rowBodyBegin}>0.95, " +
                                    $"OR(M{rowBodyBegin - 1}=\"C\", M{rowBodyBegin - 1}=\"B\")), " +
                                    $"\"C\", " +
                                        $"IF(AND(L{rowBodyBegin}>0.80, " +
                                            $"OR(M{rowBodyBegin - 1}=\"B\", M{rowBodyBegin - 1}=\"A\")),\"B\"," +
                                            "\"A\"))";


                            // se ingresa  la participación acumulada por producto
                            values[
                                counterBodyInt,
                                13
                                ] = $"=B{rowBodyBegin}/{list.Count}";

                            // se ingresa  el porcentaje de la representación de clasificación
                            values[
                                counterBodyInt,
                                14
                                ] =
                                $"=IF(M{rowBodyBegin}=\"A\", {cumulativeValueA.ToString(CultureInfo.InvariantCulture)}," +
                                $"IF(M{rowBodyBegin}=\"B\", {cumulativeValueB.ToString(CultureInfo.InvariantCulture)} - {cumulativeValueA.ToString(CultureInfo.InvariantCulture)}," +
                                $"IF(M{rowBodyBegin}=\"C\", 1 - ({cumulativeValueB.ToString(CultureInfo.InvariantCulture)} - {cumulativeValueA.ToString(CultureInfo.InvariantCulture)}) - {cumulativeValueA.ToString(CultureInfo.InvariantCulture)}," +
                                "0)))";

                            // se ingresa  el porcentaje de la representación de clasificación del producto
                            values[
                                counterBodyInt,
                                15
                                ] =
                                $"=IF(M{rowBodyBegin}=\"A\", {cumulativeValueItemA.ToString(CultureInfo.InvariantCulture)}," +
                                $"IF(M{rowBodyBegin}=\"B\", {cumulativeValueItemB.ToString(CultureInfo.InvariantCulture)} - {cumulativeValueItemA.ToString(CultureInfo.InvariantCulture)}," +
                                $"IF(M{rowBodyBegin}=\"C\", 1 - ({cumulativeValueItemB.ToString(CultureInfo.InvariantCulture)} - {cumulativeValueItemA.ToString(CultureInfo.InvariantCulture)}) - {cumulativeValueItemA.ToString(CultureInfo.InvariantCulture)}," +
                                "0)))";

                            // se ingresa  el porcentaje de búsuqueda de valor limitante A
                            values[
                                counterBodyInt,
                                16
                                ] = $"=1-L{rowBodyBegin}-N{rowBodyBegin}";

                            // The array row and the sheet row advance together, so rowBodyBegin
                            // always equals 8 + counterBodyInt and each formula written above
                            // points at its own sheet row. The cumulative share chains on the row
                            // above. With relative shares 0.5 and 0.3 in K8 and K9, L8 =K8 gives
                            // 0.5 and L9 =L8 + K9 gives 0.8.
                            counterBodyInt++;
                            // The class formula in column M looks at the row above. Past 0.95
                            // cumulative it gives C only if that row is B or C; past 0.80 it gives
                            // B only if that row is A or B; otherwise it gives A. On row 8 the row
                            // above is the header cell, which is neither letter, so the first
                            // product is always A. A row reaching 0.97 right after an A becomes B,
                            // so C can only follow B.
                            rowBodyBegin++;

                            // Progress is reported after every row against the full list count,
                            // for example 50 of 200, while the bar was switched to determinate
                            // before the loop.
                            ProgressBarContext.SetValueProgressNonConcurrent(valueInIteration: counterBodyInt, totalValues: list.Count);
                        }

                        // Columns O and P split the class shares using the cumulative values of
                        // the last A and last B rows, with NaN or a missing class taken as 0. For
                        // A at 0.8 and B at 0.95, an A row shows 0.8, a B row 0.95 - 0.8 = 0.15,
                        // and a C row 1 - 0.15 - 0.8 = 0.05. Column N is rank over count, so rank
                        // 3 of 10 gives 0.3. Column Q is 1 minus the cumulative share minus N.
                        ProgressBarContext.DescriptionLabelProgress = $"Aplicando formatos y estilos Hoja {sheetName}";

                        // se vulve a activar el movimiento del movimiento infinito de la barra de progreso
                        ProgressBarContext.IsIndeterminate = true;

                        // se hace una refencia a las coordenadas en las que se inicia a ingresar la info y se guardan los valores
                        // se inicia una publicación de valores masivos
                        //vertical 
                        //indice 1 a la derecha
                        //indice 2 hacia a bajo
                        int rows = values.GetLength(0),
                            columns = values.GetLength(1);
                        // The whole block is written in one COM call. Rows come from the list
                        // count and there are 17 columns, so 100 products fill A8:Q107. Strings
                        // that begin with = are taken by Excel as formulas, which makes the share,
                        // class and limit columns live formulas.
                        Range rg = libro[c].Range[
                                    $"A{rowHeadersBegin}:" +
                                    $"{UtilitiesForExcel.GetExcelColumnName(columns)}" +
                                    $"{rowHeadersBegin + rows - 1}"];

                        // hace de que el rango de rg no venga nulo
                        if (rg != null)
                        {
                            // se asignan los valores al rango
                            rg.Value = values;

                            // se asigna el estilo de línea de los bordes
                            rg.Borders.LineStyle = XlLineStyle.xlContinuous;

                            // Each Range obtained through interop is released right after use, so
                            // no runtime callable wrapper keeps a reference to Excel once the
                            // export ends. Every range below follows the same pattern.
                            Marshal.ReleaseComObject(rg);
                        }


                        // acceder al rango del encabezado de la columna de la forma de representación
                        Range leftColorRange = libro[c].Range[
                            $"{excelLetterColumnForRepresentation}{rowHeadersBegin - 1}:" +
                            $"{excelLetterColumnForRepresentation}" +
                            $"{rowHeadersBegin - 1}"
                            ];
                        // Headers were placed at rowHeadersBegin - 1, so row 7 is the header row
                        // and only the measure column's header cell gets the darker colour.
                        if (leftColorRange != null)
                        {
                            // se le asigna el color a este rango
                            leftColorRange.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#7030a0");

                            // The wrapper is released inside the null check, because only a range
                            // that was obtained has one to free.
                            Marshal.ReleaseComObject(leftColorRange);
                        }


                        // acceder al rango que contendrá la clasificación
                        Range classificationRange = libro[c].Range[
                            $"{excelLetterColumnForRepresentation}{rowHeadersBegin}:" +
                            $"{excelLetterColumnForRepresentation}" +
                            $"{searchValueLimitAPlus}"
                            ];
                        // searchValueLimitAPlus is the last data row, 8 + count - 1, so the
                        // lighter colour covers the measure column from the first product to the
                        // last, for example rows 8 to 107 for 100 products.
                        if (classificationRange != null)
                        {
                            // se le asigna el color a este rango
                            classificationRange.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#cc99ff");

                            Marshal.ReleaseComObject(classificationRange);
                        }


                        // acceder al rango que contendrá la búsqueda del límite de A
                        Range searchValueLimitARange = libro[c].Range[
                            $"A{rowHeadersEnd}:" +
                            $"{UtilitiesForExcel.GetExcelColumnName(columns)}" +
                            $"{rowHeadersEnd}"
                            ];
                        // rowHeadersEnd is the sheet row of the product whose SearchValueLimitA is
                        // closest to zero: its Number is added to 8 and 1 is taken off, so Number
                        // 12 lands on row 19. That whole row, from A to the last column, is
                        // highlighted as the class A limit. With no items the Number defaults to 0
                        // and header row 7 is coloured instead.
                        if (searchValueLimitARange != null)
                        {
                            // se le asigna el color a este rango
                            searchValueLimitARange.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#FFC000");

                            Marshal.ReleaseComObject(searchValueLimitARange);
                        }


                        // se asigna el formato de númerico a la columna de conspecto
                        Range numberColumn = libro[c].Range[
                            $"E{rowHeadersBegin}:" +
                            $"E{rowHeadersBegin + rows - 1}"
                            ];
                        // Column E holds units, so it gets a plain two-decimal format with
                        // negatives in red brackets.
                        if (numberColumn != null)
                        {
                            // se le asigna el formato númerico
                            numberColumn.NumberFormat = "#,##0.00_);[Red](#,##0.00)";

                            Marshal.ReleaseComObject(numberColumn);
                        }



                        // se asigna el formato de moneda a las columnas de ventas, descuento, costo y utilidad
                        Range moneyColumns = libro[c].Range[
                             $"F{rowHeadersBegin}:" +
                             $"I{rowHeadersBegin + rows - 1}"
                             ];

                        // hace de que el rango de rg no venga nulo
                        if (moneyColumns != null)
                        {
                            moneyColumns.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";

                            Marshal.ReleaseComObject(moneyColumns);
                        }


                        // se asigna el formato de porcentaje de las columnas con representación de porcentaje
                        Range percentageColumns = libro[c].Range[
                            $"J{rowHeadersBegin}:" +
                            $"L{rowHeadersBegin + rows - 1}," +
                            $"N{rowHeadersBegin}:" +
                            $"Q{rowHeadersBegin + rows - 1}"
                            ];
                        if (percentageColumns != null)
                        {
                            // Column M is skipped because it holds the class letter. J to L are
                            // margin, relative share and cumulative share; N to Q are the product
                            // share, the two class percentages and the limit search value.
                            percentageColumns.NumberFormat = "0.00%_);[Red](0.00%)";

                            Marshal.ReleaseComObject(percentageColumns);
                        }


                        // en caso de que el usuario no cuente con acceso a cost y utilidad junto con el porcentaje de utilidad y margen no se muestra las columnas
                        if (!RuntimeEnvironment.SalesUtilityAccess)
                        {
                            // Users without cost access got zeros in Costo, Utilidad and Margen,
                            // columns H to J. Those cells are removed from the header row down to
                            // the last data row; the title block above is left as it is.
                            Range topRange = libro[c].Range[$"H{rowHeadersBegin - 1}:J{searchValueLimitAPlus}"];
                            if (topRange != null)
                            {
                                // Delete is called without a shift argument, so Excel chooses the
                                // direction from the range's shape. This range is taller than it
                                // is wide, so the columns from K onward move three places left,
                                // and Excel adjusts the formulas that refer to the moved cells.
                                topRange.Delete();

                                Marshal.ReleaseComObject(topRange);
                            }
                        }


                        // Screen updating, events and automatic calculation are switched on here,
                        // before the layout steps, so the formulas just written are calculated
                        // while the columns are sized.
                        libro[c].Application.ScreenUpdating = true;
                        libro[c].Application.EnableEvents = true;
                        libro[c].Application.Calculation = XlCalculation.xlCalculationAutomatic;

                        // Failures in this block are swallowed. A COMException while sizing,
                        // activating or freezing leaves the data and formats already written,
                        // moves on to the next sheet, and the workbook is still saved.
                        try
                        {
                            // Acceder a la hoja activa
                            Worksheet ws = libro[c];

                            // ejecutar el auto ajuste en las columnas
                            ws.Columns.AutoFit();

                            // hacer que la hoja sea visible
                            ws.Activate();

                            // ancho de la primera columna
                            ws.Columns[1, Type.Missing].ColumnWidth = 1;

                            // ActiveWindow refers to this sheet only because Activate ran above,
                            // so these window settings must stay after that call.
                            ws.Application.ActiveWindow.DisplayGridlines = false;

                            // dividir paneles
                            ws.Application.ActiveWindow.SplitRow = rowHeadersBegin - 1;
                            // With SplitRow at 7, rows 1 to 7 (title block and column headers)
                            // stay fixed while the product rows scroll.
                            ws.Application.ActiveWindow.FreezePanes = true;

                            // incrementar el ancho de columnas
                            UtilitiesForExcel.IncrementColumnWidth(
                                ref ws,
                                headers.Count,
                                5,
                                1);
                        }
                        // capturar excepción para el caso en que el sistema tenga un idima dirente al inglés
                        catch (COMException)
                        {
                        }
                    }

                    // se apricia la ventana de excel
                    xlWorkBook.Application.ScreenUpdating = true;
                    // These settings are repeated at workbook level after the last sheet, so the
                    // application is left updating and calculating automatically before saving.
                    // Right after, alerts are turned off so SaveAs replaces an existing file
                    // without asking.
                    xlWorkBook.Application.EnableEvents = true;
                    xlWorkBook.Application.Calculation = XlCalculation.xlCalculationAutomatic;

                    // quitar la ventana de dialogo de reemplazo
                    xlApp.DisplayAlerts = false;

                    // guardar el libro
                    xlWorkBook.SaveAs(
                        filename,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        XlSaveAsAccessMode.xlNoChange,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing
                        );

                    // cerrar el libro
                    xlWorkBook.Close(true, Type.Missing, Type.Missing);

                    // se cierra excel para evitar que queden procesos ejecutandose
                    xlApp.Quit();

                    // mandar una tarea exitosa
                    return Task.FromResult(true);
                }
                // capturar cualquier excepción y regresar una tarea fallida con la excepción
                catch (Exception ex)
                {
                    // Task.Run unwraps a returned task, so the task the caller awaits faults with
                    // this same exception rather than completing with false. The success path
                    // likewise unwraps Task.FromResult(true) into a plain true. The workbook is
                    // closed unsaved and Excel quit first, so no Excel process stays open.
                    try { xlWorkBook?.Close(false, Type.Missing, Type.Missing); } catch (COMException) { }
                    try { xlApp?.Quit(); } catch (COMException) { }
                    return Task.FromException<bool>(ex);
                }
                finally
                {
                    // Runs on both the success and the failure path. Every sheet in the list,
                    // including those added in the loop, has its wrapper released before the field
                    // is cleared.
                    xlWorkSheet?.ForEach(ws => Marshal.ReleaseComObject(ws));
                    xlWorkSheet = null;

                    // The workbook and application wrappers are released after the sheets that
                    // belong to them. Each is checked for null because the failure may come before
                    // Excel or the workbook was created.
                    if (xlWorkBook != null) Marshal.ReleaseComObject(xlWorkBook);
                    if (xlApp != null) Marshal.ReleaseComObject(xlApp);
                    // Intermediate COM objects (collections, borders, interiors, windows) are
                    // released by running the finalizers of their wrappers.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token);

    }
}
