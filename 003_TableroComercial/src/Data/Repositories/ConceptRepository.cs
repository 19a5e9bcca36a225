/*
 * Reads concept rows from the admConceptos table and hands them back as Search or SelectItem lists
 * for pickers and report filters. Each public method writes its query text into the inherited sql
 * field, takes a connection from GetConnection and maps the AdmConcepto rows through a converter.
 * When anything throws, it logs the query and the message through json.GuardarError and returns an
 * empty result. The methods differ only in which document-model ids, status and origin they filter
 * by. ToIdList reduces comma-separated input to plain integers before that input is placed into an
 * in (...) list.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Converters;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;

#endregion

namespace Tablero_Comercial.Data.Repositories
{
    /// <summary>
    /// Clase que implementa la interface IConceptRepository
    /// </summary>
    internal class ConceptRepository : RepositoryBase, IConceptRepository
    {
        #region IConceptRepository

        /// <summary>
        /// Consulta los conceptos que pertenecen a los modelos mandados como parámetro.
        /// </summary>
        /// <param name="documentModel">Documento de donde vienen los conceptos.</param>
        /// <returns>Una lista con los conceptos del modelo mandado como parámetro.</returns>
        public Task<IEnumerable<Search>> GetConceptsByDocumentModel(DocumentModel documentModel)
        {

            // The enum's numeric value is placed as the only id in the in list; for a value of 3
            // the clause reads in (3).
            sql = string.Format(
                @"select CIDCONCEPTODOCUMENTO, CCODIGOCONCEPTO, CNOMBRECONCEPTO, CIDDOCUMENTODE 
                    from admConceptos 
                    where CSISTORIG = 205
                    and CIDDOCUMENTODE in ({0})",
                (int)documentModel);

            SqlConnection connection = GetConnection();

            try
            {
                // Select is deferred, so ToSearch runs when the caller enumerates the result,
                // after this try block has already been left.
                return Task.FromResult(GetEnumerableFromList<AdmConcepto>(sql, connection).Select(x => x.ToSearch()));
            }
            catch (Exception ex)
            {
                // The query text is logged first and the method label with the exception message
                // second, so the two entries together show what failed.
                json.GuardarError(sql);
                json.GuardarError("GetConceptsByModel\n" + ex.Message);
            }

            // Reached only when the query threw; callers get an empty sequence, not null, from
            // this path.
            return Task.FromResult(new List<Search>().AsEnumerable());
        }

        /// <summary>
        /// Consulta los concepto que pertenecen al modelo mandado como parámetro
        /// </summary>
        /// <param name="model">Documento del cual obtendremos los conceptos</param>
        /// <returns>Una lista de los conceptos del modelo</returns>
        public Task<List<SelectItem>> GetConceptsByModel(ModelDocument model)
        {
            List<SelectItem> items = new List<SelectItem>();

            // model.Value goes through ToIdList, so a value such as "3, 4" becomes in (3,4) and
            // any part that is not an integer is dropped.
            sql = @"select CIDCONCEPTODOCUMENTO, CCODIGOCONCEPTO, CNOMBRECONCEPTO, CIDDOCUMENTODE 
                    from admConceptos 
                    where CSISTORIG = 205
                    and CIDDOCUMENTODE in (" + ToIdList(model.Value) + ")";

            SqlConnection connection = GetConnection();

            try
            {
                // An exception here leaves items as the empty list created above.
                items = GetList<AdmConcepto>(sql, connection).ConvertAll(x => x.ToDomain());
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetConceptsByModel\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        /// <summary>
        /// Consulta los concepto para los reportes de ventas e inventarios
        /// </summary>
        public Task<List<Search>> GetConceptsList(TypeReport model)
        {
            List<Search> items = new List<Search>();

            sql = @"select CIDCONCEPTODOCUMENTO, CCODIGOCONCEPTO, CNOMBRECONCEPTO, CIDDOCUMENTODE 
                    from admConceptos 
                    where CSISTORIG = 205
                    and CIDDOCUMENTODE in (" + (model == TypeReport.DocumentSell ? "3,4" : "19") + @")
                    order by CNOMBRECONCEPTO";

            SqlConnection connection = GetConnection();

            try
            {
                items = GetList<AdmConcepto>(sql, connection).ConvertAll(x => x.ToSearch());
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetConceptsList\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        /// <summary>
        /// Obtiene una lista con los conceptos para el reporte de ventas del día
        /// </summary>
        public Task<List<Search>> GetConceptsSalesDay()
        {
            List<Search> items = new List<Search>();

            // Unlike the other queries this one does not filter on CSISTORIG; it keeps only rows
            // with CESTATUS = 1 whose model id is 4 or 5.
            sql = @"select CIDCONCEPTODOCUMENTO, CCODIGOCONCEPTO, CNOMBRECONCEPTO, CIDDOCUMENTODE 
                    from admConceptos 
                    where CIDDOCUMENTODE in (4,5) and CESTATUS = 1
                    order by CNOMBRECONCEPTO";

            SqlConnection connection = GetConnection();

            try
            {
                items = GetList<AdmConcepto>(sql, connection).ConvertAll(x => x.ToSearch());
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetConceptsList\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        /// <summary>
        /// Consulta los conceptos que pueden tener los documentos de cobranza
        /// </summary>
        /// <param name="doc">Documento al cual se le buscarán sus conceptos</param>
        public Task<List<SelectItem>> GetConceptsCollection(DocCredito doc)
        {
            List<SelectItem> items = new List<SelectItem>();

            // The subquery limits concepts to document models with CNATURALEZA = 0 and CUSACLIENTE
            // = 1, and whatever text doc.ToFriendlyString returns is inserted unchanged as the
            // CDOCTOACREDITO list.
            sql = @"select CIDCONCEPTODOCUMENTO, CCODIGOCONCEPTO, CNOMBRECONCEPTO, CIDDOCUMENTODE  
                    from admConceptos 
                    where CESTATUS = 1 and CSISTORIG = 205
                    and CIDDOCUMENTODE in (select CIDDOCUMENTODE from admDocumentosModelo 
                        where CNATURALEZA = 0 and CUSACLIENTE = 1)
                    and CDOCTOACREDITO in (" + doc.ToFriendlyString() + @") ";

            SqlConnection connection = GetConnection();

            try
            {
                items = GetList<AdmConcepto>(sql, connection).ConvertAll(x => x.ToDomain());
            }
            catch (Exception ex)
            {
                json.GuardarError(sql);
                json.GuardarError("GetConceptsCollection\n" + ex.Message);
            }

            return Task.FromResult(items);
        }

        #endregion IConceptRepository

        /// <summary>
        /// Converts value to text with the invariant culture, splits it on commas, trims and parses
        /// each part as an integer, then joins the parsed ones back with commas; " 3, x,-5 " gives
        /// "3,-5". When nothing parses, including a null value that converts to empty text, the
        /// result is empty, the in () clause that receives it cannot run, and the caller ends in
        /// its catch block.
        /// </summary>
        private static string ToIdList(object value)
        {
            return string.Join(",", Convert.ToString(value, CultureInfo.InvariantCulture)
                .Split(',')
                .Select(x => int.TryParse(x.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) ? (int?)id : null)
                .Where(x => x.HasValue)
                .Select(x => x.Value));
        }
    }
}
