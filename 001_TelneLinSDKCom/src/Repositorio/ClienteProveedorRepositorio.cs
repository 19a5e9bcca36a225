/*
 * Reads customer and supplier records from the SDK into ClienteProveedor models through the SDK's
 * current-record cursor for that table. Lookups by id or code position the cursor with a search
 * call, and on status 0 EstableceClienteProveedor copies the current record's fields. The list
 * methods walk the cursor from the first record and filter on CTIPOCLIENTE. Every read depends on
 * where the last search or move left the cursor, so no other customer cursor call may run between
 * positioning and reading.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;
using System.Text;

namespace TelneLin.SDKCom.Repositorio
{
    public class ClienteProveedorRepositorio : Interfaces.IClienteProveedorRepositorio
    {
        private readonly Interfaces.IValorClasificacionRepositorio _valorClasificacionRepositorio;
        public ClienteProveedorRepositorio()
        {
            _valorClasificacionRepositorio = new ValorClasificacionRepositorio();
        }

        /// <summary>
        /// Status 0 from the id search leaves the cursor on that record. Any other status yields
        /// null rather than an exception.
        /// </summary>
        public ClienteProveedor ObtenerClienteProveedorPorId(int id)
        {
            var res = ClientesProveedores.FBuscaIdCteProv(id);

            if (res == 0)
                return EstableceClienteProveedor();
            else
                return null;
        }

        public ClienteProveedor ObtenerClienteProveedorPorCodigo(string codigo)
        {
            var res = ClientesProveedores.FBuscaCteProv(codigo);

            if (res == 0)
                return EstableceClienteProveedor();
            else
                return null;
        }

        /// <summary>
        /// The first record is read before the loop because FPosSiguienteCteProv moves past the
        /// current record before returning. Only rows whose CTIPOCLIENTE text is exactly "1" or "2"
        /// are kept. The walk stops when moving fails or FPosEOFCteProv reports 1.
        /// </summary>
        public List<ClienteProveedor> ObtenerClientesProveedores()
        {
            List<ClienteProveedor> clientesProveedores = new List<ClienteProveedor>();

            ClientesProveedores.FPosPrimerCteProv();

            // One 7-character buffer is reused for every row. Each FLeeDatoCteProv call overwrites
            // it before the comparison.
            var sTipoCliente = new StringBuilder(7);
            ClientesProveedores.FLeeDatoCteProv("CTIPOCLIENTE", sTipoCliente, 7);
            if (sTipoCliente.ToString() == "1" || sTipoCliente.ToString() == "2")
                clientesProveedores.Add(EstableceClienteProveedor());

            while (ClientesProveedores.FPosSiguienteCteProv() == 0)
            {
                ClientesProveedores.FLeeDatoCteProv("CTIPOCLIENTE", sTipoCliente, 7);
                if (sTipoCliente.ToString() == "1" || sTipoCliente.ToString() == "2")
                    clientesProveedores.Add(EstableceClienteProveedor());

                if (ClientesProveedores.FPosEOFCteProv() == 1)
                    break;
            }

            return clientesProveedores;
        }

        public List<ClienteProveedor> ObtenerClientesProveedores(int tipoCliente)
        {
            List<ClienteProveedor> clientesProveedores = new List<ClienteProveedor>();
            
            ClientesProveedores.FPosPrimerCteProv();

            var sTipoCliente = new StringBuilder(7);
            ClientesProveedores.FLeeDatoCteProv("CTIPOCLIENTE", sTipoCliente, 7);
            // Matching is by text, so tipoCliente 2 keeps only rows whose stored text is exactly
            // "2".
            if (sTipoCliente.ToString() == tipoCliente.ToString())
                clientesProveedores.Add(EstableceClienteProveedor());

            while (ClientesProveedores.FPosSiguienteCteProv() == 0)
            {
                ClientesProveedores.FLeeDatoCteProv("CTIPOCLIENTE", sTipoCliente, 7);
                if (sTipoCliente.ToString() == tipoCliente.ToString())
                    clientesProveedores.Add(EstableceClienteProveedor());

                if (ClientesProveedores.FPosEOFCteProv() == 1)
                    break;
            }

            return clientesProveedores;
        }

        /// <summary>
        /// Reads the record under the cursor without moving it; each buffer's capacity is passed as
        /// its length. A non-numeric classification value becomes 0 via TryParse, while int.Parse
        /// on the agent and id fields throws FormatException when their text is not an integer.
        /// </summary>
        private ClienteProveedor EstableceClienteProveedor()
        {
            var sCodigo = new StringBuilder(31);
            var sNombre = new StringBuilder(61);
            var sRFC = new StringBuilder(21);
            var sIDVALORCLASIFCLIENTE1 = new StringBuilder(12);
            var sIDAGENTEVENTA = new StringBuilder(12);
            var sID = new StringBuilder(12);

            ClientesProveedores.FLeeDatoCteProv("CCODIGOCLIENTE", sCodigo, 31);
            ClientesProveedores.FLeeDatoCteProv("CRAZONSOCIAL", sNombre, 61);
            ClientesProveedores.FLeeDatoCteProv("CRFC", sRFC, 21);
            ClientesProveedores.FLeeDatoCteProv("CIDVALORCLASIFCLIENTE1", sIDVALORCLASIFCLIENTE1, 12);
            ClientesProveedores.FLeeDatoCteProv("CIDAGENTEVENTA", sIDAGENTEVENTA, 12);
            ClientesProveedores.FLeeDatoCteProv("CIDCLIENTEPROVEEDOR", sID, 12);

            return new ClienteProveedor
            {
                Codigo = sCodigo.ToString(),
                RazonSocial = sNombre.ToString(),
                RFC = sRFC.ToString(),
                IdValorClasificacionCliente1 = int.TryParse(sIDVALORCLASIFCLIENTE1.ToString(), out int clasi) ? clasi : 0,
                CodigoAgenteVenta = int.Parse(sIDAGENTEVENTA.ToString()),
                Id = int.Parse(sID.ToString())
            };
        }

    }
}
