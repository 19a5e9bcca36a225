/*
 * Repositories that read concepts, documents, agents and warehouses from the SDK, plus document
 * creation. Reads follow one pattern: a search or positioning call sets that table's current
 * record, then an Establece method reads named fields into fixed-size buffers and parses them into
 * a model. DocumentoRepositorio composes the other repositories, so building one document also
 * searches the concept, customer and agent tables. List methods walk a cursor from the first
 * record, reading it before calling the next-record function.
 */
using TelneLin.SDKCom.Estructuras;
using TelneLin.SDKCom.Modelos;
using TelneLin.SDKCom.Repositorio.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;

namespace TelneLin.SDKCom.Repositorio
{
    public class ConceptoRepositorio : IConceptoRepositorio
    {
        /// <summary>
        /// Status 0 from the id search leaves the cursor on that concept. Any other status returns
        /// null.
        /// </summary>
        public ConceptoDocumento ObtenerConceptoPorId(int id)
        {
            var res = Conceptos.FBuscaIdConceptoDocto(id);

            if (res == 0)
                return EstableceConcepto();
            else
                return null;
        }

        /// <summary>
        /// Reads the concept under the cursor. ID uses int.Parse and throws FormatException on
        /// non-integer text. EsCfd is true for any text other than exactly "0", including an empty
        /// buffer.
        /// </summary>
        private ConceptoDocumento EstableceConcepto()
        {
            var sIDCONCEPTODOCUMENTO = new StringBuilder(12);
            var sCODIGO = new StringBuilder(31);
            var sNOMBRE = new StringBuilder(61);
            var sEXCFD = new StringBuilder(6);
            var sVERESQUE = new StringBuilder(7);

            Conceptos.FLeeDatoConceptoDocto("CIDCONCEPTODOCUMENTO", sIDCONCEPTODOCUMENTO, 12);
            Conceptos.FLeeDatoConceptoDocto("CCODIGOCONCEPTO", sCODIGO, 31);
            Conceptos.FLeeDatoConceptoDocto("CNOMBRECONCEPTO", sNOMBRE, 61);
            Conceptos.FLeeDatoConceptoDocto("CESCFD", sEXCFD, 6);
            Conceptos.FLeeDatoConceptoDocto("CVERESQUE", sVERESQUE, 7);

            return new ConceptoDocumento
            {
                ID = int.Parse(sIDCONCEPTODOCUMENTO.ToString()),
                Codigo = sCODIGO.ToString(),
                Nombre = sNOMBRE.ToString(),
                EsCfd = sEXCFD.ToString() != "0",
                VersionEsquemaSat = sVERESQUE.ToString()
            };
        }
    }

    public class DocumentoRepositorio : IDocumentoRepositorio
    {
        /// <summary>
        /// All three dependencies are created in the constructor. They work through the same static
        /// SDK functions that other code can call.
        /// </summary>
        private readonly IConceptoRepositorio _conceptoRepo;
        private readonly IClienteProveedorRepositorio _clienteProveedorRepo;
        private readonly IAgenteRepositorio _agenteRepo;

        public DocumentoRepositorio()
        {
            _conceptoRepo = new ConceptoRepositorio();
            _clienteProveedorRepo = new ClienteProveedorRepositorio();
            _agenteRepo = new AgenteRepositorio();
        }

        /// <summary>
        /// The first document is read right after positioning, before any move. The loop continues
        /// until FPosSiguienteDocumento returns nonzero, with no EOF check.
        /// </summary>
        public List<Documento> ObternerDocumentos()
        {
            List<Documento> documentos = new List<Documento>();

            Documentos.FPosPrimerDocumento();

            documentos.Add(EstableceDocumento());
            while (Documentos.FPosSiguienteDocumento() == 0)
            {
                documentos.Add(EstableceDocumento());
            }

            return documentos;
        }

