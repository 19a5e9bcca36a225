/*
 * Holds one line of a commercial document as a flat row: the product, the customer or supplier,
 * the agent, the document keys, units and amounts, lot and serie data, and up to six classifier
 * ids per product, customer and agent with their texts. It also exposes read-only aliases under
 * the Spanish names of a purchase report. A row is either built empty and filled by its
 * properties, or assembled from a DocumentHeader, DocumentItem and WarehouseMovement and split
 * back into them through computed properties. Amounts are converted to the system currency and
 * classifier ids are resolved to texts, either in place or on a Clone. SingularMovementProcess
 * reduces a group of rows to at most one, choosing a case by the lowest destination document.
 * ImportsTransformMov trims a row to the units not yet carried forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.UI.Dashboard.SalesandTops;

namespace Tablero_Comercial.Entities.Domain
{
    class MovementDetail : ICloneable
    {
        #region Helpers

        public int IdProducto { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public int ExistenceControl { get; set; }

        public int TypeProducto { get; set; }

        public string Abbreviation { get; set; }

        public int IdCustumerProvider { get; set; }

        public string CodeCustumerProvider { get; set; }

        public string NameCustumerProvider { get; set; }

        public int IdAgent { get; set; }

        public string CodeAgent { get; set; }

        public string NameAgent { get; set; }

        public string Serie { get; set; }

        public double Folio { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Document model of the line. SingularMovementProcess and ImportsTransformMov branch on
        /// the values 3, 4, 5 and 6, and IdDocument and CodigoTipoTransaccion show it as a number.
        /// </summary>
        public int DocumentmModel { get; set; }

        public int IdMovent { get; set; }

        public int IdMoventOnwe { get; set; }

        public int IdWarehouse { get; set; }

        /// <summary>
        /// Units of the line. ImportsTransformMov and the proration helper divide by it, and use a
        /// factor of 0 when it is 0.
        /// </summary>
        public double Units { get; set; }

        public double HiddenUnits { get; set; }

        /// <summary>
        /// Units still pending. For destination 4, SingularMovementProcess keeps a row only when
        /// the group's first row has some. The proration helper adds them to the carried units.
        /// </summary>
        public double UnitsPending { get; set; }

        /// <summary>
        /// Units already carried to the destination document. SingularMovementProcess sums them
        /// over a group, and ImportsTransformMov subtracts them from Units.
        /// </summary>
        public double UnitsDestination { get; set; }

        /// <summary>
        /// Model of the document the line went on to. SingularMovementProcess groups the rows by it
        /// and acts on the lowest value present.
        /// </summary>
        public int DocumentDestination { get; set; }

        /// <summary>
        /// ImportsTransformMov only changes a row when this is 205.
        /// </summary>
        public int SourceSystem { get; set; }

        /// <summary>
        /// Unit price. The currency methods convert it, but SingularMovementProcess,
        /// ImportsTransformMov and the proration helper leave it as is while they negate or scale
        /// the other amounts.
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Net, Discounts, Taxe and Total move together: the currency methods convert all four, and
        /// the unit methods negate or scale all four.
        /// </summary>
        public double Net { get; set; }

        public double Discounts { get; set; }

        public double Taxe { get; set; }

        public double Total { get; set; }

        public string LotNumber { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string Petition { get; set; }

        public int CustumsNumber { get; set; }

        public string Customs { get; set; }

        public DateTime PetitionDate { get; set; }

        public string KeySat { get; set; }

        public string NumberSerie { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// The three characteristic value ids count as set only when above 0, as HasProperties
        /// checks.
        /// </summary>
        public int IdCharacteristicValue1 { get; set; }

        public int IdCharacteristicValue2 { get; set; }

        public int IdCharacteristicValue3 { get; set; }

        /// <summary>
        /// Whether the movement carries characteristic values (its property rows in the
        /// purchase report).
        /// </summary>
        public bool HasProperties => IdCharacteristicValue1 > 0 || IdCharacteristicValue2 > 0 || IdCharacteristicValue3 > 0;

        /// <summary>
        /// Key of the movement's document: its model, series and folio.
        /// </summary>
        public string IdDocument => $"{DocumentmModel}|{Serie}|{Folio}";

        /// <summary>
        /// Moment of the movement, as its document's date.
        /// </summary>
        public DateTime TimeStamp => Date;

        public string Characteristic1 { get; set; }

        public string Characteristic2 { get; set; }

        public string Characteristic3 { get; set; }

        /// <summary>
        /// Currency of the amounts. When it equals RuntimeEnvironment.IdCurrencySystem, the
        /// currency methods change nothing.
        /// </summary>
        public int IdCurrency { get; set; }

        /// <summary>
        /// Factor the currency methods multiply the amounts by. With a rate of 0, every converted
        /// amount becomes 0.
        /// </summary>
        public double ExchangeRate { get; set; }

        public string ReferenceDoc { get; set; }

        public string ObservationsDoc { get; set; }

        public string ExtraTextDoc1 { get; set; }
        public string ExtraTextDoc2 { get; set; }
        public string ExtraTextDoc3 { get; set; }

        public string WarehouseMov { get; set; }

        public string ReferenceMov { get; set; }

        public string ObservationsMov { get; set; }

        public string ExtraTextMov1 { get; set; }
        public string ExtraTextMov2 { get; set; }
        public string ExtraTextMov3 { get; set; }

        /// <summary>
        /// Product classifier value ids, one per slot. Slot n is looked up in entry n - 1 of the
        /// product Classification's ArrayOfClassifier.
        /// </summary>
        public int IdClassPro1 { get; set; }

        public int IdClassPro2 { get; set; }

        public int IdClassPro3 { get; set; }

        public int IdClassPro4 { get; set; }

        public int IdClassPro5 { get; set; }

        public int IdClassPro6 { get; set; }



        /// <summary>
        /// Texts of the product classifier values, written by LoadValuesOfClassifiersBy. A slot is
        /// empty when no value matched its id.
        /// </summary>
        public string ValueClassPro1 { get; set; }

        public string ValueClassPro2 { get; set; }

        public string ValueClassPro3 { get; set; }

        public string ValueClassPro4 { get; set; }

        public string ValueClassPro5 { get; set; }

        public string ValueClassPro6 { get; set; }



        /// <summary>
        /// Customer classifier value ids; slot n pairs with entry n - 1 of the customer
        /// Classification.
        /// </summary>
        public int IdClassCust1 { get; set; }

        public int IdClassCust2 { get; set; }

        public int IdClassCust3 { get; set; }

        public int IdClassCust4 { get; set; }

        public int IdClassCust5 { get; set; }

        public int IdClassCust6 { get; set; }



        /// <summary>
        /// Texts of the customer classifier values, written by LoadValuesOfClassifiersBy.
        /// </summary>
        public string ValueClassCust1 { get; set; }

        public string ValueClassCust2 { get; set; }

        public string ValueClassCust3 { get; set; }

        public string ValueClassCust4 { get; set; }

        public string ValueClassCust5 { get; set; }

        public string ValueClassCust6 { get; set; }




        /// <summary>
        /// Agent classifier value ids; slot n pairs with entry n - 1 of the agent Classification.
        /// </summary>
        public int IdClassAgent1 { get; set; }

        public int IdClassAgent2 { get; set; }

        public int IdClassAgent3 { get; set; }

        public int IdClassAgent4 { get; set; }

        public int IdClassAgent5 { get; set; }

        public int IdClassAgent6 { get; set; }



        /// <summary>
        /// Texts of the agent classifier values, written by LoadValuesOfClassifiersBy.
        /// </summary>
        public string ValueClassAgent1 { get; set; }

        public string ValueClassAgent2 { get; set; }

        public string ValueClassAgent3 { get; set; }

        public string ValueClassAgent4 { get; set; }

        public string ValueClassAgent5 { get; set; }

        public string ValueClassAgent6 { get; set; }

        /// <summary>
        /// Product and customer or supplier codes under the names the purchase report uses.
        /// </summary>
        public string CodigoProducto => ProductCode;

        public string CodigoCliente => CodeCustumerProvider;

        /// <summary>
        /// The line under the Spanish names the detailed purchase report reads: the document as
        /// serie and folio, its model as the transaction code, and the units, unit cost, net and
        /// total (rounded to whole units) of the line.
        /// </summary>
        public DateTime FechaDocumento => Date;

        /// <summary>
        /// Trims the serie, then trims the joined text. For example, serie " A " with folio 15
        /// gives "A 15", and a null serie gives "15".
        /// </summary>
        public string DocCompra => $"{Serie?.Trim()} {Folio}".Trim();

        public string NombreCliente => NameCustumerProvider;

        public string NombreProducto => ProductName;

        public string CodigoTipoTransaccion => DocumentmModel.ToString();

        public double Cantidad => Units;

        public string CodigoUnidadMedida => Abbreviation;

        /// <summary>
        /// Math.Round rounds halves to the even number, so a Total of 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public long ValorTotal => (long)Math.Round(Total);

        public double CostoUnitario => Price;

        public double CostoTotal => Net;

        public string VendedorDoc => NameAgent;

        public string NombreAlmacen => WarehouseMov;

        public string NroDocumentoRef => ReferenceDoc;

        /// <summary>
        /// Columns of the detailed purchase report that the queries of this program do not read;
        /// they stay empty unless a caller fills them.
        /// </summary>
        public string Presentacion { get; set; }

        public string NroDocumentoOrigen { get; set; }

        public DateTime? FechaDocumentoOrigen { get; set; }

        public string CodigoEmpresa { get; set; }

        public string CodigoReforma1 { get; set; }

        public string CodigoReforma2 { get; set; }

        public double Margen { get; set; }

        public double Equivalencia { get; set; }

        public string NombreDepartamento { get; set; }

        public string NombreCiudad { get; set; }

        public string Hora { get; set; }

        public string NombreLaboratorio { get; set; }

        public string NombreLinea { get; set; }

        public string NombreFormaFarm { get; set; }

        public string NombreCiudadEnvio { get; set; }

        public string EnviarACliente { get; set; }

        public string PrincipioActivo { get; set; }

        public string NombreConcepto { get; set; }

        /// <summary>
        /// Texts of the movement that the purchase report joins into one cell, one per line.
        /// </summary>
        public List<string> Collection { get; set; } = new List<string>();

        /// <summary>
        /// Import operation the line belongs to, its prorated share of each landing cost (Prop),
        /// the same share at the month's cost (PropMonthCostProp), the volume bought and the cost
        /// of goods sold.
        /// </summary>
        public string OperationSpecDetailProp { get; set; }

        /// <summary>
        /// Nothing in this class computes the Prop shares, and Clone does not copy them, so a copy
        /// starts them at 0.
        /// </summary>
        public double FreightAirProp { get; set; }

        public double FreightExtraccionProp { get; set; }

        public double FreightFrenteraProp { get; set; }

        public double FreightMaritimeProp { get; set; }

        public double FreightPlataformaProp { get; set; }

        public double GastoDesaduanalProp { get; set; }

        public double ImpuestosProp { get; set; }

        public double SeguroImportacionProp { get; set; }

        public double TotCOGSProp { get; set; }

        public double FOBPropMonthCostProp { get; set; }

        public double TCLPropMonthCostProp { get; set; }

        public double ExtraccionPropMonthCostProp { get; set; }

        public double FleteFrenteraPropMonthCostProp { get; set; }

        public double FleteMaritimoPropMonthCostProp { get; set; }

        public double FleteAereoPropMonthCostProp { get; set; }

        public double FletePlataformaPropMonthCostProp { get; set; }

        public double GastoDesadunalPropMonthCostProp { get; set; }

        public double SeguroImportacionPropMonthCostProp { get; set; }

        public double TotCOGSPropMonthCostProp { get; set; }

        /// <summary>
        /// Like the Prop shares, VolumenCompra and COGS are not copied by Clone.
        /// </summary>
        public double VolumenCompra { get; set; }

        public double COGS { get; set; }

        /// <summary>
        /// Id of the line's document and key of its concept, the SAT keys of its product or
        /// service and of its unit, and the group of the report it is listed under. The queries
        /// of this program do not read them; a line built from its parts carries them.
        /// </summary>
        public int IdDocumentoComercial { get; set; }

        public int CveDocto { get; set; }

        public int IdClaveProdServicioSAT { get; set; }

        public int Id4ID5ClaveUnidadSAT { get; set; }

        public string KeyContextGroupLine { get; set; }

        /// <summary>
        /// Line of the document: the movement that every row of the line shares.
        /// </summary>
        public int NumberPartidaDocument => IdMovent;

        /// <summary>
        /// Date of the document line.
        /// </summary>
        public DateTime DocCommercialItemDateTime => Date;

        /// <summary>
        /// The line as its three parts: the document header, the item and the warehouse movement.
        /// </summary>
        public DocumentHeader DocumentHeader => new DocumentHeader { IdDocumentoComercial = IdDocumentoComercial, CveDocto = CveDocto, DocumentmModel = DocumentmModel, Serie = Serie, Folio = Folio, Date = Date, CodeCustumerProvider = CodeCustumerProvider, NameCustumerProvider = NameCustumerProvider };

        /// <summary>
        /// Like DocumentHeader and WarehouseMovement, this is a new object on every read, so
        /// setting its fields leaves the line unchanged. Passing the three objects to the
        /// constructor rebuilds a line with the same fields.
        /// </summary>
        public DocumentItem Item => new DocumentItem { ProductCode = ProductCode, ProductName = ProductName, Abbreviation = Abbreviation, IdClaveProdServicioSAT = IdClaveProdServicioSAT, Id4ID5ClaveUnidadSAT = Id4ID5ClaveUnidadSAT };

        /// <summary>
        /// Carries the amounts as they stand at the moment of reading, so after an in-place
        /// currency conversion it holds the converted values.
        /// </summary>
        public WarehouseMovement WarehouseMovement => new WarehouseMovement { IdMovent = IdMovent, KeyContextGroupLine = KeyContextGroupLine, DocumentDestination = DocumentDestination, Units = Units, UnitsPending = UnitsPending, UnitsDestination = UnitsDestination, Price = Price, Net = Net, Discounts = Discounts, Taxe = Taxe, Total = Total };

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field at its default; callers fill the properties afterwards.
        /// </summary>
        public MovementDetail()
        {
        }

        /// <summary>
        /// A new line put together from the fields of a document header, an item and a warehouse
        /// movement.
        /// </summary>
        public MovementDetail(DocumentHeader documentHeader, DocumentItem item, WarehouseMovement warehouseMovement)
        {
            // Each part must be non-null. Fields outside the three parts keep their defaults, such
            // as IdCurrency 0, ExchangeRate 0 and empty classifier texts.
            IdDocumentoComercial = documentHeader.IdDocumentoComercial;
            CveDocto = documentHeader.CveDocto;
            DocumentmModel = documentHeader.DocumentmModel;
            Serie = documentHeader.Serie;
            Folio = documentHeader.Folio;
            Date = documentHeader.Date;
            CodeCustumerProvider = documentHeader.CodeCustumerProvider;
            NameCustumerProvider = documentHeader.NameCustumerProvider;

            ProductCode = item.ProductCode;
            ProductName = item.ProductName;
            Abbreviation = item.Abbreviation;
            IdClaveProdServicioSAT = item.IdClaveProdServicioSAT;
            Id4ID5ClaveUnidadSAT = item.Id4ID5ClaveUnidadSAT;

            IdMovent = warehouseMovement.IdMovent;
            KeyContextGroupLine = warehouseMovement.KeyContextGroupLine;
            DocumentDestination = warehouseMovement.DocumentDestination;
            Units = warehouseMovement.Units;
            UnitsPending = warehouseMovement.UnitsPending;
            UnitsDestination = warehouseMovement.UnitsDestination;
            Price = warehouseMovement.Price;
            Net = warehouseMovement.Net;
            Discounts = warehouseMovement.Discounts;
            Taxe = warehouseMovement.Taxe;
            Total = warehouseMovement.Total;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Text of the property with the given name, or an empty text when the line has no such
        /// property or it holds null.
        /// </summary>
        public string ToString(string propertyName)
        {
            // Looks up a public instance property by its exact, case-sensitive name. For example,
            // with Folio 15, "Folio" gives "15" and "folio" gives an empty text. A null name
            // throws ArgumentNullException.
            return GetType().GetProperty(propertyName)?.GetValue(this)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Converts the amounts of this row in place. Each call multiplies again, so a row that is
        /// already converted must not go through it twice. For example, Net 100 with ExchangeRate
        /// 20 becomes 2000 on the first call and 40000 on a second.
        /// </summary>
        public void AjustInCurrencyIfRequire()
        {
            // Compares only the currency ids; when they are equal, the rate is ignored even if it
            // is not 1.
            if (RuntimeEnvironment.IdCurrencySystem == IdCurrency) return;


            // Zero and NaN would come out unchanged by the multiplication, so these checks only
            // skip calls that would not change anything.
            if (!double.IsNaN(Price) && Price != 0)
            {
                Price *= ExchangeRate;
            }

            if (!double.IsNaN(Net) && Net != 0)
            {
                Net *= ExchangeRate;
            }

            if (!double.IsNaN(Discounts) && Discounts != 0)
            {
                Discounts *= ExchangeRate;
            }

            if (!double.IsNaN(Taxe) && Taxe != 0)
            {
                Taxe *= ExchangeRate;
            }

            if (!double.IsNaN(Total) && Total != 0)
            {
                Total *= ExchangeRate;
            }
        }

        /// <summary>
        /// Devuelve un movimiento con los valores ajustados según la conversión.
        /// </summary>
        /// <param name="isRequireClone"></param>
        public MovementDetail GetMovementWithAjustCurrencyIfRequire(bool isRequireClone = true)
        {
            // With false, the caller's own row is changed and returned, just as
            // AjustInCurrencyIfRequire would change it. With true, only the copy changes, but
            // fields Clone does not copy come back at their defaults.
            var result = isRequireClone ? (MovementDetail)Clone() : this;

            // The copy is returned even when no conversion is needed, so the caller always gets a
            // separate object unless it asked for none.
            if (RuntimeEnvironment.IdCurrencySystem == IdCurrency) return result;


            // Applies the same steps as AjustInCurrencyIfRequire, reading the rate from the
            // result, which equals this row's rate.
            if (!double.IsNaN(result.Price) && result.Price != 0)
            {
                result.Price *= result.ExchangeRate;
            }

            if (!double.IsNaN(result.Net) && result.Net != 0)
            {
                result.Net *= result.ExchangeRate;
            }

            if (!double.IsNaN(result.Discounts) && result.Discounts != 0)
            {
                result.Discounts *= result.ExchangeRate;
            }

            if (!double.IsNaN(result.Taxe) && result.Taxe != 0)
            {
                result.Taxe *= result.ExchangeRate;
            }

            if (!double.IsNaN(result.Total) && result.Total != 0)
            {
                result.Total *= result.ExchangeRate;
            }

            return result;
        }

        /// <summary>
        /// Fills the classifier texts of a copy, or of this row when isRequireClone is false,
        /// following the same clone rule as the currency method.
        /// </summary>
        public MovementDetail GetMovementWithLoadValuesOfClassifiers(Classification classificationAgent, Classification classificationCustomer, Classification classificationProduct, bool isRequireClone = true)
        {
            var result = isRequireClone ? (MovementDetail)Clone() : this;

            result.LoadValuesOfClassifiersBy(
                classificationAgent: classificationAgent,
                classificationCustomer: classificationCustomer,
                classificationProduct: classificationProduct
                );

            return result;
        }

        /// <summary>
        /// Runs as an iterator, so nothing happens, and no exception is thrown, until the result is
        /// enumerated. It yields at most one row, and every row it yields is a copy, so the input
        /// rows stay unchanged. An empty group throws InvalidOperationException from Aggregate on
        /// the first MoveNext.
        /// </summary>
        public static IEnumerable<MovementDetail> SingularMovementProcess(IEnumerable<MovementDetail> groupIdMovement)
        {
            // Groups the rows by DocumentDestination. Each list keeps the rows in input order, so
            // the first row of a group is the first such row in the input.
            var groupByDestination = groupIdMovement.GroupBy(x => x.DocumentDestination).ToDictionary(x => x.Key, x => x.ToList());

            // Keeps the smaller key at each step, which picks the group with the lowest
            // destination. Dictionary keys are distinct, so no tie can occur.
            var firstGroupDestination =
                groupByDestination.Aggregate((previous, current) => previous.Key <= current.Key ? previous : current);

            MovementDetail movementClone = null;

            // Only the lowest destination group decides the result. Groups with higher keys are
            // ignored, except a destination 6 group when the lowest key is 4.
            switch (firstGroupDestination.Key)
            {
                #region 0 no afecta, se puede convertir en devilución (ya sea en remisión, o factura), es una conversión por lo tanto no importa el destino

                // Copies the first row. Models 3 and 4 pass through unchanged, models 5 and 6 are
                // negated, and any other model yields nothing.
                case 0:
                    // Obtenemos el primero del grupo de forma enumerable, aunque solo habrá un sólo elemento de producto
                    movementClone = (MovementDetail)firstGroupDestination.Value.First().Clone();

                    switch (movementClone.DocumentmModel)
                    {
                        case 3:
                        case 4:
                            yield return movementClone;
                            break;

                        // Negates Net, Discounts, Taxe, Total and Units but not Price. For
                        // example, Units 2 and Total 50 come out as -2 and -50.
                        case 5:
                        case 6:
                            // Se multiplican los productos de devolución por menos uno Para que en la factura de desglosé la suma final
                            movementClone.Net *= -1;
                            movementClone.Discounts *= -1;
                            movementClone.Taxe *= -1;
                            movementClone.Total *= -1;
                            movementClone.Units *= -1;

                            yield return movementClone;

                            break;
                        default:

                            break;
                    }
                    break;

                #endregion

                #region 4 Es factura, eso quiere decir que los que no afectan funcionará como despacho para producto que no se han surtido, los pendientes

                // If any rows have destination 6, the result is built from that group by the
                // proration helper. Otherwise a copy of the group's first row is yielded only when
                // that row has pending units.
                case 4:
                    List<MovementDetail> groupDestinationRealesFacturas;

                    // The out variable holds the destination 6 group; the destination 4 rows are
                    // not used in this branch.
                    if (groupByDestination.TryGetValue(6, out groupDestinationRealesFacturas))
                    {
                        //Ya son facturados desde el inicio, entonces se añaden todas las unidades, no existen pendientes
                        FacturaPrimeroLuegoDevolucionValidarUnitsPendingYAjutarSiRequire(groupDestinationRealesFacturas, ref movementClone);

                        yield return movementClone;
                    }
                    else
                    {
                        // Validar si existen productos sin movimiento pero con unidades pendientes
                        if (firstGroupDestination.Value[0].UnitsPending > 0)
                        {
                            // The copy keeps the first row's amounts and pending units. Only
                            // UnitsDestination is replaced, by the sum over every row of the
                            // destination 4 group.
                            movementClone = (MovementDetail)firstGroupDestination.Value[0].Clone();
                            movementClone.UnitsDestination = firstGroupDestination.Value.Sum(x => x.UnitsDestination);
                            yield return movementClone;
                        }
                    }

                    break;

                #endregion

                #region 5 El primer movimiento es el de salida de pedido

                // Yields an unchanged copy of the first row with destination 5.
                case 5:
                    yield return (MovementDetail)firstGroupDestination.Value[0].Clone();
                    // Los destinos que sigue no son tomados en cpunta
                    break;

                #endregion

                #region 6 El primer movimiento es el de devolucion venta

                // The lowest destination is 6, so the proration helper works on that group
                // directly.
                case 6:
                    FacturaPrimeroLuegoDevolucionValidarUnitsPendingYAjutarSiRequire(firstGroupDestination.Value, ref movementClone);
                    yield return movementClone;
                    break;

                #endregion

                // Any other lowest destination, for example 1, 2, 3 or a negative value, yields
                // nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// Changes the row in place, and only for model 3 rows with destination 4 from source
        /// system 205. Running it twice scales the row again.
        /// </summary>
        public void ImportsTransformMov()
        {
            if ((DocumentmModel == 3) && (DocumentDestination == 4) && (SourceSystem == 205))
            {
                // Scales each amount by the share of units not yet carried. For example, Units 10,
                // UnitsDestination 4 and Net 500 give a factor of 0.6 and a Net of 300. With Units
                // 0 the factor is 0, so the amounts become 0.
                Net = Net * (Units != 0 ? (Units - UnitsDestination) / Units : 0);
                Discounts = Discounts * (Units != 0 ? (Units - UnitsDestination) / Units : 0);
                Taxe = Taxe * (Units != 0 ? (Units - UnitsDestination) / Units : 0);
                Total = Total * (Units != 0 ? (Units - UnitsDestination) / Units : 0);
                // Units must change last, because the factors above read its old value. In the
                // example Units becomes 6; with Units 0 it becomes minus UnitsDestination.
                Units = Units - UnitsDestination;
            }
        }

        /// <summary>
        /// Runs the same lookup for agents, customers and products, and overwrites all eighteen
        /// classifier texts. ArrayOfClassifier is indexed 0 to 5, so when it is not null it must
        /// hold at least six entries. Its entries may be null.
        /// </summary>
        public void LoadValuesOfClassifiersBy(Classification classificationAgent, Classification classificationCustomer, Classification classificationProduct)
        {
            // Slot order matters: the id at index i is matched only against classifier entry i.
            int[] IDInArrayAgent = new[] { IdClassAgent1, IdClassAgent2, IdClassAgent3, IdClassAgent4, IdClassAgent5, IdClassAgent6 };
            var valuesClassAgent = new string[IDInArrayAgent.Length];


            // A null Classification, or one with no ArrayOfClassifier, empties the six agent texts
            // instead of keeping their old values.
            if (classificationAgent?.ArrayOfClassifier != null)
            {
                for (int i = 0; i < IDInArrayAgent.Length; i++)
                {
                    // Takes the Description of the first selected value whose Id equals the slot's
                    // id. A null entry, a missing list, no match or a null description all give an
                    // empty text.
                    valuesClassAgent[i] = classificationAgent.ArrayOfClassifier[i]?.ValuesSelect?.FirstOrDefault(x => x.Id == IDInArrayAgent[i])?.Description ?? string.Empty;


                    //Cuando el valor es null, quiere decir que no se alcanzó el cliente con el grupo [En Query, si el IDClassificationAAAAAA es 0]

                    if (string.IsNullOrEmpty(valuesClassAgent[i]))
                    {
                        // Only when the selected values give nothing, the not-selected values are
                        // searched the same way. So a slot gets a text when either list holds its
                        // id.
                        valuesClassAgent[i] = classificationAgent.ArrayOfClassifier[i]?.ValuesNotSelect?.FirstOrDefault(x => x.Id == IDInArrayAgent[i])?.Description ?? string.Empty;
                    }
                }
            }
            else
            {
                // Blanks every slot, so a row loaded earlier loses its agent texts.
                for (int i = 0; i < IDInArrayAgent.Length; i++)
                {
                    valuesClassAgent[i] = string.Empty;
                }
            }


            // Copies the six results to the properties in slot order, so the property numbered n
            // gets the array's index n - 1.
            ValueClassAgent1 = valuesClassAgent[0];
            ValueClassAgent2 = valuesClassAgent[1];
            ValueClassAgent3 = valuesClassAgent[2];
            ValueClassAgent4 = valuesClassAgent[3];
            ValueClassAgent5 = valuesClassAgent[4];
            ValueClassAgent6 = valuesClassAgent[5];



            // The customer block repeats the agent steps against the customer Classification.
            int[] IDInArrayCust = new[] { IdClassCust1, IdClassCust2, IdClassCust3, IdClassCust4, IdClassCust5, IdClassCust6 };
            var valuesClassCust = new string[IDInArrayCust.Length];


            if (classificationCustomer?.ArrayOfClassifier != null)
            {
                for (int i = 0; i < IDInArrayCust.Length; i++)
                {
                    valuesClassCust[i] = classificationCustomer.ArrayOfClassifier[i]?.ValuesSelect?.FirstOrDefault(x => x.Id == IDInArrayCust[i])?.Description ?? string.Empty;



                    //Cuando el valor es null, quiere decir que no se alcanzó el cliente con el grupo [En Query, si el IDClassificationAAAAAA es 0]

                    if (string.IsNullOrEmpty(valuesClassCust[i]))
                    {
                        valuesClassCust[i] = classificationCustomer.ArrayOfClassifier[i]?.ValuesNotSelect?.FirstOrDefault(x => x.Id == IDInArrayCust[i])?.Description ?? string.Empty;
                    }
                }
            }
            else
            {
                for (int i = 0; i < IDInArrayCust.Length; i++)
                {
                    valuesClassCust[i] = string.Empty;
                }
            }

            ValueClassCust1 = valuesClassCust[0];
            ValueClassCust2 = valuesClassCust[1];
            ValueClassCust3 = valuesClassCust[2];
            ValueClassCust4 = valuesClassCust[3];
            ValueClassCust5 = valuesClassCust[4];
            ValueClassCust6 = valuesClassCust[5];



            // The product block repeats the agent steps against the product Classification.
            int[] IDInArrayPro = new[] { IdClassPro1, IdClassPro2, IdClassPro3, IdClassPro4, IdClassPro5, IdClassPro6 };
            var valuesClassPro = new string[IDInArrayPro.Length];


            if (classificationProduct?.ArrayOfClassifier != null)
            {
                for (int i = 0; i < IDInArrayPro.Length; i++)
                {
                    valuesClassPro[i] = classificationProduct.ArrayOfClassifier[i]?.ValuesSelect?.FirstOrDefault(x => x.Id == IDInArrayPro[i])?.Description ?? string.Empty;



                    //Cuando el valor es null, quiere decir que no se alcanzó el cliente con el grupo [En Query, si el IDClassificationAAAAAA es 0]

                    if (string.IsNullOrEmpty(valuesClassPro[i]))
                    {
                        valuesClassPro[i] = classificationProduct.ArrayOfClassifier[i]?.ValuesNotSelect?.FirstOrDefault(x => x.Id == IDInArrayPro[i])?.Description ?? string.Empty;
                    }
                }
            }
            else
            {
                for (int i = 0; i < IDInArrayPro.Length; i++)
                {
                    valuesClassPro[i] = string.Empty;
                }
            }

            ValueClassPro1 = valuesClassPro[0];
            ValueClassPro2 = valuesClassPro[1];
            ValueClassPro3 = valuesClassPro[2];
            ValueClassPro4 = valuesClassPro[3];
            ValueClassPro5 = valuesClassPro[4];
            ValueClassPro6 = valuesClassPro[5];
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Overwrites the caller's variable with a new copy of the group's first row; the incoming
        /// value is not read. The group must hold at least one row.
        /// </summary>
        private static void FacturaPrimeroLuegoDevolucionValidarUnitsPendingYAjutarSiRequire(List<MovementDetail> groupDestination, ref MovementDetail movementClone)
        {
            // Obtenemos el primero del grupo de forma enumerable
            movementClone = (MovementDetail)groupDestination[0].Clone();
            // Sums UnitsDestination over the whole group, but UnitsPending and the amounts still
            // come from the first row alone.
            movementClone.UnitsDestination = groupDestination.Sum(x => x.UnitsDestination);

            // Carried units plus pending units become the new unit count.
            var totalUnits = movementClone.UnitsPending + movementClone.UnitsDestination;

            // For example, Units 10 with UnitsPending 0 and carried units of 1 and 3 give 4 / 10 =
            // 0.4, so a Net of 500 becomes 200. With Units 0 the factor is 0 and every amount
            // becomes 0.
            double percentajeProporcional = movementClone.Units != 0 ? totalUnits / movementClone.Units : 0;

            movementClone.Net *= percentajeProporcional;
            movementClone.Discounts *= percentajeProporcional;
            movementClone.Taxe *= percentajeProporcional;
            movementClone.Total *= percentajeProporcional;
            // Set after the factor is taken, because the factor reads the old Units.
            movementClone.Units = totalUnits;
        }

        #endregion
        /// <summary>
        /// Field by field copy; strings are shared, as they are immutable.
        /// </summary>
        public object Clone()
        {
            // Clone leaves out the report-only columns from Presentacion to NombreConcepto,
            // Collection, the import cost shares, VolumenCompra and COGS, so a copy has them at
            // their defaults.
            return new MovementDetail
            {
                IdProducto = IdProducto,
                ProductCode = ProductCode,
                ProductName = ProductName,
                ExistenceControl = ExistenceControl,
                TypeProducto = TypeProducto,
                Abbreviation = Abbreviation,
                IdCustumerProvider = IdCustumerProvider,
                CodeCustumerProvider = CodeCustumerProvider,
                NameCustumerProvider = NameCustumerProvider,
                IdAgent = IdAgent,
                CodeAgent = CodeAgent,
                NameAgent = NameAgent,
                Serie = Serie,
                Folio = Folio,
                Date = Date,
                DocumentmModel = DocumentmModel,
                IdMovent = IdMovent,
                IdWarehouse = IdWarehouse,
                IdMoventOnwe = IdMoventOnwe,
                Units = Units,
                HiddenUnits = HiddenUnits,
                UnitsPending = UnitsPending,
                UnitsDestination = UnitsDestination,
                DocumentDestination = DocumentDestination,
                SourceSystem = SourceSystem,
                Price = Price,
                Net = Net,
                Discounts = Discounts,
                Taxe = Taxe,
                Total = Total,
                LotNumber = LotNumber,
                ExpirationDate = ExpirationDate,
                Petition = Petition,
                CustumsNumber = CustumsNumber,
                Customs = Customs,
                PetitionDate = PetitionDate,
                KeySat = KeySat,
                NumberSerie = NumberSerie,
                Status = Status,
                IdCharacteristicValue1 = IdCharacteristicValue1,
                IdCharacteristicValue2 = IdCharacteristicValue2,
                IdCharacteristicValue3 = IdCharacteristicValue3,
                Characteristic1 = Characteristic1,
                Characteristic2 = Characteristic2,
                Characteristic3 = Characteristic3,
                IdCurrency = IdCurrency,
                ExchangeRate = ExchangeRate,
                ReferenceDoc = ReferenceDoc,
                ObservationsDoc = ObservationsDoc,
                ExtraTextDoc1 = ExtraTextDoc1,
                ExtraTextDoc2 = ExtraTextDoc2,
                ExtraTextDoc3 = ExtraTextDoc3,
                WarehouseMov = WarehouseMov,
                ReferenceMov = ReferenceMov,
                ObservationsMov = ObservationsMov,
                ExtraTextMov1 = ExtraTextMov1,
                ExtraTextMov2 = ExtraTextMov2,
                ExtraTextMov3 = ExtraTextMov3,

                IdClassPro1 = IdClassPro1,
                IdClassPro2 = IdClassPro2,
                IdClassPro3 = IdClassPro3,
                IdClassPro4 = IdClassPro4,
                IdClassPro5 = IdClassPro5,
                IdClassPro6 = IdClassPro6,

                IdClassCust1 = IdClassCust1,
                IdClassCust2 = IdClassCust2,
                IdClassCust3 = IdClassCust3,
                IdClassCust4 = IdClassCust4,
                IdClassCust5 = IdClassCust5,
                IdClassCust6 = IdClassCust6,

                IdClassAgent1 = IdClassAgent1,
                IdClassAgent2 = IdClassAgent2,
                IdClassAgent3 = IdClassAgent3,
                IdClassAgent4 = IdClassAgent4,
                IdClassAgent5 = IdClassAgent5,
                IdClassAgent6 = IdClassAgent6,

                ValueClassPro1 = ValueClassPro1,
                ValueClassPro2 = ValueClassPro2,
                ValueClassPro3 = ValueClassPro3,
                ValueClassPro4 = ValueClassPro4,
                ValueClassPro5 = ValueClassPro5,
                ValueClassPro6 = ValueClassPro6,

                ValueClassCust1 = ValueClassCust1,
                ValueClassCust2 = ValueClassCust2,
                ValueClassCust3 = ValueClassCust3,
                ValueClassCust4 = ValueClassCust4,
                ValueClassCust5 = ValueClassCust5,
                ValueClassCust6 = ValueClassCust6,

                ValueClassAgent1 = ValueClassAgent1,
                ValueClassAgent2 = ValueClassAgent2,
                ValueClassAgent3 = ValueClassAgent3,
                ValueClassAgent4 = ValueClassAgent4,
                ValueClassAgent5 = ValueClassAgent5,
                ValueClassAgent6 = ValueClassAgent6,

                IdDocumentoComercial = IdDocumentoComercial,
                CveDocto = CveDocto,
                IdClaveProdServicioSAT = IdClaveProdServicioSAT,
                Id4ID5ClaveUnidadSAT = Id4ID5ClaveUnidadSAT,
                KeyContextGroupLine = KeyContextGroupLine,
            };
        }
    }

}
