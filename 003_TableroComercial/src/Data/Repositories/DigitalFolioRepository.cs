/*
 * Loads the admFoliosDigitales row for a given document and maps it to a DigitalFolio domain
 * object. The query text goes into the inherited sql member and runs on a connection from
 * GetConnection. Any exception is logged instead of thrown, so the caller then gets the
 * default-constructed DigitalFolio.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Database.Comercial;

namespace Tablero_Comercial.Data.Repositories
{
    class DigitalFolioRepository : RepositoryBase, IDigitalFolioRepository
    {
        public async Task<DigitalFolio> GetDigitalFolioById(int id)
        {
            DigitalFolio digitalFolio = new DigitalFolio();

            // The id is compared with CIDDOCTO, not with the folio key CIDFOLDIG, so callers pass
            // the document's id; it is formatted directly into the query text.
            sql=string.Format(@"select CIDFOLDIG, CIDDOCTODE, CIDCPTODOC, CIDDOCTO, CIDDOCALDI, CIDFIRMARL, CNOORDEN, CSERIE, CFOLIO, 
                    CNOAPROB, CFECAPROB, CESTADO, CENTREGADO, CFECHAEMI, CHORAEMI, CEMAIL, CARCHDIDIS, CIDCPTOORI, CFECHACANC, 
                    CHORACANC, CESTRAD, CCADPEDI, CARCHCBB, CINIVIG, CFINVIG, CTIPO, CSERIEREC, CFOLIOREC, CRFC, CRAZON, 
                    CSISORIGEN, CEJERPOL,CTIPOPOL, CNUMPOL, CTIPOLDESC, CTOTAL, CALIASBDCT, CCFDPRUEBA, CDESESTADO, CPAGADOBAN, 
                    CREFEREN01, COBSERVA01, CCODCONCBA, CDESCONCBA, CNUMCTABAN, CFOLIOBAN, CIDDOCDEBA, CUSUAUTBAN, CUUID, 
                    CUSUBAN01, CAUTUSBA01, CUSUBAN02, CAUTUSBA02, CUSUBAN03, CAUTUSBA03, CDESCAUT01, CDESCAUT02, CDESCAUT03, 
                    CERRORVAL, CACUSECAN, CIDDOCTODSL
                    from admFoliosDigitales
                    where CIDDOCTO = {0}", id);

            SqlConnection conn = GetConnection();

            try
            {
                digitalFolio=Get<AdmFoliosDigitales>(sql, conn).ToDomain();
            }
            catch (Exception e)
            {
                // The full query text is logged first, then the method name with the exception
                // message.
                json.GuardarError(sql);
                json.GuardarError("GetDigitalFolioById\n" + e.Message);
            }

            // Task.FromResult wraps a value that is already computed, so the lookup runs
            // synchronously before the method returns.
            return await Task.FromResult(digitalFolio);
        }
    }
}