        /// <summary>
        /// Builds a Documento from the current SDK cursor row, then resolves its concept, customer
        /// and agent, which moves those cursors as well.
        /// </summary>
        private Documento EstableceDocumento()
        {
            // Buffer capacities match the lengths passed to FLeeDatoDocumento. Every field is read
            // into its own buffer before anything is parsed.
            var sFOLIO = new StringBuilder(17);
            var sIDMONEDA = new StringBuilder(61);
            var sTIPOCAM01 = new StringBuilder(9);
            var sNETO = new StringBuilder(9);
            var sSISTORIG = new StringBuilder(7);
            var sFECHA = new StringBuilder(24);
            var sSERIEDO01 = new StringBuilder(12);
            var sREFEREN = new StringBuilder(21);
            var sGASTO1 = new StringBuilder(9);
            var sGASTO2 = new StringBuilder(9);
            var sGASTO3 = new StringBuilder(9);
            var sTOTAL = new StringBuilder(9);
            var sIDDOCUMENTO = new StringBuilder(12);
            var sIDCONCEPTODOCUMENTO = new StringBuilder(12);
            var sRAZONSOCIAL = new StringBuilder(61);
            var sIDCLIENTEPROVEEDOR = new StringBuilder(12);
            var sIDAGENTE = new StringBuilder(12);
            var sOBSERVACIONES = new StringBuilder(3001);
            var sTEXTOEXTRA1 = new StringBuilder(51);
            var sTEXTOEXTRA2 = new StringBuilder(51);
            var sTEXTOEXTRA3 = new StringBuilder(51);
            var sFECHAEXTRA = new StringBuilder(24);

            Documentos.FLeeDatoDocumento("CFOLIO", sFOLIO, 17);
            Documentos.FLeeDatoDocumento("CIDMONEDA", sIDMONEDA, 61);
            Documentos.FLeeDatoDocumento("CTIPOCAM01", sTIPOCAM01, 9);
            Documentos.FLeeDatoDocumento("CNETO", sNETO, 9);
            Documentos.FLeeDatoDocumento("CSISTORIG", sSISTORIG, 7);
            Documentos.FLeeDatoDocumento("CFECHA", sFECHA, 24);
            Documentos.FLeeDatoDocumento("CSERIEDO01", sSERIEDO01, 12);
            Documentos.FLeeDatoDocumento("CREFEREN01", sREFEREN, 21);
            Documentos.FLeeDatoDocumento("CGASTO1", sGASTO1, 9);
            Documentos.FLeeDatoDocumento("CGASTO2", sGASTO2, 9);
            Documentos.FLeeDatoDocumento("CGASTO3", sGASTO3, 9);
            Documentos.FLeeDatoDocumento("CTOTAL", sTOTAL, 9);
            Documentos.FLeeDatoDocumento("CIDDOCUMENTO", sIDDOCUMENTO, 12);
            Documentos.FLeeDatoDocumento("CIDCONCEPTODOCUMENTO", sIDCONCEPTODOCUMENTO, 12);
            Documentos.FLeeDatoDocumento("CIDCLIENTEPROVEEDOR", sIDCLIENTEPROVEEDOR, 12);
            Documentos.FLeeDatoDocumento("CRAZONSOCIAL", sRAZONSOCIAL, 61);
            Documentos.FLeeDatoDocumento("CIDAGENTE", sIDAGENTE, 12);
            Documentos.FLeeDatoDocumento("COBSERVACIONES", sOBSERVACIONES, 3001);
            Documentos.FLeeDatoDocumento("CTEXTOEXTRA1", sTEXTOEXTRA1, 51);
            Documentos.FLeeDatoDocumento("CTEXTOEXTRA2", sTEXTOEXTRA2, 51);
            Documentos.FLeeDatoDocumento("CTEXTOEXTRA3", sTEXTOEXTRA3, 51);
            Documentos.FLeeDatoDocumento("CFECHAEXTRA", sFECHAEXTRA, 24);

            // Numeric fields use double.Parse or int.Parse, which throw FormatException on text
            // that is not a number in the current culture. Only SistemaDeOrigen and IdAgente fall
            // back to 0 through TryParse. Both dates must match the pattern M/d/yyyy HH:mm:ss:fff
            // exactly, with a colon before the milliseconds. The null provider means the current
            // culture is used.
            var documento = new Documento
            {
                Folio = double.Parse(sFOLIO.ToString()),
                NumeroMoneda = int.Parse(sIDMONEDA.ToString()),
                TipoDeCambio = double.Parse(sTIPOCAM01.ToString()),
                Importe = double.Parse(sNETO.ToString()),
                SistemaDeOrigen = int.TryParse(sSISTORIG.ToString(), out int sOrigen) ? sOrigen : 0,
                Fecha = DateTime.ParseExact(sFECHA.ToString(), "M/d/yyyy HH:mm:ss:fff", null),
                Serie = sSERIEDO01.ToString(),
                Referencia = sREFEREN.ToString(),
                Gasto1 = double.Parse(sGASTO1.ToString()),
                Gasto2 = double.Parse(sGASTO2.ToString()),
                Gasto3 = double.Parse(sGASTO3.ToString()),
                Total = double.Parse(sTOTAL.ToString()),
                Id = int.Parse(sIDDOCUMENTO.ToString()),
                IdConceptoDocumento = int.Parse(sIDCONCEPTODOCUMENTO.ToString()),
                RazonSocial = sRAZONSOCIAL.ToString(),
                IdClienteProveedor = int.Parse(sIDCLIENTEPROVEEDOR.ToString()),
                IdAgente = int.TryParse(sIDAGENTE.ToString(), out int idAgente) ? idAgente : 0,
                Observaciones = sOBSERVACIONES.ToString(),
                TextoExtra1 = sTEXTOEXTRA1.ToString(),
                TextoExtra2 = sTEXTOEXTRA2.ToString(),
                TextoExtra3 = sTEXTOEXTRA3.ToString(),
                FechaExtra = DateTime.ParseExact(sFECHAEXTRA.ToString(), "M/d/yyyy HH:mm:ss:fff", null)
            };
            // ObtenerConceptoPorId and ObtenerClienteProveedorPorId return null when their search
            // fails. Codigo is then read from those results directly, so each document's concept
            // id and customer id must resolve to existing records.
            documento.ConceptoDocumento = _conceptoRepo.ObtenerConceptoPorId(documento.IdConceptoDocumento);
            documento.CodigoConcepto = documento.ConceptoDocumento.Codigo;
            documento.ClienteProveedor = _clienteProveedorRepo.ObtenerClienteProveedorPorId(documento.IdClienteProveedor);
            documento.CodigoClienteProveedor = documento.ClienteProveedor.Codigo;
            // IdAgente 0 means no agent: ObtenerAgentePorId then returns null and the code stays null.
            documento.Agente = _agenteRepo.ObtenerAgentePorId(documento.IdAgente);
            documento.CodigoAgente = documento.Agente?.Codigo;

            return documento;
        }

