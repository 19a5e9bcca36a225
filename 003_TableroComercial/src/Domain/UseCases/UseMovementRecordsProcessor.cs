/*
 * Turns raw document movement rows into report rows for the dashboard in three stages.
 * InitialiceListWithSize replaces the shared output list DocumentMovementsOut with an empty list
 * sized for some axis (ByWay) and mode pairs. TransformItemByWay classifies one row by its model,
 * return flag, destination and invoice codes, and gives back either a rescaled, sign-adjusted and
 * rounded copy or null. AggregationByWay folds those copies into per-key rows of
 * DocumentMovementsOut, and AggregationInCompress folds them into day or month buckets. Rows that
 * fit no branch or carry negative units go to two private lists, which ShowNoControlCases and
 * ShowErrorCases print. Both aggregators merge an item only into the last output entry, so input
 * must be ordered by the grouping key to get one entry per key.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

using Tablero_Comercial;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Domain.UseCases
{
    //Separo en etapas la construcción de la consulta base de movimientos para el tablero
    public class UseMovementRecordsProcessor
    {
        /// <summary>
        /// Precision for every units value, read from RuntimeEnvironment when the processor is
        /// constructed. It is used both when a single row is rounded and when UnitsHidden is set on
        /// a transformed row.
        /// </summary>
        private readonly Int32 Cant_Decimal_Units = RuntimeEnvironment.UnitsDecimals;
        /// <summary>
        /// Sales amounts are rounded to the configured price precision after each scaling and after
        /// each addition into an accumulated row or date bucket.
        /// </summary>
        private readonly Int32 Cant_Decimal_Sales = RuntimeEnvironment.PriceDecimals;
        /// <summary>
        /// Discount shares the price precision with sales, so the difference SalesAmountHidden
        /// minus DiscountHidden used as the margin denominator stays on one decimal scale.
        /// </summary>
        private readonly Int32 Cant_Decimal_Discount = RuntimeEnvironment.PriceDecimals;
        /// <summary>
        /// Cost amounts use the configured cost precision, which may differ from the price
        /// precision used for sales and discount.
        /// </summary>
        private readonly Int32 Cant_Decimal_Cost = RuntimeEnvironment.CostDecimals;
        /// <summary>
        /// Utility is sales minus discount minus cost and is rounded to the cost precision. With 2
        /// cost decimals, 100.00 - 10.00 - 59.996 is rounded from 30.004 to 30.00.
        /// </summary>
        private readonly Int32 Cant_Decimal_Utility = RuntimeEnvironment.CostDecimals;
        /// <summary>
        /// Margin is a ratio, so it gets a fixed 4 decimals instead of a configured one. A utility
        /// of 30 over net sales of 90 gives 0.333333..., which is stored as 0.3333.
        /// </summary>
        private readonly Int32 Cant_Decimal_Margen = 4;
        /// <summary>
        /// Holds clones of rows whose combination of model, return, destination and invoice codes
        /// matches no handled branch of TransformItemByWay. Entries only accumulate over the life
        /// of the processor; nothing in this class removes them, so ShowNoControlCases reports
        /// every such row since construction.
        /// </summary>
        private readonly List<DocumentMovent> NoControlCasesList = new List<DocumentMovent>();
        /// <summary>
        /// Holds clones of rows that had negative Units or PendingUnits when they reached
        /// TransformItemByWay. Like NoControlCasesList, it only grows, and ShowErrorCases reads it
        /// to warn the user.
        /// </summary>
        private readonly List<DocumentMovent> ErrorCasesList = new List<DocumentMovent>();

        //Configurar contenedores de salida con lista de tamaño Inicial Constante
        internal void InitialiceListWithSize
            (List<DocumentMovent> DocumentsMovementsRaw, ModeReportGeneration ModeAggregation, ByWay byWay)
        {
            // Each branch that assigns DocumentMovementsOut discards the previous list and its
            // contents and starts an empty list whose capacity is only a size hint; the list still
            // grows past it if more rows arrive. Branches that only break leave the existing list,
            // including any earlier rows, in place, so the caller decides whether output from a
            // previous run survives.
            switch (byWay)
            {
                case ByWay.Agent:
                    switch (ModeAggregation) //aggregation
                    {
                        case ModeReportGeneration.DCAP:
                        case ModeReportGeneration.DocumentsProductShipment://Aggregation
                            // For these two agent modes no list is created here, so
                            // AggregationByWay appends to whatever DocumentMovementsOut already
                            // holds.
                            break; //Sin Movimientos totales
                        case ModeReportGeneration.summarized: //Aggregation
                            //Si el modo de transformación incluye sumarización es decir
                            //Se agreguen Movimientos Detallados a los totales cuando sean de 
                            //Partidas Documentos de distinto producto pero mismo número de documento
                            Int32 initSizeSummarized = DocumentsMovementsRaw.Select(item => item.IdAgent).Distinct().Count();
                            // Summarized by agent expects one accumulated row per distinct
                            // IdAgent. For example, 120 raw rows spread over 4 agents give a
                            // capacity of 4.
                            DocumentMovementsOut = new List<DocumentMovent>(initSizeSummarized);
                            break;
                        case ModeReportGeneration.Detailed: //aggregation
                            //Si el modo de transformación incluye sumarización es decir
                            //Se agreguen Movimientos Detallados a los totales cuando sean de 
                            //Partidas Documentos de distinto producto pero mismo número de documento
                            Int32 initSizeDetailed = DocumentsMovementsRaw.Select(item => item.IdAgent).Distinct().Count();
                            // Detailed by agent reserves one title row per agent plus one content
                            // row per raw row, matching the two Adds and later Inserts in
                            // AggregationByWay. For example, 4 agents and 120 raw rows give 124.
                            DocumentMovementsOut = new List<DocumentMovent>(initSizeDetailed + DocumentsMovementsRaw.Count);
                            break; //Se ajusta uno Para la cabecera de Totales de Movimientos y otro Para su detalle sucesivamente
                        case ModeReportGeneration.AgentProducts:
                        case ModeReportGeneration.ADP://aggregation
                            // For AgentProducts and ADP the capacity is the raw row count, since
                            // AggregationByWay's default branches append every item without
                            // merging it.
                            DocumentMovementsOut = new List<DocumentMovent>(DocumentsMovementsRaw.Count);
                            //Si el modo de agregación es por productoAgente el contenedor de cada cargador por separado será de tamaño constante
                            //Impliquen compresión o no (Detallado o Sumarizado) respectivamente
                            break;
                        default:
                            break;
                    }

                    break;
                case ByWay.Document: //aggregation
                    switch (ModeAggregation)
                    {
                        case ModeReportGeneration.AgentProducts:
                            break;
                        //Si el modo de transformación incluye sumarización es decir
                        //Se agreguen Movimientos Detallados a los totales cuando sean de 
                        //Partidas Documentos de distinto producto pero mismo número de documento
                        case ModeReportGeneration.summarized: //Aggregation
                            // Summarized by document expects one accumulated row per distinct
                            // IdDocument. For example, 35 movement lines across 10 documents give
                            // a capacity of 10.
                            Int32 initSizeSummarized = DocumentsMovementsRaw.Select(item => item.IdDocument).Distinct().Count();
                            DocumentMovementsOut = new List<DocumentMovent>(initSizeSummarized);
                            break;
                        //Se agreguen Movimientos Detallados a los totales cuando sean de 
                        //Partidas Documentos de distinto producto pero mismo número de documento
                        case ModeReportGeneration.Detailed: //Aggregation
                            // Detailed by document counts the title rows as distinct documents and
                            // adds one content row per raw line. For example, 10 documents with 35
                            // lines give 45.
                            Int32 initSizeDetailed = DocumentsMovementsRaw.Select(item => item.IdDocument).Distinct().Count();
                            //Se ajusta uno Para la cabecera de Totales de Movimientos y otro Para su detalle sucesivamente
                            DocumentMovementsOut = new List<DocumentMovent>(initSizeDetailed + DocumentsMovementsRaw.Count);

                            break;
                        case ModeReportGeneration.DCAP: //Aggregation
                            // For DCAP by document AggregationByWay appends every item, so the
                            // capacity is the raw row count.
                            DocumentMovementsOut = new List<DocumentMovent>(DocumentsMovementsRaw.Count);
                            //Si el modo de agregación es por productoAgente el contenedor de
                            //Cada cargador por separado será de tamaño constante
                            //Impliquen compresión o no (Detallado o Sumarizado) respectivamente
                            break;
                        case ModeReportGeneration.DocumentsConcept: //Aggregation
                            // DocumentsConcept merges lines of the same document in
                            // AggregationByWay, so one slot per distinct IdDocument is reserved.
                            Int32 SizeDocuments = DocumentsMovementsRaw.Select(item => item.IdDocument).Distinct().Count();
                            DocumentMovementsOut = new List<DocumentMovent>(SizeDocuments);
                            break;
                        case ModeReportGeneration.DocumentsProductShipment://Aggregation
                        default:
                            break;
                    }
                    break;
                case ByWay.Product: //aggregation
                    // The distinct product count is computed for every mode on the product axis,
                    // but only the summarized branch uses it; the other product modes keep the
                    // existing list.
                    Int32 SizeProducts = DocumentsMovementsRaw.Select(item => item.IdProduct).Distinct().Count();

                    switch (ModeAggregation) //aggregation
                    {
                        case ModeReportGeneration.summarized:
                            // One accumulated row per distinct IdProduct, because AggregationByWay
                            // merges consecutive items with the same product in summarized mode.
                            DocumentMovementsOut = new List<DocumentMovent>(SizeProducts);
                            break;
                        //Si el modo de transformación incluye sumarización es decir
                        //Se agreguen Movimientos Detallados a los totales cuando sean de 
                        //Partidas Documentos de distinto producto pero mismo número de documento
                        case ModeReportGeneration.Detailed://aggregation
                            // Detailed by product creates no new list, so output from earlier
                            // calls is not cleared here.
                            break;
                        //Se agreguen Movimientos Detallados a los totales cuando sean de 
                        //Partidas Documentos de distinto producto pero mismo número de documento
                        case ModeReportGeneration.DCAP://aggregation
                            break;
                        case ModeReportGeneration.ProductsOfAgent:
                        default:
                            break;
                    }
                    /// <summary>
                    /// La lista de productos será del tamaño del número de productos Distintos
                    /// Que hayan cumplido con el periodo seleccionado por el usuario, es decir
                    /// Todos los productos distintos que resultaron de la consulta
                    /// </summary>
                    break;
                case ByWay.Customer: //aggregation
                    // The distinct customer count is computed before the mode is known and is only
                    // used when the mode is summarized.
                    Int32 SizeCustomers = DocumentsMovementsRaw.Select(item => item.IdCustumer).Distinct().Count();
                    /// <summary>
                    /// EL número de nuevos clientes
                    /// Será del tamaño del número de Clientes Distintos en la consulta de ventas dentro de un periodo específico
                    /// Entonces el tamaño inicial desde que se declara nueva lista será de 
                    /// Están contenidos en el resultado de la consulta en los Documentos Movimientos
                    /// Dirigidos por el cliente
                    /// </summary>
                    switch (ModeAggregation)//aggregation
                    {
                        case ModeReportGeneration.summarized:
                            // One accumulated row per distinct IdCustumer; other customer modes
                            // leave DocumentMovementsOut as it was.
                            DocumentMovementsOut = new List<DocumentMovent>(SizeCustomers);
                            break;
                        default:
                            break;
                    };
                    break;
                // These axes never resize or clear the output list here; AggregationByWay appends
                // to the list as it stands.
                case ByWay.CustomerAnnual: //aggregation
                case ByWay.CustomerProducts: //aggregation
                case ByWay.ProductsOfAgent: //aggregation
                default:
                    break;
            }
        }

        /// <summary>
        /// Prints to the console each distinct combination of the five fields that drive
        /// TransformItemByWay's branching, ordered by ModelDocument. This makes it possible to see
        /// which code combinations occur in a batch before or after it is transformed. Anonymous
        /// types compare by value, so rows sharing all five fields collapse into one printed line.
        /// </summary>
        internal void ShowDifferentCaseAnalyzer(List<DocumentMovent> DocumentMovementsIn)
        {
            // Distinct runs over the projected anonymous objects, not the full rows, so differing
            // amounts or ids never produce extra lines.
            var ResultColection = (from x in DocumentMovementsIn.Select(x => new { x.Returned,
                x.ModelDocument,
                x.DestinationDocument,
                x.GlobalInvoiceMovement,
                x.DestinationMovent}).Distinct()
                                   orderby x.ModelDocument
                                   select x).ToList();

            Console.WriteLine("");
            Console.WriteLine("<-----All Types of Cases Processed----->");

            ResultColection.ForEach(x => Console.WriteLine($"Model:{x.ModelDocument}" +
                $" \t Return:{x.Returned}" +
                $" \t DestinationMovement:{x.DestinationMovent}" +
                $" \t DestinationDoc: {x.DestinationDocument}" +
                $" \t GlobalInvMov:{x.GlobalInvoiceMovement}"));

            Console.WriteLine("<-----/All Types of Cases Processed----->");
            Console.WriteLine("");
        }

        /// <summary>
        /// Prints every row that TransformItemByWay set aside as uncontrolled, with its identifying
        /// fields and the four codes that led to the default branch.
        /// </summary>
        public void ShowNoControlCases()
        {
            Console.WriteLine("");
            Console.WriteLine("<-----NoControlCases----->");

            // Distinct here uses DocumentMovent's own equality, not a comparison of the printed
            // fields. The tuple sort key orders first by Serie and then by Invoice within the same
            // Serie.
            NoControlCasesList.Distinct()
                .OrderBy(x=> (x.Serie, x.Invoice))
                .ToList()
                .ForEach(Current=> Console.WriteLine($"IdDocument: {Current.IdDocument}" +
                     $" \tSerie: {Current.Serie}" +
                     $" \tInvoice: {Current.Invoice}" +
                     $" \tIdMovement: {Current.IdMovent}" +
                     $" \tModelDocument: {Current.ModelDocument} Returned: \t{Current.Returned}" +
                     $"\tDestinationMovement: {Current.DestinationMovent}" +
                     $" \tDestinationDocument{Current.DestinationDocument}" +
                     $" \tGlobInvMovement: {Current.GlobalInvoiceMovement}"));

            Console.WriteLine("<-----/NoControlCases----->");
            Console.WriteLine("");
        }

        /// <summary>
        /// Prints every row rejected for negative units and, if there are any, also shows a
        /// blocking message box listing the affected series and invoice numbers.
        /// </summary>
        public void ShowErrorCases()
        {
            Console.WriteLine("");
            Console.WriteLine("<-----ErrorCasesInNegative----->");

            ErrorCasesList.Distinct()
                .OrderBy(x => (x.Serie, x.Invoice))
                .ToList()
                .ForEach(Current => Console.WriteLine($"IdDocument: {Current.IdDocument}" +
                     $" \tSerie: {Current.Serie}" +
                     $" \tInvoice: {Current.Invoice}" +
                     $" \tIdMovement: {Current.IdMovent}" +
                     $" \tModelDocument: {Current.ModelDocument} Returned: \t{Current.Returned}" +
                     $" \tDestinationMovement: {Current.DestinationMovent}" +
                     $" \tDestinationDocument{Current.DestinationDocument}" +
                     $" \tGlobInvMovement: {Current.GlobalInvoiceMovement}"));

            Console.WriteLine("<-----/ErrorCasesInNegative----->");
            Console.WriteLine("");

            // Accumulates one line per affected document. Starting with a newline puts the first
            // entry below the fixed message text.
            string DiferenceSerieFolio = $"\n";
            // Value tuples compare by value, so a document with several rejected lines appears
            // once. For example, three lines of Serie A Folio 12 yield a single Serie: A Folio: 12
            // entry.
            ErrorCasesList
                .Select(x => (Serie: x.Serie, Invoice: x.Invoice))
                .OrderBy(x => (x.Serie, x.Invoice))
                .Distinct()
                .ToList()
                .ForEach(x => DiferenceSerieFolio += $"Serie: {x.Serie} Folio: {x.Invoice}\n");

            // The dialog appears only when at least one row was rejected. MessageBox.Show blocks
            // the calling thread until the user presses OK.
            if (ErrorCasesList.Count > 0)
            {
                MessageBox.Show("Se omitirán movimientos de los siguiente documentos, " +
                    "se han detectado unidades o unidades pendientes negativas: " +
                    $"{DiferenceSerieFolio}",
                    "Omisión de Documentos, revisar comercial", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //Búsqueda y agregación por Eje o Way
        internal List<DocumentMovent> DocumentMovementsOut { get; private set; } = new List<DocumentMovent>();

        /// <summary>
        /// Works on a clone, so the caller's row is never modified. Returns null when the row is
        /// rejected for negative units, fits no handled branch, has zero pending units in
        /// SetDoNotAddRelative, or is dropped explicitly. Otherwise it returns the clone with its
        /// Hidden fields filled in. The nested functions below close over Current, ModeAggregation
        /// and byWay, so they rewrite Current in place and can set it to null. filter must be a
        /// FilterReport or a FilterAnalysisABC.
        /// </summary>
        internal DocumentMovent TransformItemByWay(object filter,DocumentMovent item, 
            ModeReportGeneration ModeAggregation, ByWay byWay)
        {
            /// <summary>
            /// Se verifica si una linea de movimiento es válida, es decir suma o resta o descarta
            /// O Da Movimiento Destino
            /// </summary>
            DocumentMovent Current = (DocumentMovent)item.Clone();

                // Keeps only the share of the line given by UnitsDestination. For example, Units
                // 10, UnitsDestination 4 and SalesAmount 200 give a factor of 0.4, so SalesAmount
                // becomes 80 and UnitsHidden becomes 4.
                void SetAddDestination()
                {
                    Current.UnitsHidden = Math.Round(Current.UnitsDestination, Cant_Decimal_Units);

                    // The same factor scales sales, discount and cost, so their proportions stay
                    // intact. When Units is 0 the multiplier is Units itself, which is 0, so all
                    // three amounts become 0 and no division by zero occurs.
                    Current.SalesAmount *= Current.Units != 0 ? Current.UnitsDestination / Current.Units : Current.Units;
                    Current.Discount *= Current.Units != 0 ? Current.UnitsDestination / Current.Units : Current.Units;
                    Current.AmountCost *= Current.Units != 0 ? Current.UnitsDestination / Current.Units : Current.Units;

                    // Amounts are rounded first, and utility and margin are computed from the
                    // rounded values, so the visible figures add up. For example, sales 100,
                    // discount 10 and cost 60 give utility 30.
                    Current.SalesAmountHidden = Math.Round(Current.SalesAmount, Cant_Decimal_Sales);
                    Current.DiscountHidden = Math.Round(Current.Discount, Cant_Decimal_Discount);
                    Current.AmountCostHidden = Math.Round(Current.AmountCost, Cant_Decimal_Cost);
                    Current.UtilityHidden = Math.Round(Current.SalesAmountHidden - Current.DiscountHidden - Current.AmountCostHidden,
                        Cant_Decimal_Utility);
                    // The margin is utility over net sales (sales minus discount). It is 0 when
                    // net sales are 0, which avoids a division by zero. Continuing the example, 30
                    // / 90 = 0.3333 after rounding to 4 decimals.
                    Current.MarginHidden = Math.Round((Current.SalesAmountHidden - Current.DiscountHidden) != 0 ?
                        Current.UtilityHidden / (Current.SalesAmountHidden - Current.DiscountHidden) : 0, Cant_Decimal_Margen);

                    Current.Utility = Current.UtilityHidden;
                    Current.Margin = Current.MarginHidden;

                    // Copying the rounded values back makes the visible amounts equal to the
                    // Hidden ones that AggregationByWay and AggregationInCompress later sum.
                    Current.SalesAmount = Current.SalesAmountHidden;
                    Current.Discount = Current.DiscountHidden;
                    Current.AmountCost = Current.AmountCostHidden;
                }

                // Keeps the whole line at its own units with no scaling, only rounding. The mode
                // switch at its start changes nothing; the result depends only on the current
                // amounts.
                void SetAddComplete()
                {
                    switch (ModeAggregation)
                    {
                        case ModeReportGeneration.summarized:
                        case ModeReportGeneration.Detailed:
                        case ModeReportGeneration.DCAP:
                        case ModeReportGeneration.DocumentsProductShipment:
                        case ModeReportGeneration.AgentProducts:
                        case ModeReportGeneration.ADP:
                        case ModeReportGeneration.CustomerProducts:
                        case ModeReportGeneration.CDP:
                        case ModeReportGeneration.DocumentsConcept:
                        case ModeReportGeneration.ProductsOfAgent:

                            break;
                    }
                    // UnitsHidden takes the full Units here, unlike SetAddDestination and
                    // SetDoNotAddRelative, which take UnitsDestination and PendingUnits.
                    Current.UnitsHidden = Math.Round(Current.Units, Cant_Decimal_Units);
                    Current.SalesAmountHidden = Math.Round(Current.SalesAmount, Cant_Decimal_Sales);
                    Current.DiscountHidden = Math.Round(Current.Discount, Cant_Decimal_Discount);
                    Current.AmountCostHidden = Math.Round(Current.AmountCost, Cant_Decimal_Cost);
                    Current.UtilityHidden = Math.Round(Current.SalesAmountHidden - Current.DiscountHidden - Current.AmountCostHidden,
                        Cant_Decimal_Utility);
                    Current.MarginHidden = Math.Round((Current.SalesAmountHidden - Current.DiscountHidden) != 0 ?
                        Current.UtilityHidden / (Current.SalesAmountHidden - Current.DiscountHidden) : 0, Cant_Decimal_Margen);
                    Current.Utility = Current.UtilityHidden;
                    Current.Margin = Current.MarginHidden;

                    Current.SalesAmount = Current.SalesAmountHidden;
                    Current.Discount = Current.DiscountHidden;
                    Current.AmountCost = Current.AmountCostHidden;

                }

                // Keeps only the part of the line still pending, scaled by PendingUnits / Units. A
                // row with zero pending units becomes null and TransformItemByWay returns null; it
                // is not recorded in either case list.
                void SetDoNotAddRelative()
                {
                    if (Current.PendingUnits == 0)
                    {
                        Current = null;
                        return; //Avoid unnecessary attribution
                    }

                    // Example: Units 10, PendingUnits 3 and SalesAmount 200 give a factor of 0.3,
                    // so SalesAmount becomes 60 and UnitsHidden becomes 3. When Units is 0, the
                    // factor is Units (0), so the amounts become 0.
                    Current.UnitsHidden = Math.Round(Current.PendingUnits, Cant_Decimal_Units);
                    Current.SalesAmount *= Current.Units != 0 ? Current.PendingUnits / Current.Units : Current.Units;
                    Current.Discount *= Current.Units != 0 ? Current.PendingUnits / Current.Units : Current.Units;
                    Current.AmountCost *= Current.Units != 0 ? Current.PendingUnits / Current.Units : Current.Units;

                    Current.SalesAmountHidden = Math.Round(Current.SalesAmount, Cant_Decimal_Sales);
                    Current.DiscountHidden = Math.Round(Current.Discount, Cant_Decimal_Discount);
                    Current.AmountCostHidden = Math.Round(Current.AmountCost, Cant_Decimal_Cost);
                    Current.UtilityHidden = Math.Round(Current.SalesAmountHidden - Current.DiscountHidden - Current.AmountCostHidden,
                        Cant_Decimal_Utility);
                    Current.MarginHidden = Math.Round((Current.SalesAmountHidden - Current.DiscountHidden) != 0 ?
                        Current.UtilityHidden / (Current.SalesAmountHidden - Current.DiscountHidden) : 0, Cant_Decimal_Margen);
                    Current.Utility = Current.UtilityHidden;
                    Current.Margin = Current.MarginHidden;

                    Current.SalesAmount = Current.SalesAmountHidden;
                    Current.Discount = Current.DiscountHidden;
                    Current.AmountCost = Current.AmountCostHidden;
                }

                // Turns the line into a deduction by negating its units and amounts in the Hidden
                // fields. Which visible fields are negated depends on the mode and the axis.
                // Utility and margin are recomputed from the negated Hidden values at the end.
                void SetRemoveComplete()
                {
                    // This negation is unrounded. Only the summarized group of modes below rounds
                    // it again; the default branch keeps this value.
                    Current.UnitsHidden = Current.Units * -1;

                    switch (ModeAggregation)
                    {
                        // These are the four modes whose merge branch in AggregationByWay sums
                        // Hidden amounts into an existing row.
                        case ModeReportGeneration.summarized:
                        case ModeReportGeneration.DocumentsConcept:
                        case ModeReportGeneration.ProductsOfAgent:
                        case ModeReportGeneration.ProductsOfCustomer:
                            Current.UnitsHidden = Math.Round(Current.Units * -1, Cant_Decimal_Units);
                            Current.SalesAmount *= -1;

                            // On the agent axis only sales is negated in both forms.
                            // DiscountHidden and AmountCostHidden are negated, but the visible
                            // Discount and AmountCost keep their sign and are only rounded. This
                            // matches AggregationByWay, which sums visible and Hidden agent
                            // amounts separately.
                            if (byWay == ByWay.Agent)
                            {
                                Current.SalesAmountHidden = Math.Round(Current.SalesAmount, Cant_Decimal_Sales);
                                Current.SalesAmount = Current.SalesAmountHidden;
                                Current.DiscountHidden = Math.Round(Current.Discount * -1, Cant_Decimal_Discount);
                                Current.Discount = Math.Round(Current.Discount, Cant_Decimal_Discount);
                                Current.AmountCostHidden = Math.Round(Current.AmountCost * -1, Cant_Decimal_Cost);
                                Current.AmountCost = Math.Round(Current.AmountCost, Cant_Decimal_Cost);
                            }
                            else
                            {
                                // On every other axis all three amounts are negated and rounded,
                                // and the visible fields are set equal to the Hidden ones.
                                Current.Discount *= -1;
                                Current.AmountCost *= -1;

                                Current.SalesAmountHidden = Math.Round(Current.SalesAmount, Cant_Decimal_Sales);
                                Current.DiscountHidden = Math.Round(Current.Discount, Cant_Decimal_Discount);
                                Current.AmountCostHidden = Math.Round(Current.AmountCost, Cant_Decimal_Cost);

                                //Se actualizan hacia afuera
                                Current.SalesAmount = Current.SalesAmountHidden;
                                Current.Discount = Current.DiscountHidden;
                                Current.AmountCost = Current.AmountCostHidden;
                            }

                            break;

                        // All other modes follow the same pattern as the agent branch above: sales
                        // is negated in both forms, while discount and cost are negated only in
                        // their Hidden fields.
                        default:
                            Current.SalesAmount *= -1;
                            Current.SalesAmountHidden = Math.Round(Current.SalesAmount, Cant_Decimal_Sales);
                            Current.SalesAmount = Current.SalesAmountHidden;
                            Current.DiscountHidden = Math.Round(Current.Discount * -1, Cant_Decimal_Discount);
                            Current.Discount = Math.Round(Current.Discount, Cant_Decimal_Discount);
                            Current.AmountCostHidden = Math.Round(Current.AmountCost * -1, Cant_Decimal_Cost);
                            Current.AmountCost = Math.Round(Current.AmountCost, Cant_Decimal_Cost);
                            break;
                    }

                    // Example: Hidden sales -100, discount -10 and cost -60 give utility -100 + 10
                    // + 60 = -30. The margin is -30 / -90 = 0.3333, positive like that of the
                    // matching sale.
                    Current.UtilityHidden = Math.Round(Current.SalesAmountHidden - Current.DiscountHidden - Current.AmountCostHidden,
                        Cant_Decimal_Utility);
                    Current.MarginHidden = Math.Round((Current.SalesAmountHidden - Current.DiscountHidden) != 0 ?
                        Current.UtilityHidden / (Current.SalesAmountHidden - Current.DiscountHidden) : 0, Cant_Decimal_Margen);
                    Current.Utility = Current.UtilityHidden;
                    Current.Margin = Current.MarginHidden;
                }

                // This check runs before the filter is read, so a row with negative units is
                // recorded and rejected even when the filter type is not accepted. A clone is
                // stored because Current is nulled right after.
                if (Current.PendingUnits < 0 || Current.Units < 0)
                {

                    ErrorCasesList.Add((DocumentMovent)Current.Clone());
                    Current = null;

                    return Current;
                }
           
             
            #region Verificador de Alteración segun modelo de movimiento
            // Only FilterReport and FilterAnalysisABC provide ModelDocument. Any other filter
            // type, including null, throws InvalidCastException, so no row passes without a model
            // filter.
            string ModelFilter = filter is FilterReport ? ((FilterReport)filter).ModelDocument
    : (filter is FilterAnalysisABC) ? ((FilterAnalysisABC)filter).ModelDocument
    : throw new System.InvalidCastException("Filtro de tratamiento de registros no valido");

            // The switch has no default. For a ModelFilter string other than those listed, the
            // clone is returned as it came in, with no Hidden values computed and nothing
            // recorded.
            switch (ModelFilter)
            {
                #region modelFilter.4,5 3,6 3,4,5,6
                // The three combined filters share one decision tree keyed on the row's own
                // ModelDocument. Models 3 and 4 add or keep lines, while models 5 and 6 go through
                // SetRemoveComplete.
                case "4,5":
                case "3,6":
                case "3,4,5,6":
                    #region E.Modelo = [4,5]
                    // ModelDocument values other than 3, 4, 5 and 6 match no case here, so such
                    // rows leave TransformItemByWay unchanged and unrecorded.
                    switch (Current.ModelDocument)
                    {
                        #region docMods = 3
                        // For model 3 the outcome depends, in order, on Returned (0 or 1),
                        // DestinationMovent, DestinationDocument, GlobalInvoiceMovement and
                        // GlobalInvoiceVerifier. Each unlisted value at any level sends the row to
                        // NoControlCasesList.
                        case 3:
                            #region E.GuiasHist.Returned = 0 Guias Normales
                            if (Current.Returned == 0)
                            {
                                switch (Current.DestinationMovent)
                                {
                                    #region  DestinationMovMods = 0
                                    case 0:
                                        switch (Current.DestinationDocument)
                                        {
                                            #region jDestineDocMod = 0
                                            // With no destination movement and no destination
                                            // document, the whole line counts via SetAddComplete.
                                            case 0://E.DestinationDocMod == 0
                                                SetAddComplete();
                                                break;
                                            #endregion
                                            #region jDestineDocMod = 4
                                            case 4://E.ModelDestinationDoc == 4
                                                // Destination document 4 with no destination
                                                // movement: invoice movement 0 keeps only pending
                                                // units. Invoice movement 4 counts the whole line
                                                // only when GlobalInvoiceVerifier is exactly 101;
                                                // any other verifier value keeps only the pending
                                                // part.
                                                switch (Current.GlobalInvoiceMovement)
                                                {
                                                    #region ¿GlobalMovMods = 0? Doc Destino Sin factura
                                                    case 0:
                                                        SetDoNotAddRelative();
                                                        break;
                                                    #endregion
                                                    #region ¿GlobalMovMods = 4? Doc Destino con Factura
                                                    case 4:
                                                        if (Current.GlobalInvoiceVerifier == 101)
                                                        {
                                                            SetAddComplete();
                                                        }
                                                        else
                                                        {
                                                            SetDoNotAddRelative();
                                                        }
                                                        break;
                                                    #endregion
                                                    #region GlobInvMovement = default control les cases
                                                    default:
                                                        // The uncontrolled pattern used throughout: the
                                                        // clone is stored before Current is nulled, so the
                                                        // list keeps the row's values while the caller
                                                        // receives null.
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                        #endregion
                                                }
                                                break;
                                            #endregion
                                            #region DestineDocMod = default control les cases
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region  DestinationMovMods = 4
                                    // Destination movement 4 applies the same invoice rule for
                                    // destination documents 0 and 4: full line when the verifier
                                    // is 101, otherwise only the pending part. Other destination
                                    // documents are uncontrolled.
                                    case 4:
                                        switch (Current.DestinationDocument)
                                        {
                                            #region ¿Guia Traspaso? DestineDocMod = 0
                                            case 0:
                                                switch (Current.GlobalInvoiceMovement)
                                                {
                                                    #region ¿Mov Guia Traspaso sin factura? GlobalMovMods = 0
                                                    case 0:
                                                        SetDoNotAddRelative();
                                                        break;
                                                    #endregion
                                                    #region ¿Mov Guia TRaspaso con factura? GlobalMovMod = 4
                                                    case 4:
                                                        if (Current.GlobalInvoiceVerifier == 101)
                                                        {
                                                            SetAddComplete();
                                                        }
                                                        else
                                                        {
                                                            SetDoNotAddRelative();
                                                        }
                                                        break;
                                                    #endregion
                                                    #region GlobalInvMovMod = default controlles
                                                    default:
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                        #endregion
                                                }
                                                break;
                                            #endregion
                                            #region ¿Factura? DestineDocMod = 4
                                            case 4:
                                                switch (Current.GlobalInvoiceMovement)
                                                {
                                                    #region ¿Mov factura sin pedido relacionado? GlobalMovMods = 0
                                                    case 0:
                                                        SetDoNotAddRelative();
                                                        break;
                                                    #endregion
                                                    #region ¿Mov factura con pedido relacionado? GlobalMovMods = 4
                                                    case 4:
                                                        if (Current.GlobalInvoiceVerifier == 101)
                                                        {
                                                            SetAddComplete();
                                                        }
                                                        else
                                                        {
                                                            SetDoNotAddRelative();
                                                        }
                                                        break;
                                                    #endregion
                                                    #region GlobalMovEmod= default controlles
                                                    default:
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                        #endregion
                                                }
                                                break;
                                            #endregion
                                            #region DestineDocMod = default controlles
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region  DestinationMovMods = default controlles
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                        #endregion
                                }
                            }
                            #endregion
                            #region E.GuiasHist.Returned = 1 Guias Retorno
                            else if (Current.Returned == 1)
                            {
                                // Returned rows of model 3 repeat the destination-movement-0 rules
                                // of non-returned rows. With destination movement 4 the verifier
                                // rule changes, and destination movement 6 adds further branches.
                                switch (Current.DestinationMovent)
                                {
                                    #region  DestinationMovMods = 0
                                    case 0:
                                        switch (Current.DestinationDocument)
                                        {
                                            #region jDestineDocMod = 0
                                            case 0://E.DestinationDocMod == 0
                                                SetAddComplete();
                                                break;
                                            #endregion
                                            #region jDestineDocMod = 4
                                            case 4://E.ModelDestinationDoc == 4
                                                switch (Current.GlobalInvoiceMovement)
                                                {
                                                    #region ¿GlobalMovMods = 0? Doc Destino Sin factura
                                                    case 0:
                                                        SetDoNotAddRelative();
                                                        break;
                                                    #endregion
                                                    #region ¿GlobalMovMods = 4? Doc Destino con Factura
                                                    case 4:
                                                        if (Current.GlobalInvoiceVerifier == 101)
                                                        {
                                                            SetAddComplete();
                                                        }
                                                        else
                                                        {
                                                            SetDoNotAddRelative();
                                                        }
                                                        break;
                                                    #endregion
                                                    #region GlobInvMovement = default control les cases
                                                    default:
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                        #endregion
                                                }
                                                break;
                                            #endregion
                                            #region DestineDocMod = default control les cases
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region  DestinationMovMods = 4
                                    case 4:
                                        switch (Current.DestinationDocument)
                                        {
                                            #region ¿Guia Traspaso? DestineDocMod = 0
                                            case 0:
                                                switch (Current.GlobalInvoiceMovement)
                                                {
                                                    #region ¿Mov Guia Traspaso sin factura? GlobalMovMods = 0
                                                    case 0:
                                                        SetDoNotAddRelative();
                                                        break;
                                                    #endregion
                                                    #region ¿Mov Guia TRaspaso con factura? GlobalMovMod = 4
                                                    case 4:
                                                        // Unlike non-returned rows, a returned row under
                                                        // destination movement 4 never counts in full.
                                                        // Verifier 0 and verifier 101 both keep only the
                                                        // pending part, and any other verifier is
                                                        // uncontrolled.
                                                        if (Current.GlobalInvoiceVerifier == 0)
                                                        {
                                                            SetDoNotAddRelative();
                                                        }
                                                        else if (Current.GlobalInvoiceVerifier == 101)
                                                        {
                                                            SetDoNotAddRelative();
                                                        }
                                                        else
                                                        {
                                                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                            Current = null;
                                                        }
                                                        break;
                                                    #endregion
                                                    #region GlobalInvMovMod = default controlles
                                                    default:
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                        #endregion
                                                }
                                                break;
                                            #endregion
                                            #region ¿Factura? DestineDocMod = 4
                                            case 4:
                                                switch (Current.GlobalInvoiceMovement)
                                                {
                                                    #region ¿Mov factura sin pedido relacionado? GlobalMovMods = 0
                                                    case 0:
                                                        SetDoNotAddRelative();
                                                        break;
                                                    #endregion
                                                    #region ¿Mov factura con pedido relacionado? GlobalMovMods = 4
                                                    case 4:
                                                        // Same verifier rule as for destination document 0
                                                        // above: 0 or 101 keeps only pending units, anything
                                                        // else is uncontrolled.
                                                        if (Current.GlobalInvoiceVerifier == 0)
                                                        {
                                                            SetDoNotAddRelative();
                                                        }
                                                        else if (Current.GlobalInvoiceVerifier == 101)
                                                        {
                                                            SetDoNotAddRelative();
                                                        }
                                                        else
                                                        {
                                                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                            Current = null;
                                                        }
                                                        break;
                                                    #endregion
                                                    #region GlobalMovEmod= default controlles
                                                    default:
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                        #endregion
                                                }
                                                break;
                                            #endregion
                                            #region DestineDocMod = default controlles
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region DestineMoveMod=6  Reserva
                                    // Destination movement 6 is the only branch that uses
                                    // SetAddDestination, which counts the share given by
                                    // UnitsDestination instead of the pending or full units.
                                    case 6://Reserva
                                        switch (Current.DestinationDocument)
                                        {
                                            #region jDestineDocMod = 0
                                            case 0:
                                                switch (Current.GlobalInvoiceMovement)
                                                {
                                                    #region GlobalMovMods= 0 Doc Destino Sin Factura
                                                    case 0:
                                                        // With no invoice movement the whole line counts.
                                                        // With invoice movement 4 and verifier 0 or 101,
                                                        // only the destination share counts; other verifiers
                                                        // are uncontrolled.
                                                        SetAddComplete();
                                                        break;
                                                    #endregion
                                                    #region GlobalMovMods= 4 Doc Destino Con Factura
                                                    case 4:
                                                        if (Current.GlobalInvoiceVerifier == 101)
                                                        {
                                                            SetAddDestination();
                                                        }
                                                        else if (Current.GlobalInvoiceVerifier == 0)
                                                        {
                                                            SetAddDestination();
                                                        }
                                                        else
                                                        {
                                                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                            Current = null;
                                                        }
                                                        break;
                                                    #endregion
                                                    #region GlobalMovMods=default controloller
                                                    default:
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                        #endregion
                                                }
                                                break;
                                            #endregion
                                            #region jDestineDocMod = 6
                                            // Destination document 6 keeps the pending part when
                                            // there is no invoice movement. With invoice movement
                                            // 4 or any other value the row is uncontrolled.
                                            case 6:
                                                switch (Current.GlobalInvoiceMovement)
                                                {
                                                    #region GlobalMovMods= 0 Doc Destino Sin Factura
                                                    case 0:
                                                        SetDoNotAddRelative();
                                                        break;
                                                    #endregion
                                                    #region GlobalMovMods= 4 Doc Destino Con Factura
                                                    case 4:
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                    #endregion
                                                    #region GlobalMovMods=default controloller
                                                    default:
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                        #endregion
                                                }
                                                break;
                                            #endregion
                                            #region Modello documento Destino = 4
                                            // Destination document 4 under destination movement 6
                                            // always takes the destination share, except when
                                            // invoice movement is 4 and the verifier is neither 0
                                            // nor 101, or when invoice movement is another value.
                                            case 4:
                                                switch (Current.GlobalInvoiceMovement)
                                                {
                                                    #region GlobalMovMods= 0 Doc Destino Sin Factura
                                                    case 0:
                                                        SetAddDestination();
                                                        break;
                                                    #endregion
                                                    #region GlobalMovMods= 4 Doc Destino Con Factura
                                                    case 4:
                                                        if (Current.GlobalInvoiceVerifier == 0)
                                                        {
                                                            SetAddDestination();
                                                        }
                                                        else if (Current.GlobalInvoiceVerifier == 101)
                                                        {
                                                            SetAddDestination();
                                                        }
                                                        else
                                                        {
                                                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                            Current = null;
                                                        }
                                                        break;
                                                    #endregion
                                                    #region GlobalMovMods=default controloller
                                                    default:
                                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                        Current = null;
                                                        break;
                                                        #endregion
                                                }
                                                break;
                                            #endregion
                                            #region others destinos controllers
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                            #endregion
                                        }
                                        break;
                                    #endregion
                                    #region default controlles
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                        #endregion
                                }
                            }
                            #endregion
                            #region Control OtherReturn E.GuiasHist.Returned
                            else
                            {
                                // Any Returned value other than 0 or 1 makes the model 3 row
                                // uncontrolled.
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                            }
                            #endregion
                            break;
                        #endregion
                        #region docMods==4
                        // Model 4 lines add to the totals. Non-returned rows count in full for
                        // destination movements 0, 4 and 5, regardless of destination document or
                        // invoice movement.
                        case 4:
                            if (Current.Returned == 0)
                            {
                                switch (Current.DestinationMovent)
                                {
                                    case 0://Remisión
                                        SetAddComplete();
                                        break;
                                    #region DestineMoveMod=4 Factura
                                    case 4:
                                        SetAddComplete();
                                        break;
                                    #endregion
                                    case 5://Cotización
                                        SetAddComplete();
                                        break;
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                }
                            }
                            else if (Current.Returned == 1)
                            {
                                // Returned model 4 rows count in full only with destination
                                // document 0 under destination movement 0 or 5. Destination
                                // movement 4 either drops the row without recording it or marks it
                                // uncontrolled.
                                switch (Current.DestinationMovent)
                                {
                                    case 0://Remisión
                                        if (Current.DestinationDocument == 0)
                                        {
                                            SetAddComplete();
                                        }
                                        else
                                        {
                                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                            Current = null;
                                        }

                                        break;
                                    case 4://Factura
                                        if (Current.DestinationDocument == 0)//Documentos Remision
                                        {
                                            // With destination movement 4, destination document 0
                                            // and invoice movement 0, the row is dropped without
                                            // being recorded. Any other invoice movement goes to
                                            // NoControlCasesList.
                                            if (Current.GlobalInvoiceMovement == 0)
                                            {
                                                Current = null;
                                            }
                                            else
                                            {
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                            }
                                        }
                                        else
                                        {
                                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                            Current = null;
                                        }
                                        break;
                                    case 5://Cotización
                                        // Destination documents other than 0 and 5 match no case
                                        // here, so the clone leaves the method unchanged, with no
                                        // Hidden values computed and no record.
                                        switch (Current.DestinationDocument)
                                        {
                                            case 0:
                                                SetAddComplete();
                                                break;
                                            case 5:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                        }
                                        break;
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                }

                            }
                            else
                            {
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                            }
                            break;
                        #endregion
                        #region docMods==5
                        // Model 5 rows are deductions. Only non-returned rows with destination
                        // document 0 and destination movement 0 or 4 go through SetRemoveComplete;
                        // every other combination is uncontrolled.
                        case 5:
                            if (Current.Returned == 0)
                            {
                                switch (Current.DestinationMovent)
                                {
                                    case 0://Remisión
                                        if (Current.DestinationDocument == 0)
                                        {
                                            SetRemoveComplete();
                                        }
                                        else
                                        {
                                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                            Current = null;
                                        }
                                        break;
                                    case 4://Factura
                                        if (Current.DestinationDocument == 0)//Documentos Remisión
                                        {
                                            SetRemoveComplete();
                                        }
                                        else
                                        {
                                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                            Current = null;
                                        }
                                        break;
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                }
                            }
                            else
                            {
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                            }
                            break;
                        #endregion
                        #region docMods==6
                        // Model 6 rows are deductions only when Returned, DestinationMovent and
                        // DestinationDocument are all 0 and invoice movement is 0 or 4. Both of
                        // those invoice values take the same removal path.
                        case 6:
                            if (Current.Returned == 0)
                            {
                                if (Current.DestinationMovent == 0)
                                {
                                    if (Current.DestinationDocument == 0) //Documentos Remision
                                    {
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            case 0:
                                                SetRemoveComplete();
                                                break;
                                            case 4:
                                                SetRemoveComplete();
                                                break;
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                    }
                                }
                                else
                                {
                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                    Current = null;
                                }
                            }
                            else
                            {
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                            }
                            break;
                            #endregion
                    };
                    #endregion

                    break;
                #endregion
                #region modelFilter.3
                // Filter "3" does not check the row's ModelDocument and applies the model 3 tree
                // from the combined filters to every row. The decisions match branch by branch,
                // including the verifier rules for returned rows.
                case "3":
                    #region corrections
                    
                    // Non-returned rows: destination movement 0 or 4 count in full only when
                    // invoice movement is 4 and the verifier is 101. Invoice movement 0, or any
                    // other verifier, keeps the pending part.
                    if (Current.Returned == 0)
                    {
                        switch (Current.DestinationMovent)
                        {
                            #region DestineMoveMod = 0 hasta 4 Remisión
                            case 0:
                                switch (Current.DestinationDocument)
                                {
                                    #region jDestineDocMod = 0 Remisiones
                                    case 0:
                                        SetAddComplete();
                                        break;
                                    #endregion
                                    #region jDestineDocMod = 4 Remisiones
                                    case 4:
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            #region GlobInvMovement = 0  Remisión sin Movimiento en Factura
                                            case 0:
                                                SetDoNotAddRelative();
                                                break;
                                            #endregion
                                            #region GlobInvMovement = 4 Remisión con Movimiento en Factura
                                            case 4:
                                                if (Current.GlobalInvoiceVerifier == 101)
                                                {
                                                    SetAddComplete();
                                                }
                                                else
                                                {
                                                    SetDoNotAddRelative();
                                                }
                                                break;
                                            #endregion
                                            #region GlobInvMovement = default controlles
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region jDestineDocMod = default control les cases
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                        #endregion
                                }
                                break;
                            #endregion
                            #region DestineMoveMod=4 Factura
                            case 4:
                                switch (Current.DestinationDocument)
                                {
                                    #region jDestineDocMod = 0 remision
                                    case 0:
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            #region GlobInvMovement = 0 sin movimiento en Pedido
                                            case 0:
                                                SetDoNotAddRelative();
                                                break;
                                            #endregion
                                            #region GlobInvMovement = 4 con movimiento en Pedido
                                            case 4:
                                                if (Current.GlobalInvoiceVerifier == 101)
                                                {
                                                    SetAddComplete();
                                                }
                                                else
                                                {
                                                    SetDoNotAddRelative();
                                                }
                                                break;
                                            #endregion
                                            #region GlobInvMovement = default controlles
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region jDestineDocMod = 4 facturas
                                    case 4:
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            #region GlobInvMovement = 0 sin movimiento en Pedido
                                            case 0:
                                                SetDoNotAddRelative();
                                                break;
                                            #endregion
                                            #region GlobInvMovement = 4 con movimiento en Pedido
                                            case 4:
                                                if (Current.GlobalInvoiceVerifier == 101)
                                                {
                                                    SetAddComplete();
                                                }
                                                else
                                                {
                                                    SetDoNotAddRelative();
                                                }
                                                break;
                                            #endregion
                                            #region GlobInvMovement = default controlles
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region jDestineDocMod = default
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                        #endregion
                                }
                                break;
                            #endregion
                            #region DestineMoveMod=default control les cases
                            default:
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                                break;
                            #endregion
                        }
                    }
                    else if (Current.Returned == 1)
                    {
                        // Returned rows add destination movement 6 and, under destination movement
                        // 4, use the 0-or-101 verifier rule, which never counts the full line.
                        switch (Current.DestinationMovent)
                        {
                            #region DestineMoveMod = 0 hasta 4 Remisión
                            case 0:
                                switch (Current.DestinationDocument)
                                {
                                    #region jDestineDocMod = 0 Remisiones
                                    case 0:
                                        SetAddComplete();
                                        break;
                                    #endregion
                                    #region jDestineDocMod = 4 Remisiones
                                    case 4:
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            #region GlobInvMovement = 0  Remisión sin Movimiento en Factura
                                            case 0:
                                                SetDoNotAddRelative();
                                                break;
                                            #endregion
                                            #region GlobInvMovement = 4 Remisión con Movimiento en Factura
                                            case 4:
                                                if (Current.GlobalInvoiceVerifier == 101)
                                                {
                                                    SetAddComplete();
                                                }
                                                else
                                                {
                                                    SetDoNotAddRelative();
                                                }
                                                break;
                                            #endregion
                                            #region GlobInvMovement = default controlles
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region jDestineDocMod = default control les cases
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                        #endregion
                                }
                                break;
                            #endregion
                            #region DestineMoveMod=4 Factura
                            case 4:
                                switch (Current.DestinationDocument)
                                {
                                    #region jDestineDocMod = 0 remision
                                    case 0:
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            #region GlobInvMovement = 0 sin movimiento en Pedido
                                            case 0:
                                                SetDoNotAddRelative();
                                                break;
                                            #endregion
                                            #region GlobInvMovement = 4 con movimiento en Pedido
                                            // Verifier 0 and 101 both keep only pending units
                                            // here. Any other verifier goes to NoControlCasesList.
                                            case 4:
                                                if (Current.GlobalInvoiceVerifier == 0)
                                                {
                                                    SetDoNotAddRelative();
                                                }
                                                else if (Current.GlobalInvoiceVerifier == 101)
                                                {
                                                    SetDoNotAddRelative();
                                                }
                                                else
                                                {
                                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                    Current = null;
                                                }
                                                break;
                                            #endregion
                                            #region GlobInvMovement = default controlles
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region jDestineDocMod = 4 facturas
                                    case 4:
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            #region GlobInvMovement = 0 sin movimiento en Pedido
                                            case 0:
                                                SetDoNotAddRelative();
                                                break;
                                            #endregion
                                            #region GlobInvMovement = 4 con movimiento en Pedido
                                            case 4:
                                                if (Current.GlobalInvoiceVerifier == 0)
                                                {
                                                    SetDoNotAddRelative();
                                                }
                                                else if (Current.GlobalInvoiceVerifier == 101)
                                                {
                                                    SetDoNotAddRelative();
                                                }
                                                else
                                                {
                                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                    Current = null;
                                                }
                                                break;
                                            #endregion
                                            #region GlobInvMovement = default controlles
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region jDestineDocMod = default
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                        #endregion
                                }
                                break;
                            #endregion
                            #region DestineMoveMod=6  Reserva
                            case 6://Reserva
                                switch (Current.DestinationDocument)
                                {
                                    #region jDestineDocMod = 0
                                    case 0:
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            #region GlobalMovMods= 0 Doc Destino Sin Factura
                                            // No invoice movement means the whole returned line
                                            // counts. With invoice movement 4, verifier 0 or 101
                                            // takes the destination share.
                                            case 0:
                                                SetAddComplete();
                                                break;
                                            #endregion
                                            #region GlobalMovMods= 4 Doc Destino Con Factura
                                            case 4:
                                                if (Current.GlobalInvoiceVerifier == 101)
                                                {
                                                    SetAddDestination();
                                                }
                                                else if (Current.GlobalInvoiceVerifier == 0)
                                                {
                                                    SetAddDestination();
                                                }
                                                else
                                                {
                                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                    Current = null;
                                                }
                                                break;
                                            #endregion
                                            #region GlobalMovMods=default controloller
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region jDestineDocMod = 6
                                    // Only invoice movement 0 is handled for destination document
                                    // 6. The default branch covers 4 and all other values, as the
                                    // combined filters do.
                                    case 6:
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            #region GlobalMovMods= 0 Doc Destino Sin Factura
                                            case 0:
                                                SetDoNotAddRelative();
                                                break;
                                            #endregion
                                            #region GlobalMovMods
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region Modello documento Destino = 4
                                    case 4:
                                        switch (Current.GlobalInvoiceMovement)
                                        {
                                            #region GlobalMovMods= 0 Doc Destino Sin Factura
                                            case 0:
                                                // Destination document 4 under destination movement
                                                // 6 takes the destination share when there is no
                                                // invoice movement, or when invoice movement is 4
                                                // with verifier 0 or 101.
                                                SetAddDestination();
                                                break;
                                            #endregion
                                            #region GlobalMovMods= 4 Doc Destino Con Factura
                                            case 4:
                                                if (Current.GlobalInvoiceVerifier == 0)
                                                {
                                                    SetAddDestination();
                                                }
                                                else if (Current.GlobalInvoiceVerifier == 101)
                                                {
                                                    SetAddDestination();
                                                }
                                                else
                                                {
                                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                    Current = null;
                                                }
                                                break;
                                            #endregion
                                            #region GlobalMovMods=default controloller
                                            default:
                                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                                Current = null;
                                                break;
                                                #endregion
                                        }
                                        break;
                                    #endregion
                                    #region others destinos controllers
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                    #endregion
                                }
                                break;
                            #endregion
                            #region DestineMoveMod=default control les cases
                            default:
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                                break;
                            #endregion
                        }
                    }
                    else//Control OtherReturn
                    {
                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                        Current = null;
                    }

                    #endregion
                    break;
                #endregion

                #region modelFilter.4 Soporte por si se ha cancelado el movimiento relacionado con la partida
                // Filter "4" does not check ModelDocument. It is stricter than the model 4 branch
                // of the combined filters: non-returned rows also depend on destination document
                // and invoice movement, and some rows are dropped without being recorded.
                case "4":
                    if (Current.Returned == 0)
                    {
                        switch (Current.DestinationMovent)
                        {
                            case 0://Remisión
                                if (Current.DestinationDocument == 0)
                                {
                                    switch (Current.GlobalInvoiceMovement)
                                    {
                                        case 0:
                                            SetAddComplete();
                                            break;
                                        // The opposite of the model 3 rule. When the verifier is
                                        // 101 the line is dropped silently (null, no record), and
                                        // any other verifier counts the full line.
                                        case 4:
                                            if (Current.GlobalInvoiceVerifier == 101)
                                            {
                                                Current = null;
                                            }
                                            else
                                            {
                                                SetAddComplete();
                                            }

                                            break;
                                        default:
                                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                            Current = null;
                                            break;
                                    }
                                }
                                else
                                {
                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                    Current = null;
                                }

                                break;
                            case 4://Factura
                                // Destination movement 4 counts the full line only with
                                // destination document 0; invoice movement is not examined here.
                                if (Current.DestinationDocument == 0)//Documentos Remision
                                {
                                    SetAddComplete();
                                }
                                else
                                {
                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                    Current = null;
                                }
                                break;
                            case 5://Cotización
                                if (Current.DestinationDocument == 0)//Documentos Remision
                                {
                                    // Destination movement 5 counts the full line only when
                                    // destination document and invoice movement are both 0.
                                    if (Current.GlobalInvoiceMovement == 0)
                                    {
                                        SetAddComplete();
                                    }
                                    else
                                    {
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                    }
                                }
                                else
                                {
                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                    Current = null;
                                }
                                break;
                            default:
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                                break;
                        }
                    }
                    else if (Current.Returned == 1)
                    {
                        // Returned rows under filter "4" follow the same decisions as returned
                        // model 4 rows under the combined filters.
                        switch (Current.DestinationMovent)
                        {
                            case 0://Remisión
                                if (Current.DestinationDocument == 0)
                                {
                                    SetAddComplete();
                                }
                                else
                                {
                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                    Current = null;
                                }

                                break;
                            case 4://Factura
                                if (Current.DestinationDocument == 0)//Documentos Remision
                                {
                                    // Destination movement 4, destination document 0 and invoice
                                    // movement 0 drop the row without recording it.
                                    if (Current.GlobalInvoiceMovement == 0)
                                    {
                                        Current = null;
                                    }
                                    else
                                    {
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                    }
                                }
                                else
                                {
                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                    Current = null;
                                }
                                break;
                            case 5://Cotización
                                // Destination documents other than 0 and 5 match no case, so the
                                // clone is returned unchanged.
                                switch (Current.DestinationDocument)
                                {
                                    case 0:
                                        SetAddComplete();
                                        break;
                                    case 5:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                }
                                break;
                            default:
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                                break;
                        }

                    }
                    else
                    {
                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                        Current = null;
                    }
                    break;
                #endregion
                #region modelFilter.5 Soporte por si se canceló el movimiento relacionado con la partida
                // Filter "5" applies the model 5 deduction rules to every row without checking
                // ModelDocument.
                case "5":

                    if (Current.Returned == 0)
                    {
                        switch (Current.DestinationMovent)
                        {
                            case 0://Remisión
                                if (Current.DestinationDocument == 0)
                                {
                                    SetRemoveComplete();
                                }
                                else
                                {
                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                    Current = null;
                                }
                                break;
                            case 4://Factura
                                if (Current.DestinationDocument == 0)//Documentos Remisión
                                {
                                    SetRemoveComplete();
                                }
                                else
                                {
                                    NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                    Current = null;
                                }
                                break;
                            default: 
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                                break;
                        }
                    }
                    else
                    {
                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                        Current = null;
                    }

                    break;
                #endregion
                #region modelFilter.6 Soporte por si se ha cancelado el movimiento relacionado con la partida
                // Filter "6" applies the model 6 deduction rules to every row without checking
                // ModelDocument. Invoice movement 0 and 4 both lead to SetRemoveComplete.
                case "6":
                    if (Current.Returned == 0)
                    {
                        #region Current.DestinationMovent==0
                        if (Current.DestinationMovent == 0)
                        {
                            #region Current.DestinationDocument==0
                            if (Current.DestinationDocument == 0)
                            {
                                switch (Current.GlobalInvoiceMovement)
                                {
                                    case 0:
                                        SetRemoveComplete();
                                        break;
                                    case 4:
                                        SetRemoveComplete();
                                        break;
                                    default:
                                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                        Current = null;
                                        break;
                                }
                            }
                            #endregion
                            #region Current.DestinationDocument==default
                            else
                            {
                                NoControlCasesList.Add((DocumentMovent)Current.Clone());
                                Current = null;
                            }
                            #endregion
                        }
                        #endregion
                        #region Current.DestinationMovent== default
                        else
                        {
                            NoControlCasesList.Add((DocumentMovent)Current.Clone());
                            Current = null;
                        }
                    }
                    else
                    {
                        NoControlCasesList.Add((DocumentMovent)Current.Clone());
                        Current = null;
                    }
                    #endregion



                    break;
                    #endregion
            }
            #endregion

            // Current is null for every discarded row, a rounded clone for every handled row, and
            // an unchanged clone for combinations no switch case matched.
            return Current;
        }

        //Agregacion por Elemento en las gráficas o Todo
        internal void AggregationByWay
            (DocumentMovent item, ModeReportGeneration ModeAggregation, ByWay byWay)
        {
            // Accepts the null results of TransformItemByWay directly, so callers can pass them
            // without checking.
            if (item == null) return;

            // curer holds the index of the last output row when the item belongs to the same
            // group, and stays -1 otherwise. Only the last row is compared, so a key that
            // reappears after another key starts a new row.
            Int32 curer = -1; //Shared Parameter for Out Weight Documents

            if (DocumentMovementsOut.Count > 0) // en caso de ser el primer movimiento no será necesaria la validación equivalente al no existir ninguno más
            {
                // Axes not listed here, such as CustomerProducts and ProductsOfAgent, leave curer
                // at -1, so every item becomes its own entry.
                switch (byWay)
                {
                    case ByWay.Document:
                        if (DocumentMovementsOut[DocumentMovementsOut.Count - 1].IdDocument == item.IdDocument)
                            curer = DocumentMovementsOut.Count - 1;

                        break;
                    case ByWay.Agent:
                        if (DocumentMovementsOut[DocumentMovementsOut.Count - 1].IdAgent == item.IdAgent)
                            curer = DocumentMovementsOut.Count - 1;

                        break;
                    case ByWay.Product:
                        // With ProductsOfAgent the group key is product plus customer. With
                        // ProductsOfCustomer it is product plus agent. With any other mode on this
                        // axis it is the product alone.
                        if (ModeAggregation == ModeReportGeneration.ProductsOfAgent)
                        {
                            if (DocumentMovementsOut[DocumentMovementsOut.Count - 1].IdProduct == item.IdProduct
                            && DocumentMovementsOut[DocumentMovementsOut.Count - 1].IdCustumer == item.IdCustumer)
                                curer = DocumentMovementsOut.Count - 1;

                        }
                        else if (ModeAggregation == ModeReportGeneration.ProductsOfCustomer)
                        {
                            if (DocumentMovementsOut[DocumentMovementsOut.Count - 1].IdProduct == item.IdProduct
                            && DocumentMovementsOut[DocumentMovementsOut.Count - 1].IdAgent == item.IdAgent)
                                curer = DocumentMovementsOut.Count - 1;

                        }
                        else
                        {
                            if (DocumentMovementsOut[DocumentMovementsOut.Count - 1].IdProduct == item.IdProduct)
                                curer = DocumentMovementsOut.Count - 1;
                        }

                        break;
                    case ByWay.Customer:
                        if (DocumentMovementsOut[DocumentMovementsOut.Count - 1].IdCustumer == item.IdCustumer)
                            curer = DocumentMovementsOut.Count - 1;

                        break;
                    // CustomerAnnual groups consecutive items of the same customer whose dates
                    // share a month number. The year is not compared.
                    case ByWay.CustomerAnnual:
                        if (DocumentMovementsOut[DocumentMovementsOut.Count - 1].IdCustumer == item.IdCustumer)
                            if (DocumentMovementsOut[DocumentMovementsOut.Count - 1].Date.Month == item.Date.Month)
                                curer = DocumentMovementsOut.Count - 1;

                        break;
                }
            }

            // Starting a group in Detailed mode adds a title row and a content row, both built
            // from the item by the DocumentMovent extension methods. Other modes store the item
            // object itself, so later merges change that object.
            if (curer == -1)
            {
                switch (ModeAggregation)
                {
                    case ModeReportGeneration.Detailed:
                        DocumentMovementsOut.Add(item.ToDocumentMovementForDetailRowTitle());
                        DocumentMovementsOut.Add(item.ToDocumentMovementForDetailRowContent());
                        break;
                    default:
                        DocumentMovementsOut.Add(item);
                        break;
                }
            }
            else
            {
                // Merging into the existing row depends on the mode: four modes sum amounts,
                // Detailed adds another content row, and the rest append the item as a separate
                // row.
                switch (ModeAggregation)
                {
                    case ModeReportGeneration.summarized:
                    case ModeReportGeneration.DocumentsConcept:
                    case ModeReportGeneration.ProductsOfAgent:
                    case ModeReportGeneration.ProductsOfCustomer:
                        // After a merge the accumulated row's Units and PendingUnits read 0; only
                        // UnitsHidden carries the group's unit total. UnitsHidden is not rounded
                        // again here.
                        DocumentMovementsOut[curer].Units = 0;
                        DocumentMovementsOut[curer].PendingUnits = 0;
                        DocumentMovementsOut[curer].UnitsHidden += item.UnitsHidden;

                        // Each running total is rounded after every addition. Math.Round uses
                        // banker's rounding by default, so with 2 decimals a sum of 100.125 is
                        // stored as 100.12.
                        DocumentMovementsOut[curer].SalesAmountHidden += item.SalesAmountHidden;
                        DocumentMovementsOut[curer].SalesAmountHidden = Math.Round(DocumentMovementsOut[curer].SalesAmountHidden, Cant_Decimal_Sales);
                        DocumentMovementsOut[curer].DiscountHidden += item.DiscountHidden;
                        DocumentMovementsOut[curer].DiscountHidden = Math.Round(DocumentMovementsOut[curer].DiscountHidden, Cant_Decimal_Discount);
                        DocumentMovementsOut[curer].AmountCostHidden += item.AmountCostHidden;
                        DocumentMovementsOut[curer].AmountCostHidden = Math.Round(DocumentMovementsOut[curer].AmountCostHidden, Cant_Decimal_Cost);

                        // Utility is recomputed from the summed totals instead of summing per-row
                        // utilities, so it always equals sales minus discount minus cost of the
                        // group.
                        DocumentMovementsOut[curer].UtilityHidden = DocumentMovementsOut[curer].SalesAmountHidden
                            - DocumentMovementsOut[curer].DiscountHidden - DocumentMovementsOut[curer].AmountCostHidden;
                        DocumentMovementsOut[curer].UtilityHidden = Math.Round(DocumentMovementsOut[curer].UtilityHidden, Cant_Decimal_Utility);

                        DocumentMovementsOut[curer].Utility = DocumentMovementsOut[curer].UtilityHidden;

                        // Margin is also recomputed from totals, which weights it by sales. For
                        // example, a row with sales 100 and cost 50 (0.5) plus a row with sales
                        // 300 and cost 270 (0.1) give (400 - 320) / 400 = 0.2, not the average
                        // 0.3.
                        DocumentMovementsOut[curer].MarginHidden = (DocumentMovementsOut[curer].SalesAmountHidden - DocumentMovementsOut[curer].DiscountHidden)
                            != 0 ? DocumentMovementsOut[curer].UtilityHidden / (DocumentMovementsOut[curer].SalesAmountHidden - DocumentMovementsOut[curer].DiscountHidden) : 0;
                        DocumentMovementsOut[curer].MarginHidden = Math.Round(DocumentMovementsOut[curer].MarginHidden, Cant_Decimal_Margen);
                        DocumentMovementsOut[curer].Margin = DocumentMovementsOut[curer].MarginHidden;

                        switch (byWay)
                        {
                            // On the agent axis the visible amounts are summed from the item's
                            // visible fields, separately from the Hidden ones. This keeps the sign
                            // choices SetRemoveComplete made for visible discount and cost.
                            case ByWay.Agent:
                                DocumentMovementsOut[curer].SalesAmount += item.SalesAmount;
                                DocumentMovementsOut[curer].SalesAmount = Math.Round(DocumentMovementsOut[curer].SalesAmount, Cant_Decimal_Sales);
                                DocumentMovementsOut[curer].Discount += item.Discount;
                                DocumentMovementsOut[curer].Discount = Math.Round(DocumentMovementsOut[curer].Discount, Cant_Decimal_Discount);
                                DocumentMovementsOut[curer].AmountCost += item.AmountCost;
                                DocumentMovementsOut[curer].AmountCost = Math.Round(DocumentMovementsOut[curer].AmountCost, Cant_Decimal_Cost);
                                break;
                            default:
                                // On every other axis the visible amounts are overwritten with the
                                // rounded Hidden totals, so visible and Hidden stay equal.
                                DocumentMovementsOut[curer].SalesAmount = DocumentMovementsOut[curer].SalesAmountHidden;
                                DocumentMovementsOut[curer].Discount = DocumentMovementsOut[curer].DiscountHidden;
                                DocumentMovementsOut[curer].AmountCost = DocumentMovementsOut[curer].AmountCostHidden;
                                
                                if(DocumentMovementsOut[curer].SalesAmount != DocumentMovementsOut[curer].SalesAmountHidden 
                                    || DocumentMovementsOut[curer].AmountCost != DocumentMovementsOut[curer].AmountCostHidden)
                                {
                                    MessageBox.Show($"Sales Amount: {DocumentMovementsOut[curer].SalesAmount}\n " +
                                                    $"Sales Amount Hidden: {DocumentMovementsOut[curer].SalesAmountHidden}\n " +
                                                    $"Amount Cost: {DocumentMovementsOut[curer].AmountCost} \n" +
                                                    $"Amount Cost Hidden: {DocumentMovementsOut[curer].AmountCostHidden}");
                                }
                                break;
                        }

                        break;
                    // curer is always the last index, so inserting at curer + 1 places the new
                    // content row at the end of the list.
                    case ModeReportGeneration.Detailed:
                        DocumentMovementsOut.Insert(curer + 1, item.ToDocumentMovementForDetailRowContent());
                        break;
                    // Modes without merge logic append every item even when its key matches the
                    // last row.
                    default:
                        DocumentMovementsOut.Add(item);
                        break;
                }
            }
        }

        //Agregación en Periodos de Tiempo
        internal void AggregationInCompress
            (ref List<DocumentsInDate> documentsInDateOut, DocumentMovent Current, ModeCompress modeCompress)
        {
            // Builds a date series from transformed rows. An item is merged into the last bucket
            // when the dates fall in the same period; otherwise it opens a new bucket. A null
            // item, as TransformItemByWay returns for discarded rows, adds nothing.
            if (Current != null)
            {
                DocumentMovent doc = (DocumentMovent)Current.Clone();
                if (doc != null)
                {
                    Int32 curer = -1; //Shared Parameter for Out Weight Documents

                    if (documentsInDateOut.Count > 0) // en caso de ser el primer movimiento no será necesaria la validación equivalente al no existir ninguno más
                    {
                        switch (modeCompress)
                        {
                            // Day mode compares DayOfYear and Month mode compares Month, each only
                            // against the last bucket. Input therefore needs date order to get one
                            // bucket per period. Other ModeCompress values open a new bucket for
                            // every item.
                            case ModeCompress.Day:
                                if (documentsInDateOut[documentsInDateOut.Count - 1].Date.DayOfYear == doc.Date.DayOfYear)
                                    curer = documentsInDateOut.Count - 1;
                                break;
                            case ModeCompress.Month:
                                if (documentsInDateOut[documentsInDateOut.Count - 1].Date.Month == doc.Date.Month)
                                    curer = documentsInDateOut.Count - 1;
                                break;
                        }
                    }

                    if (curer == -1)
                    {
                        // Id is the bucket's position in the list, giving 0, 1, 2 and so on. Only
                        // Hidden amounts and UnitsHidden are copied, so the buckets reflect the
                        // scaling and sign decisions of TransformItemByWay.
                        DocumentsInDate itemTemporal = new DocumentsInDate
                        {
                            Id = documentsInDateOut.Count,
                            Date = doc.Date,
                            Units = doc.UnitsHidden,
                            SalesAmountHidden = doc.SalesAmountHidden,
                            DiscountHidden = doc.DiscountHidden,
                            AmountCostHidden = doc.AmountCostHidden,
                            UtilityHidden = doc.UtilityHidden,
                            MarginHidden = doc.MarginHidden,
                        };

                        documentsInDateOut.Add(itemTemporal);
                    }
                    else
                    {
                        // Units are summed without rounding, while each money total is rounded
                        // after the addition, as in AggregationByWay.
                        documentsInDateOut[curer].Units += doc.UnitsHidden;
                        documentsInDateOut[curer].SalesAmountHidden += doc.SalesAmountHidden;
                        documentsInDateOut[curer].SalesAmountHidden = Math.Round(documentsInDateOut[curer].SalesAmountHidden, Cant_Decimal_Sales);
                        documentsInDateOut[curer].DiscountHidden += doc.DiscountHidden;
                        documentsInDateOut[curer].DiscountHidden = Math.Round(documentsInDateOut[curer].DiscountHidden, Cant_Decimal_Discount);
                        documentsInDateOut[curer].AmountCostHidden += doc.AmountCostHidden;
                        documentsInDateOut[curer].AmountCostHidden = Math.Round(documentsInDateOut[curer].AmountCostHidden, Cant_Decimal_Cost);


                        documentsInDateOut[curer].UtilityHidden = documentsInDateOut[curer].SalesAmountHidden
                            - documentsInDateOut[curer].DiscountHidden - documentsInDateOut[curer].AmountCostHidden;
                        documentsInDateOut[curer].UtilityHidden = Math.Round(documentsInDateOut[curer].UtilityHidden, Cant_Decimal_Utility);
                        // The bucket margin is recomputed from the bucket totals. For example, net
                        // sales 90 and utility 30 give 0.3333; the margin is 0 when net sales
                        // total 0.
                        documentsInDateOut[curer].MarginHidden = (documentsInDateOut[curer].SalesAmountHidden - documentsInDateOut[curer].DiscountHidden)
                            != 0 ? documentsInDateOut[curer].UtilityHidden / (documentsInDateOut[curer].SalesAmountHidden - documentsInDateOut[curer].DiscountHidden) : 0;
                        documentsInDateOut[curer].MarginHidden = Math.Round(documentsInDateOut[curer].MarginHidden, Cant_Decimal_Margen);
                    }
                }
            }

        }
    }
}
