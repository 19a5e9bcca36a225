/*
 * Exercises the TelneLin.SDKCom repositories and static SDK calls against the text tables from
 * DatosSdk. xUnit builds a new instance for each test, so the constructor gives every test a fresh
 * data folder, points MGWSERVICIOS_DATOS at it, logs in, sets the product name and opens the demo
 * company. Dispose closes the company, ends the SDK and deletes the folder. Read tests check how
 * table columns map to entity fields and that lookups with no match return null. Write tests add
 * or edit rows and read them back through the repositories. Failure tests check that nonzero SDK
 * codes become exceptions or messages carrying RError's text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TelneLin.SDKCom;
using TelneLin.SDKCom.Estructuras;
using TelneLin.SDKCom.Repositorio;
using Xunit;

namespace TableroComercial.Tests.TelneLin
{
    /// <summary>
    /// TelneLin.SDKCom's repositories and SDK classes on the SDK stand-in. Each test logs in and
    /// opens "Empresa Demo" on its own copy of the data (DatosSdk); the SDK keeps global state, so
    /// these tests share one collection and never run at once.
    /// </summary>
    [Collection("SDK")]
    public class SdkComTests : IDisposable
    {
        /// <summary>
        /// Root of this test's own data copy. It is set once in the constructor and deleted in
        /// Dispose.
        /// </summary>
        private readonly string _raiz;

        public SdkComTests()
        {
            _raiz = DatosSdk.Crea();
            AbreEmpresaDemo();
        }

        /// <summary>
        /// Order matters here: the data path must be in the environment before the login, and the
        /// company can only be opened after the product name is set.
        /// </summary>
        private void AbreEmpresaDemo()
        {
            Environment.SetEnvironmentVariable("MGWSERVICIOS_DATOS", _raiz);
            // The login's result is not checked here. A bad login shows up as a nonzero code from
            // FSetNombrePAQ, as RError_TellsTheSdkLogInFailure shows.
            General.FInicioSesionSDK("SUPERVISOR", "1234");
            Assert.Equal(0, General.FSetNombrePAQ("CONTPAQ I COMERCIAL"));
            // The company is opened by its folder path, here the root plus "demo".
            Assert.Equal(0, Empresas.FAbreEmpresa(Path.Combine(_raiz, "demo")));
        }

        /// <summary>
        /// Closes the company and ends the SDK before deleting the folder recursively, including
        /// any rows a test has written.
        /// </summary>
        public void Dispose()
        {
            Empresas.FCierraEmpresa();
            General.FTerminaSDK();
            Directory.Delete(_raiz, true);
        }

        [Fact]
        public void Empresas_ListsEachCompanyWithItsFolder()
        {
            var empresas = new EmpresaRepositorio().ObternerEmpresas();

            // Companies come back in file order, each with its CIDEMPRESA and CNOMBREEMPRESA.
            Assert.Equal(new[] { "1 Empresa Demo", "2 Comercial del Norte" }, empresas.Select(e => e.ID + " " + e.Nombre));
            // Ruta is the data root combined with the company's CRUTADATOS, "norte" for the second
            // row.
            Assert.Equal(Path.Combine(_raiz, "norte"), empresas[1].Ruta);
        }

        [Fact]
        public void AbreEmpresa_ReadsThatCompanysTables()
        {
            Empresas.FCierraEmpresa();
            // With no company open, a lookup gives null rather than throwing.
            Assert.Null(new AgenteRepositorio().ObtenerAgentePorId(1));

            // Reopening on the "norte" folder switches all later reads to that company's tables,
            // so agent 1 becomes Raúl Treviño instead of Laura Méndez.
            Assert.Equal(0, Empresas.FAbreEmpresa(Path.Combine(_raiz, "norte")));

            Assert.Equal("Raúl Treviño", new AgenteRepositorio().ObtenerAgentePorId(1).Nombre);
        }

        [Fact]
        public void Agentes_ByIdAndByType()
        {
            var repositorio = new AgenteRepositorio();

            var agente = repositorio.ObtenerAgentePorId(2);

            Assert.Equal(("A02", "Jorge Ruiz", 2), (agente.Codigo, agente.Nombre, agente.Tipo));
            // ObtenerAgentes filters by CTIPOAGENTE: type 1 matches A01 and A03, and leaves out
            // A02 (type 2) and C01 (type 3).
            Assert.Equal(new[] { "A01", "A03" }, repositorio.ObtenerAgentes(1).Select(a => a.Codigo));
        }

        [Fact]
        public void Almacenes_All()
        {
            var almacenes = new AlmacenRepositorio().ObtenerAlmacenes();

            Assert.Equal(new[] { "1 Almacén general", "2 Sucursal centro" }, almacenes.Select(a => a.ID + " " + a.Nombre));
        }

        [Fact]
        public void ClientesProveedores_AllByTypeByIdAndByCode()
        {
            var repositorio = new ClienteProveedorRepositorio();

            // The call without a type yields C001 and C002 (CTIPOCLIENTE 1 and 2), while asking
            // for type 3 yields only PRV01.
            Assert.Equal(new[] { "C001", "C002" }, repositorio.ObtenerClientesProveedores().Select(c => c.Codigo));
            Assert.Equal(new[] { "PRV01" }, repositorio.ObtenerClientesProveedores(3).Select(c => c.Codigo));
            var cliente = repositorio.ObtenerClienteProveedorPorId(2);
            // CodigoAgenteVenta holds the numeric CIDAGENTEVENTA (2), not an agent code string.
            Assert.Equal(("C002", "Ferretería Hidalgo", "FHI020202CD2", 2, 2),
                (cliente.Codigo, cliente.RazonSocial, cliente.RFC, cliente.IdValorClasificacionCliente1, cliente.CodigoAgenteVenta));
            Assert.Equal(1, repositorio.ObtenerClienteProveedorPorCodigo("C001").Id);
        }

        [Fact]
        public void Concepto_ById()
        {
            var concepto = new ConceptoRepositorio().ObtenerConceptoPorId(1);

            // CESCFD 1 reads as EsCfd true, and CVERESQUE as the text "4.0".
            Assert.Equal(("4", "Factura", true, "4.0"), (concepto.Codigo, concepto.Nombre, concepto.EsCfd, concepto.VersionEsquemaSat));
        }

        [Fact]
        public void Documentos_CarryTheirConceptCustomerAndAgentCodes()
        {
            var documentos = new DocumentoRepositorio().ObternerDocumentos();

            // Each entry is concept code, series and folio, customer code and agent code.
            // Documents with CIDAGENTE 0 end in an empty agent code, and document 1's concept id 3
            // maps to code "32".
            Assert.Equal(new[] { "32 EN1 PRV01 ", "4 FA1 C001 A01", "4 FA2 C002 ", "2 PE1 C001 A02" },
                documentos.Select(d => d.CodigoConcepto + " " + d.Serie + d.Folio + " " + d.CodigoClienteProveedor + " " + d.CodigoAgente));
            // Index 2 is FA2: its CFECHA of 3/1/2024 is parsed as month/day/year, and it carries a
            // total of 1682 and its observations.
            Assert.Equal((new DateTime(2024, 3, 1), 1682, "Pago parcial"), (documentos[2].Fecha, documentos[2].Total, documentos[2].Observaciones));
        }

        [Fact]
        public void Productos_ByIdByCodeAllAndStock()
        {
            var repositorio = new ProductoRepositorio();

            Assert.Equal("Pintura vinílica blanca 19 L", repositorio.ObtenerProductoPorId(2).Nombre);
            // S001 is product id 3, with CTIPOPRODUCTO 3 and CPRECIO1 250.
            Assert.Equal((3, 3, 250), (repositorio.ObtenerProductoPorCodigo("S001").Id, repositorio.ObtenerProductoPorCodigo("S001").Tipo, repositorio.ObtenerProductoPorCodigo("S001").Precio1));
            Assert.Equal(new[] { "P001", "P002", "S001" }, repositorio.ObtenerProductos().Select(p => p.Codigo));
            // 1000 in on January 5, 200 invoiced on February 10; the order of March 2 does not move stock.
            Assert.Equal(1000, repositorio.ObternerExistenciaProducto("P001", "1", "2024", "1", "31"));
            // Arguments are product code, warehouse code, year, month and day. The existing
            // comment above explains how the 1000 and 800 arise.
            Assert.Equal(800, repositorio.ObternerExistenciaProducto("P001", "1", "2024", "3", "31"));
            double existencia = 0;
            // The SDK call with empty characteristic values returns 0 and writes the same 800 into
            // its ref argument.
            Assert.Equal(0, Productos.FRegresaExistenciaCaracteristicas("P001", "1", "2024", "3", "31", "", "", "", ref existencia));
            Assert.Equal(800, existencia);
        }

        [Fact]
        public void Unidades_ByIdByNameAndAll()
        {
            var repositorio = new UnidadRepositorio();

            var unidad = repositorio.ObtenerUnidadPorId(2);

            // The abbreviation is read with length 4, so "cubeta" comes back cut to three characters.
            Assert.Equal(("Cubeta", "cub", "XBJ"), (unidad.Nombre, unidad.Abreviatura, unidad.ClaveSatComercioExterior));
            // Lookup by CNOMBREUNIDAD "Servicio" gives ID 3.
            Assert.Equal(3, repositorio.ObtenerUnidadPorNombre("Servicio").ID);
            Assert.Equal(new[] { 1, 2, 3 }, repositorio.ObtenerUnidades().Select(u => u.ID));
        }

        [Fact]
        public void ValoresClasificacion_ByIdByClassificationAllAndByClassificationId()
        {
            var repositorio = new ValorClasificacionRepositorio();

            // ObtenerValorPorId reads CVALORCLASIFICACION for CIDVALORCLASIFICACION 2.
            Assert.Equal("Menudeo", repositorio.ObtenerValorPorId(2).Valor);
            // Customer classification 1 is classification id 7.
            Assert.Equal(1, repositorio.ObtenerValor(2, 1, "MAY").ID);
            Assert.Equal(new[] { "MAY", "MEN", "FER" }, repositorio.ObtenerValores().Select(v => v.Codigo));
            // ObtenerValoresPorId filters by CIDCLASIFICACION: only FER belongs to 25.
            Assert.Equal(new[] { "FER" }, repositorio.ObtenerValoresPorId(25).Select(v => v.Codigo));
        }

        [Fact]
        public void Direccion_AndEmailOfACustomer()
        {
            var repositorio = new DireccionRepositorio();

            // The address is found through the customer code: C001 is id 1, which matches the row
            // with CIDCATALOGO 1 and CTIPOCATALOGO 1.
            var direccion = repositorio.ObtenerDireccion("C001");

            Assert.Equal(("Av. Juárez", "120", "64000", "Monterrey"), (direccion.NombreCalle, direccion.NumeroExterior, direccion.CodigoPostal, direccion.Ciudad));
            Assert.Equal("compras@laesperanza.mx", repositorio.ObtenerEmail("C001"));
        }

        [Fact]
        public void AltaCteProv_CreatesACustomerWithTheNextId()
        {
            // The agent and classification value are given by code here, A03 and MEN, and come
            // back as ids 3 and 2 in the assertion below.
            var cliente = new tClienteProveedor
            {
                aCodigoCliente = "C003",
                aRazonSocial = "Papelería Central",
                aRFC = "PCE040404GH4",
                aTipoCliente = 1,
                aCodigoAgenteVenta = "A03",
                aCodigoValorClasificacionCliente1 = "MEN"
            };
            int id = 0;

            // A return of 0 is success, and id is filled with the new customer's id: 4, after the
            // three existing rows.
            Assert.Equal(0, ClientesProveedores.FAltaCteProv(ref id, ref cliente));

            var creado = new ClienteProveedorRepositorio().ObtenerClienteProveedorPorCodigo("C003");
            Assert.Equal((4, 4, "Papelería Central", 3, 2), (id, creado.Id, creado.RazonSocial, creado.CodigoAgenteVenta, creado.IdValorClasificacionCliente1));
        }

        [Fact]
        public void CrearDocumentoYMovimiento_TheDocumentTotalsItsMovement()
        {
            var documentos = new DocumentoRepositorio();

            // Dates are passed as month/day/year text, so "04/15/2024" is read back as April 15.
            int idDocumento = documentos.CrearDocumento(new tDocumento
            {
                aCodConcepto = "4", aSerie = "FA", aFolio = 3, aFecha = "04/15/2024", aCodigoCteProv = "C002", aCodigoAgente = "A01", aNumMoneda = 1, aTipoCambio = 1
            });
            int idMovimiento = new MovimientoRepositorio().CrearMovimiento(idDocumento, new tMovimiento
            {
                aUnidades = 10, aPrecio = 2.5, aCodProdSer = "P001", aCodAlmacen = "1"
            });

            var documento = documentos.ObternerDocumentos().Single(d => d.Id == idDocumento);
            // Ids continue from the seeded tables: document 5 after four documents, movement 7
            // after six movements.
            Assert.Equal((5, 7), (idDocumento, idMovimiento));
            // The total comes from the movement: 10 x 2.50 = 25, plus P001's 16% tax, gives 29.
            Assert.Equal(("FA3", new DateTime(2024, 4, 15), "C002", "A01", 29), (documento.Serie + documento.Folio, documento.Fecha, documento.CodigoClienteProveedor, documento.CodigoAgente, documento.Total));
            // The new invoice takes 10 units of P001 out of warehouse 1, so stock to April 30 is
            // 800 - 10 = 790.
            Assert.Equal(790, new ProductoRepositorio().ObternerExistenciaProducto("P001", "1", "2024", "4", "30"));
        }

        [Fact]
        public void AltaDireccion_GivesTheCustomerAnAddress()
        {
            var nueva = new tDireccion
            {
                cCodCteProv = "C002", cTipoCatalogo = 1, cTipoDireccion = 0, cNombreCalle = "Calle Hidalgo", cNumeroExterior = "45", cEmail = "ventas@hidalgo.mx", cCiudad = "Saltillo"
            };
            int id = 0;

            // The new address gets id 2, the one after the single seeded address, and is tied to
            // C002 through cCodCteProv.
            Assert.Equal(0, Direcciones.fAltaDireccion(ref id, ref nueva));

            var direccion = new DireccionRepositorio().ObtenerDireccion("C002");
            Assert.Equal((2, "Calle Hidalgo", "45", "ventas@hidalgo.mx", "Saltillo"), (direccion.Id, direccion.NombreCalle, direccion.NumeroExterior, direccion.Email, direccion.Ciudad));
        }

        [Fact]
        public void EditaCteProv_SavesTheFieldSet()
        {
            // The edit runs as find, enter edit mode, set a column by its name, then save, and
            // each step returns 0 on success.
            Assert.Equal(0, ClientesProveedores.FBuscaCteProv("C002"));
            Assert.Equal(0, ClientesProveedores.FEditaCteProv());
            Assert.Equal(0, ClientesProveedores.FSetDatoCteProv("CRAZONSOCIAL", "Ferretería Hidalgo del Norte"));
            Assert.Equal(0, ClientesProveedores.FGuardaCteProv());

            Assert.Equal("Ferretería Hidalgo del Norte", new ClienteProveedorRepositorio().ObtenerClienteProveedorPorId(2).RazonSocial);
        }

        [Fact]
        public void ActualizarCampoMovimiento_RecomputesTheDocument()
        {
            // The field is named by its column and its value is passed as text.
            new MovimientoRepositorio().ActualizarCampoMovimiento(3, "CUNIDADES", "300");

            // Invoice FA1: 300 x 2.50 plus 16% is 870, beside the 3364 of its other movement.
            Assert.Equal(4234, new DocumentoRepositorio().ObternerDocumentos().Single(d => d.Id == 2).Total);
        }

        [Fact]
        public void InformacionCliente_CreditAndBalanceToADate()
        {
            int permite = 0, limiteDoctos = 0, excede = 0, vencidos = 0;
            double limite = 0, saldo = 0, pendiente = 0;

            // The ref values come from C001's row: CBANVENTACREDITO 1, CLIMITECREDITOCLIENTE
            // 50000, CLIMDOCTOS 3 and CBANEXCEDERCREDITO 0. The balance, pending and overdue
            // values are computed as of the given date.
            Assert.Equal(0, ClientesProveedores.FInformacionCliente("C001", ref permite, ref limite, ref limiteDoctos, ref excede, "03/31/2024", ref saldo, ref pendiente, ref vencidos));

            // FA1 (3944 owed) fell due on March 11; the order owes nothing.
            Assert.Equal((1, 50000, 3, 0, 3944, 3944, 1), (permite, limite, limiteDoctos, excede, saldo, pendiente, vencidos));
        }

        [Fact]
        public void SiguienteFolio_IsTheConceptSeriesAndOnePastItsLastFolio()
        {
            // The series is written into this buffer, and folio is returned through its ref
            // argument.
            var serie = new StringBuilder(12);
            double folio = 0;

            // Concept code "4" has CSERIEPOROMISION "FA", and its last folio is 2, so the next
            // folio is 3.
            Assert.Equal(0, Documentos.FSiguienteFolio("4", serie, ref folio));

            Assert.Equal(("FA", 3), (serie.ToString(), folio));
        }

        [Fact]
        public void RError_TellsTheSdkLogInFailure()
        {
            // A wrong password is given, and the login call itself is not checked.
            General.FInicioSesionSDK("SUPERVISOR", "mala");

            int x = General.FSetNombrePAQ("CONTPAQ I COMERCIAL");

            // RError turns the nonzero code from the failed FSetNombrePAQ into a message, and
            // gives an empty string for 0.
            Assert.Equal("Error: Usuario o contraseña del SDK incorrectos", General.RError(x));
            Assert.Equal(string.Empty, General.RError(0));
        }

        [Fact]
        public void NotFound_GivesNull()
        {
            // Every lookup with no match, by id, code or name, returns null instead of throwing.
            Assert.Null(new AgenteRepositorio().ObtenerAgentePorId(99));
            Assert.Null(new ClienteProveedorRepositorio().ObtenerClienteProveedorPorId(99));
            Assert.Null(new ClienteProveedorRepositorio().ObtenerClienteProveedorPorCodigo("X"));
            Assert.Null(new ConceptoRepositorio().ObtenerConceptoPorId(99));
            Assert.Null(new ProductoRepositorio().ObtenerProductoPorId(99));
            Assert.Null(new ProductoRepositorio().ObtenerProductoPorCodigo("X"));
            Assert.Null(new UnidadRepositorio().ObtenerUnidadPorId(99));
            Assert.Null(new UnidadRepositorio().ObtenerUnidadPorNombre("X"));
            Assert.Null(new ValorClasificacionRepositorio().ObtenerValorPorId(99));
            Assert.Null(new ValorClasificacionRepositorio().ObtenerValor(2, 1, "X"));
            Assert.Null(new DireccionRepositorio().ObtenerDireccion("C002"));
            Assert.Null(new DireccionRepositorio().ObtenerEmail("C002"));
        }

        [Fact]
        public void FailedCalls_ThrowWithRErrorsText()
        {
            // Each failing repository call throws a plain Exception whose message is its own
            // prefix followed by RError's text.
            var movimiento = Assert.Throws<Exception>(() => new MovimientoRepositorio().CrearMovimiento(2, new tMovimiento { aUnidades = 1, aCodProdSer = "X", aCodAlmacen = "1" }));
            var campo = Assert.Throws<Exception>(() => new MovimientoRepositorio().ActualizarCampoMovimiento(3, "CNOEXISTE", "1"));
            var existencia = Assert.Throws<Exception>(() => new ProductoRepositorio().ObternerExistenciaProducto("P001", "9", "2024", "1", "1"));
            // A repeated folio; CrearDocumento also closes the company and ends the SDK.
            var documento = Assert.Throws<Exception>(() => new DocumentoRepositorio().CrearDocumento(new tDocumento { aCodConcepto = "4", aSerie = "FA", aFolio = 1, aFecha = "04/15/2024", aCodigoCteProv = "C001" }));

            Assert.Equal("Error al crear movimiento: Error: El producto no existe", movimiento.Message);
            Assert.Equal("Error al actualizar la nota de venta: Error: El campo no existe", campo.Message);
            Assert.Equal("Error al obtener la existencia: Error: El almacén no existe", existencia.Message);
            Assert.Equal("Error al crear documento: Error: El folio ya existe", documento.Message);
            // Once CrearDocumento has ended the SDK, listing companies gives an empty result
            // instead of an error.
            Assert.Empty(new EmpresaRepositorio().ObternerEmpresas());
        }
    }
}