        /// <summary>
        /// On success, aIdDocumento is filled through ref with the new document's id. On a nonzero
        /// status, the company is closed and the SDK is terminated before the exception is thrown.
        /// Any further SDK work then needs a new session and an opened company.
        /// </summary>
        public int CrearDocumento(tDocumento documento)
        {
            int aIdDocumento = 0;
            int x = Documentos.FAltaDocumento(ref aIdDocumento, ref documento);
            if (x != 0)
            {
                Empresas.FCierraEmpresa();
                General.FTerminaSDK();
                throw new Exception(string.Format("Error al crear documento: {0}", General.RError(x)));
            }

            return aIdDocumento;
        }
    }

    public class AgenteRepositorio : IAgenteRepositorio
    {
        /// <summary>
        /// Status 0 leaves the agent cursor on the match, which EstableceAgente then reads; any
        /// other status returns null.
        /// </summary>
        public Agente ObtenerAgentePorId(int id)
        {
            var res = Agentes.FBuscaIdAgente(id);

            if (res == 0)
                return EstableceAgente();
            else
                return null;
        }

        /// <summary>
        /// Walks agents from the first record, keeping those whose CTIPOAGENTE text equals idTipo's
        /// decimal text; for example, idTipo 1 keeps only rows reading "1". The first row is
        /// checked before the loop. The walk ends when FPosSiguienteAgente returns nonzero or
        /// FPosEOFAgente returns 1.
        /// </summary>
        public List<Agente> ObtenerAgentes(int idTipo)
        {
            List<Agente> agentes = new List<Agente>();

            Agentes.FPosPrimerAgente();

            var sTipo = new StringBuilder(7);
            Agentes.FLeeDatoAgente("CTIPOAGENTE", sTipo, 7);
            if (idTipo.ToString() == sTipo.ToString())
                agentes.Add(EstableceAgente());

            while (Agentes.FPosSiguienteAgente() == 0)
            {
                Agentes.FLeeDatoAgente("CTIPOAGENTE", sTipo, 7);
                if (idTipo.ToString() == sTipo.ToString())
                    agentes.Add(EstableceAgente());

                if (Agentes.FPosEOFAgente() == 1)
                    break;
            }

            return agentes;
        }

