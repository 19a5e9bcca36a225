using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Collections.Generic;

using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Database;

namespace Tablero_Comercial.Data.Repositories
{
    class DocumentDetailRepository : RepositoryBase, IDocumentDetailRepository
    {
        /// <summary>
        /// Loads the full header of one document together with its concept code and name and its
        /// client code; the document's own CRAZONSOCIAL is aliased RazonSocialDoc.
        /// </summary>
        public async Task<DocumentComercial> GetDocumentById(int id)
        {
            DocumentComercial document = new DocumentComercial();

            // Concept and client are inner joins, so a document whose concept or client row is
            // missing yields no row. UnidadesMov sums the document's movement units and is NULL
            // when the document has no movements. The two left joins look for a document (dd) or a
            // movement (mg) that points back at this one with CIDDOCUMENTODE = 4. ISNULL turns a
            // missing match into 0, so DocDestino and MovFacG read 4 when such a record exists and
            // 0 otherwise.
            sql=string.Format(@"select d.CIDDOCUMENTO, d.CIDDOCUMENTODE, d.CIDCONCEPTODOCUMENTO, con.CCODIGOCONCEPTO, con.CNOMBRECONCEPTO, d.CSERIEDOCUMENTO, d.CFOLIO, d.CFECHA, 
                    d.CIDCLIENTEPROVEEDOR, c.CCODIGOCLIENTE, d.CRAZONSOCIAL RazonSocialDoc, d.CRFC, d.CIDAGENTE, d.CFECHAVENCIMIENTO,  
                    d.CFECHAPRONTOPAGO, d.CFECHAENTREGARECEPCION, d.CFECHAULTIMOINTERES, d.CIDMONEDA, d.CTIPOCAMBIO, 
                    d.CREFERENCIA, d.COBSERVACIONES, d.CNATURALEZA, d.CIDDOCUMENTOORIGEN, d.CPLANTILLA, d.CUSACLIENTE, 
                    d.CUSAPROVEEDOR, d.CAFECTADO, d.CIMPRESO, d.CCANCELADO, d.CDEVUELTO, d.CIDPREPOLIZA, d.CIDPREPOLIZACANCELACION,
                    d.CESTADOCONTABLE, d.CNETO, d.CIMPUESTO1, d.CIMPUESTO2, d.CIMPUESTO3, d.CRETENCION1, d.CRETENCION2, 
                    d.CDESCUENTOMOV, d.CDESCUENTODOC1, d.CDESCUENTODOC2, d.CGASTO1, d.CGASTO2, d.CGASTO3, d.CTOTAL, d.CPENDIENTE, 
                    d.CTOTALUNIDADES, d.CDESCUENTOPRONTOPAGO, d.CPORCENTAJEIMPUESTO1, d.CPORCENTAJEIMPUESTO2, d.CPORCENTAJEIMPUESTO3, 
                    d.CPORCENTAJERETENCION1, d.CPORCENTAJERETENCION2, d.CPORCENTAJEINTERES, d.CTEXTOEXTRA1, d.CTEXTOEXTRA2, 
                    d.CTEXTOEXTRA3, d.CFECHAEXTRA, d.CIMPORTEEXTRA1, d.CIMPORTEEXTRA2, d.CIMPORTEEXTRA3, d.CIMPORTEEXTRA4, 
                    d.CDESTINATARIO, d.CNUMEROGUIA, d.CMENSAJERIA, d.CCUENTAMENSAJERIA, d.CNUMEROCAJAS, d.CPESO, d.CBANOBSERVACIONES, 
                    d.CBANDATOSENVIO, d.CBANCONDICIONESCREDITO, d.CBANGASTOS, d.CUNIDADESPENDIENTES, d.CTIMESTAMP, d.CIMPCHEQPAQ, 
                    d.CSISTORIG, d.CIDMONEDCA, d.CTIPOCAMCA, d.CESCFD, d.CTIENECFD, d.CLUGAREXPE, d.CMETODOPAG, d.CNUMPARCIA, 
                    d.CCANTPARCI, d.CCONDIPAGO, d.CNUMCTAPAG, d.CGUIDDOCUMENTO, d.CUSUARIO, d.CIDPROYECTO, d.CIDCUENTA, 
                    d.CTRANSACTIONID, d.CIDCOPIADE, d.CVERESQUE, 
                    (select sum(m.cunidades) from admMovimientos m where m.CIDDOCUMENTO = d.CIDDOCUMENTO) UnidadesMov,
                    ISNULL(dd.CIDDOCUMENTODE,0) DocDestino, ISNULL(mg.CIDDOCUMENTODE,0) MovFacG
                    from admDocumentos d
                    inner join admConceptos con on d.CIDCONCEPTODOCUMENTO = con.CIDCONCEPTODOCUMENTO
                    inner join admClientes c on d.CIDCLIENTEPROVEEDOR = c.CIDCLIENTEPROVEEDOR
                    left join admDocumentos dd on d.CIDDOCUMENTO = dd.CIDDOCUMENTOORIGEN and dd.CIDDOCUMENTODE = 4
                    left join admMovimientos mg on d.CIDDOCUMENTO = mg.CIDMOVTOORIGEN and mg.CIDDOCUMENTODE = 4
                    where d.CIDDOCUMENTO = {0}", id);

            SqlConnection conn = GetConnection();

            try
            {
                document=Get<AdmDocumento>(sql, conn).ToDocumentComercial();
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentById\n" + e.Message);
            }

            // Task.FromResult wraps a value computed synchronously, so the await completes at once
            // and the database work is not asynchronous.
            return await Task.FromResult(document);
        }

        /// <summary>
        /// Follows this document's CIDDOCUMENTOORIGEN one step back. The list is empty when the id
        /// is unknown, when the origin value matches no document, or when the query fails.
        /// </summary>
        public async Task<List<DocumentComercial>> GetDocumentOriginById(int id)
        {
            List<DocumentComercial> documentcomercial = new List<DocumentComercial>();

            sql = string.Format(@"select d.CIDDOCUMENTO, c.CNOMBRECONCEPTO, d.CFECHA, d.CSERIEDOCUMENTO, d.CFOLIO, d.CTOTAL
                    from admDocumentos d
                    inner join admConceptos c on d.CIDCONCEPTODOCUMENTO = c.CIDCONCEPTODOCUMENTO
                    where CIDDOCUMENTO = (select CIDDOCUMENTOORIGEN from admDocumentos where CIDDOCUMENTO = {0})", id);

            SqlConnection conn = GetConnection();

            try
            {
                List<AdmDocumento> admDocument = GetList<AdmDocumento>(sql, conn);

                // If GetList returns null, this check keeps the empty list created above instead
                // of calling ConvertAll on null.
                if(admDocument!=null)
                {
                    documentcomercial = admDocument.ConvertAll(x => x.ToTransformation());

                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentOriginById\n" + e.Message);
            }

            return await Task.FromResult(documentcomercial);
        }

        /// <summary>
        /// Collects documents derived from this one, found in two ways: by the header link
        /// CIDDOCUMENTOORIGEN, or by a movement whose CIDMOVTOORIGEN equals the id.
        /// </summary>
        public async Task<List<DocumentComercial>> GetDocumentDestinationById(int id)
        {
            List<DocumentComercial> documentcomercial = new List<DocumentComercial>();

            // The same id fills both placeholders. The movement join yields one row per matching
            // movement, but UNION drops duplicate rows. A document with three movements taken from
            // this one, or one matched both ways, is therefore listed once. Both halves select
            // CSISTORIG because UNION needs matching column lists.
            sql = string.Format(@"select d.CIDDOCUMENTO, c.CNOMBRECONCEPTO, d.CFECHA, d.CSERIEDOCUMENTO, d.CFOLIO, d.CTOTAL, d.CSISTORIG
                    from admDocumentos d
                    inner join admConceptos c on d.CIDCONCEPTODOCUMENTO = c.CIDCONCEPTODOCUMENTO
                    where CIDDOCUMENTOORIGEN = {0}
                    union
                    select d.CIDDOCUMENTO, c.CNOMBRECONCEPTO, d.CFECHA, d.CSERIEDOCUMENTO, d.CFOLIO, d.CTOTAL,  d.CSISTORIG
                    from admDocumentos d
                    inner join admConceptos c on d.CIDCONCEPTODOCUMENTO = c.CIDCONCEPTODOCUMENTO
                    inner join admMovimientos m on d.CIDDOCUMENTO = m.CIDDOCUMENTO
                    where m.CIDMOVTOORIGEN = {1}", id, id);

            SqlConnection conn = GetConnection();

            try
            {
                List<AdmDocumento> admDocument = GetList<AdmDocumento>(sql, conn);

                if (admDocument != null)
                {
                    documentcomercial = admDocument.ConvertAll(x => x.ToTransformation());

                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetDocumentDestinationById\n" + e.Message);
            }

            return await Task.FromResult(documentcomercial);
        }

        /// <summary>
        /// Lists the payments applied to this charge through admAsocCargosAbonos, one row per
        /// association: a charge settled by two payments gives two rows.
        /// </summary>
        public async Task<List<DocumentComercial>> GetPaymentDocument(int id)
        {
            List<DocumentComercial> documentcomercial = new List<DocumentComercial>();

            // Date, series, folio and concept name come from the payment document da, but
            // CREFERENCIA is the charge d's own reference. The amount is the association's
            // CIMPORTEABONO under the alias Abono, not either document's total.
            sql = string.Format(@"select da.CIDDOCUMENTO, da.CFECHA, da.CSERIEDOCUMENTO, da.CFOLIO, c.CNOMBRECONCEPTO,
                    d.CREFERENCIA, ac.CIMPORTEABONO Abono
                    from admDocumentos d
                    inner join admAsocCargosAbonos ac on d.CIDDOCUMENTO = ac.CIDDOCUMENTOCARGO
                    inner join admDocumentos da on ac.CIDDOCUMENTOABONO  = da.CIDDOCUMENTO
                    inner join admConceptos c on da.CIDCONCEPTODOCUMENTO = c.CIDCONCEPTODOCUMENTO
                    where d.CIDDOCUMENTO = {0}", id);

            SqlConnection conn = GetConnection();

            try
            {
                List<AdmDocumento> admDocument = GetList<AdmDocumento>(sql, conn);

                if (admDocument != null)
                {
                    documentcomercial = admDocument.ConvertAll(x => x.ToTransformation());

                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetPaymentDocument\n" + e.Message);
            }

            return await Task.FromResult(documentcomercial);
        }

        /// <summary>
        /// Follows this document's CIDCOPIADE to the document it names. The list is empty when the
        /// id is unknown, when CIDCOPIADE matches no document, or when the query fails.
        /// </summary>
        public async Task<List<DocumentComercial>> GetCopyOf(int id)
        {
            List<DocumentComercial> documentcomercial = new List<DocumentComercial>();

            // Unlike the origin and destination queries, the row also carries CCANCELADO.
            sql = string.Format(@"select d.CIDDOCUMENTO, c.CNOMBRECONCEPTO, d.CFECHA, d.CSERIEDOCUMENTO, d.CFOLIO, d.CTOTAL, d.CCANCELADO
                    from admDocumentos d
                    inner join admConceptos c on d.CIDCONCEPTODOCUMENTO = c.CIDCONCEPTODOCUMENTO
                    where d.CIDDOCUMENTO = (select CIDCOPIADE from admDocumentos where CIDDOCUMENTO  = {0})", id);

            SqlConnection conn = GetConnection();

            try
            {
                List<AdmDocumento> admDocument = GetList<AdmDocumento>(sql, conn);

                if (admDocument != null)
                {
                    documentcomercial = admDocument.ConvertAll(x => x.ToTransformation());

                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCopyOf\n" + e.Message);
            }

            return await Task.FromResult(documentcomercial);
        }

        /// <summary>
        /// The reverse of GetCopyOf: every document whose CIDCOPIADE equals the id, so the list may
        /// hold several rows or none.
        /// </summary>
        public async Task<List<DocumentComercial>> GetCopyTo(int id)
        {
            List<DocumentComercial> documentcomercial = new List<DocumentComercial>();

            sql = string.Format(@"select d.CIDDOCUMENTO, c.CNOMBRECONCEPTO, d.CFECHA, d.CSERIEDOCUMENTO, d.CFOLIO, d.CTOTAL, d.CCANCELADO
                    from admDocumentos d
                    inner join admConceptos c on d.CIDCONCEPTODOCUMENTO = c.CIDCONCEPTODOCUMENTO
                    where CIDCOPIADE = {0}", id);

            SqlConnection conn = GetConnection();

            try
            {
                List<AdmDocumento> admDocument = GetList<AdmDocumento>(sql, conn);

                if (admDocument != null)
                {
                    documentcomercial = admDocument.ConvertAll(x => x.ToTransformation());

                }
            }
            catch (Exception e)
            {
                json.GuardarError(sql);
                json.GuardarError("GetCopyTo\n" + e.Message);
            }

            return await Task.FromResult(documentcomercial);
        }
    }
}
