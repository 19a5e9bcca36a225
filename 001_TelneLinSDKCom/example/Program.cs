/*
 * Example of TelneLin.SDKCom: logs in to the SDK, lists the companies, opens the one named on the
 * command line, prints its catalogues and documents, then creates a customer and a document with
 * one movement. The user, password and concept code match the sample data in datos/.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TelneLin.SDKCom.Estructuras;
using TelneLin.SDKCom.Repositorio;

namespace TelneLin.SDKCom.Example
{
    /// <summary>
    /// Main returns 1 on every failure path and 0 only after the customer, document and movement
    /// are created; calls run in the order session, product name, company open, reads, writes, then
    /// company close and SDK end.
    /// </summary>
    public static class Program
    {
        private const string Usuario = "SUPERVISOR";
        private const string Contrasenia = "";
        private const string CodigoConcepto = "4";

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Uso: mono example.exe <nombre de la empresa>");
                return 1;
            }

            General.FInicioSesionSDK(Usuario, Contrasenia);
            // A nonzero result is an SDK error code, which General.RError turns into the text
            // printed below.
            int x = General.FSetNombrePAQ("CONTPAQ I COMERCIAL");
            if (x != 0)
            {
                Console.WriteLine(General.RError(x));
                return 1;
            }

            Console.WriteLine("Empresas:");
            // The company list is read before any company is open and reused below to find the
            // path of the one named in args[0].
            var empresas = new EmpresaRepositorio().ObternerEmpresas();
            foreach (var e in empresas)
                Console.WriteLine("  {0} {1} ({2})", e.ID, e.Nombre, e.Ruta);

            // The match is exact, case-sensitive equality on Nombre, and the first match wins.
            var empresa = empresas.FirstOrDefault(e => e.Nombre == args[0]);
            // FAbreEmpresa is only called when a company matched; no match and a failed open share
            // one branch, which ends the SDK without FCierraEmpresa because no company is open.
            x = empresa == null ? 0 : Empresas.FAbreEmpresa(empresa.Ruta);
            if (empresa == null || x != 0)
            {
                Console.WriteLine("No se abrió la empresa {0}. {1}", args[0], General.RError(x));
                General.FTerminaSDK();
                return 1;
            }

            Console.WriteLine("Agentes:");
            // Agent types 1 to 3 are listed one type at a time, each with a new repository.
            for (int tipo = 1; tipo <= 3; tipo++)
                foreach (var a in new AgenteRepositorio().ObtenerAgentes(tipo))
                    Console.WriteLine("  {0} {1} (tipo {2})", a.Codigo, a.Nombre, a.Tipo);

            Console.WriteLine("Almacenes:");
            var almacenes = new AlmacenRepositorio().ObtenerAlmacenes();
            foreach (var a in almacenes)
                Console.WriteLine("  {0} {1}", a.Codigo, a.Nombre);

            var clientesProveedores = new ClienteProveedorRepositorio();
            Console.WriteLine("Clientes:");
            foreach (var c in clientesProveedores.ObtenerClientesProveedores())
                Console.WriteLine("  {0} {1} {2}", c.Codigo, c.RazonSocial, c.RFC);
            Console.WriteLine("Proveedores:");
            // The parameterless call fills the Clientes list and the call with 3 fills the
            // Proveedores list.
            foreach (var c in clientesProveedores.ObtenerClientesProveedores(3))
                Console.WriteLine("  {0} {1} {2}", c.Codigo, c.RazonSocial, c.RFC);

            var hoy = DateTime.Today;
            // First throws if there are no warehouses; this warehouse is used both for the stock
            // query and for the movement created later.
            var almacen = almacenes.First();
            var productoRepositorio = new ProductoRepositorio();
            var productos = productoRepositorio.ObtenerProductos();
            Console.WriteLine("Productos (existencia hoy en el almacén {0}):", almacen.Codigo);
            // Date parts go as strings without zero padding, e.g. March 5 gives "3" and "5";
            // ObternerExistenciaProducto throws on a nonzero SDK code, and that exception leaves
            // Main here.
            foreach (var p in productos)
                Console.WriteLine("  {0} {1} precio {2} existencia {3}", p.Codigo, p.Nombre, p.Precio1,
                    productoRepositorio.ObternerExistenciaProducto(p.Codigo, almacen.Codigo, hoy.Year.ToString(), hoy.Month.ToString(), hoy.Day.ToString()));

            Console.WriteLine("Unidades:");
            foreach (var u in new UnidadRepositorio().ObtenerUnidades())
                Console.WriteLine("  {0} {1} ({2}) SAT {3}", u.ID, u.Nombre, u.Abreviatura, u.ClaveSatComercioExterior);

            Console.WriteLine("Valores de clasificación:");
            foreach (var v in new ValorClasificacionRepositorio().ObtenerValores())
                Console.WriteLine("  {0} clasificación {1}: {2} {3}", v.ID, v.IdClasificacion, v.Codigo, v.Valor);

            var documentoRepositorio = new DocumentoRepositorio();
            Console.WriteLine("Documentos:");
            foreach (var d in documentoRepositorio.ObternerDocumentos())
                Console.WriteLine("  {0} {1}{2} {3:yyyy-MM-dd} cliente {4} agente {5} total {6}", d.CodigoConcepto, d.Serie, d.Folio, d.Fecha,
                    d.CodigoClienteProveedor, d.CodigoAgente ?? "-", d.Total);

            // The code is "EJ" plus a 12-digit yyMMddHHmmss stamp, so runs in different seconds
            // get different codes; dates go to the SDK as MM/dd/yyyy in the invariant culture.
            var cliente = new tClienteProveedor
            {
                aCodigoCliente = "EJ" + DateTime.Now.ToString("yyMMddHHmmss"),
                aRazonSocial = "Cliente de ejemplo",
                aFechaAlta = hoy.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
                aRFC = "XAXX010101000",
                aTipoCliente = 1,
                aEstatus = 1,
                aBanVentaCredito = 1,
                aLimiteCreditoCliente = 10000,
                aDiasCreditoCliente = 30
            };
            // FAltaCteProv fills idCliente through ref and also takes the structure by ref.
            int idCliente = 0;
            x = ClientesProveedores.FAltaCteProv(ref idCliente, ref cliente);
            // On failure the company is closed before the SDK is ended, the reverse of the order
            // they were opened in.
            if (x != 0)
            {
                Console.WriteLine("No se creó el cliente. {0}", General.RError(x));
                Empresas.FCierraEmpresa();
                General.FTerminaSDK();
                return 1;
            }
            Console.WriteLine("Cliente creado: {0} (id {1})", cliente.aCodigoCliente, idCliente);

            // serie and folio receive the next series and folio for the concept: the series
            // through the 12-character buffer, the folio through ref.
            var serie = new StringBuilder(12);
            double folio = 0;
            Documentos.FSiguienteFolio(CodigoConcepto, serie, ref folio);
            // The id returned here links the movement below and finds the document again at the
            // end.
            int idDocumento = documentoRepositorio.CrearDocumento(new tDocumento
            {
                aCodConcepto = CodigoConcepto,
                aSerie = serie.ToString(),
                aFolio = folio,
                aFecha = hoy.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
                aCodigoCteProv = cliente.aCodigoCliente,
                aNumMoneda = 1,
                aTipoCambio = 1
            });
            // First throws when the product list is empty.
            var producto = productos.First();
            // Consecutive 1 makes this the document's first movement; the 3 units match the
            // literal 3 printed afterwards.
            int idMovimiento = new MovimientoRepositorio().CrearMovimiento(idDocumento, new tMovimiento
            {
                aConsecutivo = 1,
                aUnidades = 3,
                aPrecio = producto.Precio1,
                aCodProdSer = producto.Codigo,
                aCodAlmacen = almacen.Codigo
            });
            // All documents are read again to get the Total after the movement was added; First
            // throws if the new id is missing.
            var documento = documentoRepositorio.ObternerDocumentos().First(d => d.Id == idDocumento);
            Console.WriteLine("Documento creado: {0}{1} (id {2}) con el movimiento {3}: {4} x {5}, total {6}", documento.Serie, documento.Folio,
                idDocumento, idMovimiento, 3, producto.Codigo, documento.Total);

            // The company is closed before the SDK ends, as in the failure branches.
            Empresas.FCierraEmpresa();
            General.FTerminaSDK();
            return 0;
        }
    }
}