        /// <summary>
        /// Reads the agent under the cursor without moving it. Id and Tipo go through int.Parse and
        /// throw FormatException on non-integer text.
        /// </summary>
        private Agente EstableceAgente()
        {
            var sIDAGENTE = new StringBuilder(12);
            var sCODIGO = new StringBuilder(31);
            var sNOMBRE = new StringBuilder(61);
            var sTIPO = new StringBuilder(7);

            Agentes.FLeeDatoAgente("CIDAGENTE", sIDAGENTE, 12);
            Agentes.FLeeDatoAgente("CCODIGOAGENTE", sCODIGO, 31);
            Agentes.FLeeDatoAgente("CNOMBREAGENTE", sNOMBRE, 61);
            Agentes.FLeeDatoAgente("CTIPOAGENTE", sTIPO, 7);

            return new Agente
            {
                Id = int.Parse(sIDAGENTE.ToString()),
                Codigo = sCODIGO.ToString(),
                Nombre = sNOMBRE.ToString(),
                Tipo = int.Parse(sTIPO.ToString())
            };
        }
    }

    public class AlmacenRepositorio : IAlmacenRepositorio
    {
        /// <summary>
        /// Reads the first warehouse immediately after positioning, then one more after each
        /// successful FPosSiguienteAlmacen. No type filter and no EOF check apply.
        /// </summary>
        public List<Almacen> ObtenerAlmacenes()
        {
            List<Almacen> almacenes = new List<Almacen>();

            Almacenes.FPosPrimerAlmacen();

            almacenes.Add(EstableceAlmacen());
            while (Almacenes.FPosSiguienteAlmacen() == 0)
            {
                almacenes.Add(EstableceAlmacen());
            }

            return almacenes;
        }

        /// <summary>
        /// Copies the current warehouse record. ID uses int.Parse and throws FormatException when
        /// CIDALMACEN is not integer text.
        /// </summary>
        private Almacen EstableceAlmacen()
        {
            var sIDALMACEN = new StringBuilder(12);
            var sCODIGO = new StringBuilder(31);
            var sNOMBRE = new StringBuilder(61);
            
            Almacenes.FLeeDatoAlmacen("CIDALMACEN", sIDALMACEN, 12);
            Almacenes.FLeeDatoAlmacen("CCODIGOALMACEN", sCODIGO, 31);
            Almacenes.FLeeDatoAlmacen("CNOMBREALMACEN", sNOMBRE, 61);
            
            return new Almacen
            {
                ID = int.Parse(sIDALMACEN.ToString()),
                Codigo = sCODIGO.ToString(),
                Nombre = sNOMBRE.ToString(),
            };
        }
    }
}
