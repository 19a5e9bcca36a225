/*
 * Reads sales movement data from the Comercial tables and turns each row into a domain object.
 * GetMovementsByIdDocument, GetMovementsCharacteristic and GetMovementsLayers each run one
 * formatted query for a single document or movement through the RepositoryBase helpers.
 * GetMovements and GetSalesClientsWithUserConfig share GetSalesMovements, which builds a
 * parameterized query, runs it directly and returns flat lines that the two callers group into
 * headers. PlusColumns lets the caller switch optional text columns on without changing the shape
 * of the result. Errors caught in each try block are logged as query text plus message through
 * json.GuardarError, and the method falls back to an empty result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Querys;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Database.Comercial;
using Tablero_Comercial.Entities.Domain;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

namespace Tablero_Comercial.Data.Repositories
{
    class MovementRepository : RepositoryBase, IMovementRepository
    {
        /// <summary>
        /// Loads the lines of one document with product, unit abbreviation and summed discounts,
        /// limited to the warehouses allowed for the given level. The work is synchronous and the
        /// list is only wrapped in a completed task; on a caught error the list stays empty.
        /// </summary>
        public Task<List<Movement>> GetMovementsByIdDocument(int id, List<ClassificationValue>[] ClassificationProduct, int nivel)
        {
            // An empty string adds no condition to the where clause; when classifications are
            // given, AuxiliaryQuery builds a condition on the product alias p that is placed right
            // after the document filter.
            string Classification = "";
            if (ClassificationProduct != null)
                Classification = AuxiliaryQuery.GenerateClassification(ClassificationProduct, "p");

            List<Movement> list = new List<Movement>();

            // The self join m2 finds movements owned by m. For a product whose CTIPOPRODUCTO is
            // not 2 the movement's own specific cost is kept; for type 2 the costs of its owned
            // movements are summed, e.g. two owned movements costing 10 and 15 give 25. The group
            // by makes the sum possible and also folds back the extra rows the left join adds.
            sql = string.Format(@"select m.CIDMOVIMIENTO, p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CTIPOPRODUCTO,
                    m.CUNIDADES, m.CNETO, (m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3) CDESCUENTO,
                    iif(p.CTIPOPRODUCTO <> 2, m.CCOSTOESPECIFICO, sum(m2.CCOSTOESPECIFICO)) CCOSTOESPECIFICO, 
                    m.CIDDOCUMENTODE, m.CAFECTAEXISTENCIA, m.CMOVTOOCULTO, m.CUNIDADESPENDIENTES, um.CABREVIATURA
                    from admMovimientos m 
                    inner join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                    left join admMovimientos m2 on m.CIDMOVIMIENTO = m2.CIDMOVTOOWNER
                    left join admUnidadesMedidaPeso um on m.CIDUNIDAD = um.CIDUNIDAD
                    where m.CIDDOCUMENTO = {0} {1}
                    AND m.CIDALMACEN IN ({2})
                    group by m.CIDMOVIMIENTO, p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO,
                    m.CUNIDADES, m.CNETO, m.CDESCUENTO1, m.CDESCUENTO2, m.CDESCUENTO3, p.CTIPOPRODUCTO,
                    m.CCOSTOESPECIFICO, m.CIDDOCUMENTODE, m.CAFECTAEXISTENCIA, m.CMOVTOOCULTO, 
                    m.CUNIDADESPENDIENTES, um.CABREVIATURA"
                    , id, 
                    Classification, 
                    AuxiliaryQuery.GeneratePermissionsWarehouse(nivel));

            var conn = GetConnection();

            try
            {
                list = GetList<AdmMovimiento>(sql, conn).ConvertAll(x => x.ToDocumentDetail());
            }
            catch (Exception ex)
            {
                // The statement held in the shared sql field is logged before the method name and
                // message, so the log shows which query failed.
                json.GuardarError(sql);
                json.GuardarError("GetMovementsByIdDocument\n" + ex.Message);
            }

            return Task.FromResult(list);
        }

        /// <summary>
        /// Returns the movements owned by idMovement that sit in the given warehouse, each with up
        /// to three characteristic values of its product.
        /// </summary>
        public IEnumerable<MovementCharacteristic> GetMovementsCharacteristic(int idMovement, int IdWarehouses, CancellationToken cancellationToken)
        {
            // A product without details or a missing characteristic value yields id 0 and an empty
            // name rather than null, so these columns are never null in the rows.
            string query = string.Format(@"select m.CIDMOVIMIENTO, m.CIDMOVTOOWNER, mo.CUNIDADES,
                    ISNULL(pd.CIDVALORCARACTERISTICA1,0) CIDVALORCARACTERISTICA1, 
                    ISNULL(pd.CIDVALORCARACTERISTICA2,0) CIDVALORCARACTERISTICA2, 
                    ISNULL(pd.CIDVALORCARACTERISTICA3,0) CIDVALORCARACTERISTICA3,
                    ISNULL(c1.CNEMOCARACTERISTICA,'') Caracteristica1,
                    ISNULL(c2.CNEMOCARACTERISTICA,'') Caracteristica2,
                    ISNULL(c3.CNEMOCARACTERISTICA,'') Caracteristica3
                    from admMovimientos m
                    inner join admMovimientos mo on m.CIDMOVIMIENTO = mo.CIDMOVTOOWNER
                    left join admProductosDetalles pd on mo.CIDPRODUCTO = pd.CIDPRODUCTO
                    left join admCaracteristicasValores c1 on pd.CIDVALORCARACTERISTICA1 = c1.CIDVALORCARACTERISTICA
                    left join admCaracteristicasValores c2 on pd.CIDVALORCARACTERISTICA2 = c2.CIDVALORCARACTERISTICA
                    left join admCaracteristicasValores c3 on pd.CIDVALORCARACTERISTICA3 = c3.CIDVALORCARACTERISTICA
                    where m.CIDMOVIMIENTO = {0} and mo.CIDALMACEN = {1}"
                    , idMovement, IdWarehouses);

            var conn = GetConnection();

            try
            {
                return GetEnumerableFromList<MovimientoCaracteristicas>(query, conn, cancellationToken)?.Select(x => x.ToDomain()) ?? new List<MovementCharacteristic>();
            }
            catch (Exception ex)
            {
                json.GuardarError(query);
                json.GuardarError("GetMovementsCharacteristic\n" + ex.Message);
            }
            return new List<MovementCharacteristic>();
        }

        /// <summary>
        /// Returns the lot, expiry, customs and serial data tied to one movement.
        /// </summary>
        public IEnumerable<MovementLayer> GetMovementsLayers(int idMovement, CancellationToken cancellationToken)
        {
            // For each field the serial number row wins over the product layer row, and '' is used
            // when neither has it; CNUMEROSERIE comes only from the serial table. Both joins are
            // left joins from the movement, so a movement with no layer or serial still gives one
            // row, while one with two layers and three serials gives six rows.
            string query = string.Format(@"select m.CIDMOVIMIENTO, ISNULL(n.CNUMEROLOTE,ISNULL(c.CNUMEROLOTE,'')) CNUMEROLOTE, 
                    ISNULL(n.CFECHACADUCIDAD,ISNULL(c.CFECHACADUCIDAD,'')) CFECHACADUCIDAD,
                    ISNULL(n.CNUMEROSERIE,'') CNUMEROSERIE, ISNULL(n.CPEDIMENTO,ISNULL(c.CPEDIMENTO,'')) CPEDIMENTO, 
                    ISNULL(n.CFECHAPEDIMENTO,ISNULL(c.CFECHAPEDIMENTO,'')) CFECHAPEDIMENTO,
                    ISNULL(n.CNUMADUANA,ISNULL(c.CNUMADUANA,'')) CNUMADUANA, ISNULL(n.CADUANA, ISNULL(c.CADUANA,'')) CADUANA, 
                    ISNULL(n.CCLAVESAT, ISNULL(c.CCLAVESAT,'')) CCLAVESAT,
                    ISNULL(n.CTIPOCAMBIO, ISNULL(c.CTIPOCAMBIO,'')) CTIPOCAMBIO
                    from admMovimientos m
                    left join admMovimientosCapas mc on m.CIDMOVIMIENTO = mc.CIDMOVIMIENTO
                    left join admCapasProducto c on mc.CIDCAPA = c.CIDCAPA
                    left join admMovimientosSerie ms on m.CIDMOVIMIENTO = ms.CIDMOVIMIENTO
                    left join admNumerosSerie n on ms.CIDSERIE = n.CIDSERIE
                    where m.CIDMOVIMIENTO = {0}", idMovement);

            var conn = GetConnection();

            try
            {
                return GetEnumerableFromList<MovimientoCapas>(query, conn, cancellationToken)?.Select(x => x.ToDomain()) ?? new List<MovementLayer>();
            }
            catch (Exception ex)
            {
                json.GuardarError(query);
                json.GuardarError("GetMovementsLayers\n" + ex.Message);
            }
            return new List<MovementLayer>();
        }

        /// <summary>
        /// Extra document columns by the Id of the checked item: 1 reference, 2 observation, 3 to 5
        /// extra texts. Each pair is the column and the alias MovimientoDetalle reads.
        /// </summary>
        private static readonly string[][] DocumentPlusColumns =
        {
            new[] { "d.CREFERENCIA", "RefeDoc" }, new[] { "d.COBSERVACIONES", "ObseDoc" }, new[] { "d.CTEXTOEXTRA1", "TextDoc1" },
            new[] { "d.CTEXTOEXTRA2", "TextDoc2" }, new[] { "d.CTEXTOEXTRA3", "TextDoc3" }
        };

        /// <summary>
        /// Extra movement columns: 1 warehouse, 2 reference, 3 observation, 4 to 6 extra texts.
        /// </summary>
        private static readonly string[][] MovementPlusColumns =
        {
            new[] { "al.CNOMBREALMACEN", "CNOMBREALMACEN" }, new[] { "m.CREFERENCIA", "RefeMov" }, new[] { "m.COBSERVAMOV", "ObseMov" },
            new[] { "m.CTEXTOEXTRA1", "TextMov1" }, new[] { "m.CTEXTOEXTRA2", "TextMov2" }, new[] { "m.CTEXTOEXTRA3", "TextMov3" }
        };

        /// <summary>
        /// A column whose item is not checked is selected as an empty text under the same alias.
        /// </summary>
        private static string PlusColumns(string[][] columns, List<SelectItem> checkedItems)
        {
            // Item Ids are 1-based and matched to the column position, so for DocumentPlusColumns
            // with only Id 2 checked the result is "'' RefeDoc, d.COBSERVACIONES ObseDoc, ''
            // TextDoc1, '' TextDoc2, '' TextDoc3". Ids without a column are ignored, and a null
            // list gives all empty texts, so the column set stays fixed.
            return string.Join(", ", columns.Select((column, index) =>
                (checkedItems != null && checkedItems.Any(x => x.Id == index + 1) ? column[0] : "''") + " " + column[1]));
        }

        /// <summary>
        /// Returns the sales lines in the date range for any customer, one header per document.
        /// </summary>
        public async Task<List<HeaderEnumerable<MovementDetail>>> GetMovements(DateTime initialDate, DateTime finalDate, List<SelectItem> listOfDocumentPlusChecked, List<SelectItem> listOfMovementPlusChecked, IEnumerable<Search> warehouseSelections, CancellationToken cancellationToken)
        {
            // string.Empty makes the @Cliente test true for every row. GroupBy keeps groups in the
            // order their first line appears, so the date, document, movement order also orders
            // the documents, and x.First() is the first movement of each.
            var list = await GetSalesMovements(initialDate, finalDate, string.Empty, listOfDocumentPlusChecked, listOfMovementPlusChecked, warehouseSelections, "d.CFECHA, d.CIDDOCUMENTO, m.CIDMOVIMIENTO", "GetMovements", cancellationToken);

            // MovementDetail carries no document id, so a document is told apart by its model,
            // serie, folio, customer and date.
            return list.GroupBy(x => new { x.DocumentmModel, x.Serie, x.Folio, x.IdCustumerProvider, x.Date })
                .Select(x => new HeaderEnumerable<MovementDetail>(x.First(), x.ToList())).ToList();
        }

        /// <summary>
        /// Returns the sales lines of one customer code, or of all customers when the code is
        /// empty, with one header per customer.
        /// </summary>
        public async Task<List<HeaderEnumerable<MovementDetail>>> GetSalesClientsWithUserConfig(DateTime initialDate, DateTime finalDate, string customerCode, List<SelectItem> listOfDocumentPlusChecked, List<SelectItem> listOfMovementPlusChecked, TimeSpan difference, IEnumerable<Search> warehouseSelections, CancellationToken cancellationToken)
        {
            // Both bounds are shifted by the same difference before GetSalesMovements drops their
            // time part, so the shift can move a bound across midnight, e.g. 20:00 plus 6 hours
            // lands on the next day.
            var list = await GetSalesMovements(initialDate + difference, finalDate + difference, customerCode, listOfDocumentPlusChecked, listOfMovementPlusChecked, warehouseSelections, "c.CCODIGOCLIENTE, d.CFECHA, m.CIDMOVIMIENTO", "GetSalesClientsWithUserConfig", cancellationToken);

            // The customer id is the only key, so all of a customer's documents fall in one
            // header, whose first line is that customer's earliest movement because the query
            // orders by customer code, date and movement.
            return list.GroupBy(x => x.IdCustumerProvider)
                .Select(x => new HeaderEnumerable<MovementDetail>(x.First(), x.ToList())).ToList();
        }

        /// <summary>
        /// Sales documents (models 3 to 6) of Comercial, not cancelled, in the date range, on the
        /// same tables and columns as DocumentRepository.GetDocumentSells. Values go as parameters.
        /// </summary>
        private async Task<List<MovementDetail>> GetSalesMovements(DateTime initialDate, DateTime finalDate, string customerCode, List<SelectItem> listOfDocumentPlusChecked, List<SelectItem> listOfMovementPlusChecked, IEnumerable<Search> warehouseSelections, string order, string name, CancellationToken cancellationToken)
        {
            // Stays empty if the query fails or the mapper returns null.
            var list = new List<MovementDetail>();
            // Ids of the chosen warehouses; a null or empty selection means none were chosen.
            var warehouses = warehouseSelections?.Select(x => x.Id).ToList() ?? new List<int>();

            // Only the optional columns, the warehouse placeholder list and the order text are
            // built into the SQL; dates, customer code and warehouse ids are bound below. With
            // warehouse ids 4 and 7 the filter reads in (@Almacen0,@Almacen1); with none it uses
            // the list AuxiliaryQuery builds for RuntimeEnvironment.LevelUser. Rows with product
            // id 0 are excluded.
            string query = $@"select c.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, c.CRAZONSOCIAL,
                    a.CIDAGENTE, a.CCODIGOAGENTE, a.CNOMBREAGENTE,
                    p.CIDPRODUCTO, p.CCODIGOPRODUCTO, p.CNOMBREPRODUCTO, p.CCONTROLEXISTENCIA, p.CTIPOPRODUCTO,
                    u.CABREVIATURA, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, d.CIDDOCUMENTODE, m.CIDDOCUMENTO, m.CIDMOVIMIENTO,
                    m.CUNIDADES, m.CUNIDADESPENDIENTES, m.CPRECIOCAPTURADO CPRECIO, m.CNETO,
                    (m.CDESCUENTO1 + m.CDESCUENTO2 + m.CDESCUENTO3) Descuento, (m.CIMPUESTO1 + m.CIMPUESTO2) Impuesto,
                    m.CTOTAL, d.CIDMONEDA, d.CTIPOCAMBIO, m.CIDALMACEN,
                    {PlusColumns(DocumentPlusColumns, listOfDocumentPlusChecked)},
                    {PlusColumns(MovementPlusColumns, listOfMovementPlusChecked)}
                    from admMovimientos m
                    inner join admDocumentos d on m.CIDDOCUMENTO = d.CIDDOCUMENTO and d.CSISTORIG = 205
                    inner join admAlmacenes al on m.CIDALMACEN = al.CIDALMACEN
                    inner join admProductos p on m.CIDPRODUCTO = p.CIDPRODUCTO
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    inner join admAgentes a on d.CIDAGENTE = a.CIDAGENTE
                    left join admUnidadesMedidaPeso u on p.CIDUNIDADBASE = u.CIDUNIDAD
                    where d.CIDDOCUMENTODE in (3,4,5,6) and d.CCANCELADO = 0
                    and d.CFECHA >= @FechaIni and d.CFECHA <= @FechaFin
                    and (@Cliente = '' or c.CCODIGOCLIENTE = @Cliente)
                    and m.CIDALMACEN in ({(warehouses.Count > 0 ? string.Join(",", warehouses.Select((x, i) => "@Almacen" + i)) : AuxiliaryQuery.GeneratePermissionsWarehouse(RuntimeEnvironment.LevelUser))})
                    and p.CIDPRODUCTO <> 0
                    order by {order}";

            try
            {
                using (var conn = GetConnection())
                using (var cmd = new SqlCommand(query, conn))
                {
                    // Zero removes the command time limit, so a long range is not cut off by the
                    // default timeout.
                    cmd.CommandTimeout = 0;
                    // Both bounds lose their time part, so the range runs from midnight of the
                    // first day to midnight of the last.
                    cmd.Parameters.AddWithValue("@FechaIni", initialDate.Date);
                    cmd.Parameters.AddWithValue("@FechaFin", finalDate.Date);
                    // A null code is sent as an empty string, which the @Cliente = '' test treats
                    // as no customer filter.
                    cmd.Parameters.AddWithValue("@Cliente", customerCode ?? string.Empty);
                    // Names come from the same index as in the query text, so @Almacen0 receives
                    // the first selected id, @Almacen1 the second, and so on.
                    for (int i = 0; i < warehouses.Count; i++)
                        cmd.Parameters.AddWithValue("@Almacen" + i, warehouses[i]);

                    // The connection is opened here because the command runs directly instead of
                    // through a RepositoryBase helper; the using blocks dispose the reader,
                    // command and connection on exit.
                    await conn.OpenAsync(cancellationToken);
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken))
                        list = (await reader.MapToList<MovimientoDetalle>(cancellationToken))?.ConvertAll(x => x.ToDomian()) ?? list;
                }
            }
            catch (Exception ex)
            {
                json.GuardarError(query);
                json.GuardarError(name + "\n" + ex.Message);
            }

            return list;
        }
    }
}
