using System;
using System.Collections.Generic;
using System.IO;

namespace TableroComercial.Tests.TelneLin
{
    /// <summary>
    /// Writes the SDK stand-in's data (users, companies and each company's tables, as text) into a
    /// new temporary folder.
    /// </summary>
    internal static class DatosSdk
    {
        /// <summary>
        /// Keys are paths relative to the root. The files at the top level are the users and
        /// companies tables, and each company's tables sit in the subfolder named by its CRUTADATOS
        /// (demo, norte). Each value is a header row of column names followed by data rows, with
        /// fields split by "|" and every row ending in "\n". The row counts fix the ids the SDK
        /// tests expect for new records: three customers give id 4, four documents give 5, six
        /// movements give 7 and one address gives 2. Invoices FA1 and FA2 make 3 the next FA folio.
        /// </summary>
        private static readonly Dictionary<string, string> Archivos = new Dictionary<string, string>
        {
            ["usuarios.txt"] = "CUSUARIO|CCONTRASENIA\nSUPERVISOR|1234\n",
            ["empresas.txt"] = "CIDEMPRESA|CNOMBREEMPRESA|CRUTADATOS\n1|Empresa Demo|demo\n2|Comercial del Norte|norte\n",
            ["norte/agentes.txt"] = "CIDAGENTE|CCODIGOAGENTE|CNOMBREAGENTE|CTIPOAGENTE\n1|N01|Raúl Treviño|1\n",
            ["demo/agentes.txt"] = "CIDAGENTE|CCODIGOAGENTE|CNOMBREAGENTE|CTIPOAGENTE\n1|A01|Laura Méndez|1\n2|A02|Jorge Ruiz|2\n3|A03|Ana Cruz|1\n4|C01|Marta Solís|3\n",
            ["demo/almacenes.txt"] = "CIDALMACEN|CCODIGOALMACEN|CNOMBREALMACEN\n1|1|Almacén general\n2|2|Sucursal centro\n",
            ["demo/clientes.txt"] =
                "CIDCLIENTEPROVEEDOR|CCODIGOCLIENTE|CRAZONSOCIAL|CRFC|CTIPOCLIENTE|CIDVALORCLASIFCLIENTE1|CIDAGENTEVENTA|CBANVENTACREDITO|CLIMITECREDITOCLIENTE|CDIASCREDITOCLIENTE|CLIMDOCTOS|CBANEXCEDERCREDITO\n" +
                "1|C001|Abarrotes La Esperanza SA de CV|AES010101AB1|1|1|1|1|50000|30|3|0\n" +
                "2|C002|Ferretería Hidalgo|FHI020202CD2|2|2|2|1|20000|15|2|1\n" +
                "3|PRV01|Distribuidora Industrial SA|DIN030303EF3|3|0|0|0|0|0|0|0\n",
            ["demo/conceptos.txt"] =
                "CIDCONCEPTODOCUMENTO|CCODIGOCONCEPTO|CNOMBRECONCEPTO|CESCFD|CVERESQUE|CSERIEPOROMISION|CNATURALEZA|CAFECTAEXISTENCIA\n" +
                "1|4|Factura|1|4.0|FA|0|2\n2|2|Pedido|0||PE|2|0\n3|32|Entrada al almacén|0||EN|2|1\n",
            ["demo/documentos.txt"] =
                "CIDDOCUMENTO|CIDCONCEPTODOCUMENTO|CSERIEDO01|CFOLIO|CFECHA|CFECHAVENCIMIENTO|CIDCLIENTEPROVEEDOR|CRAZONSOCIAL|CIDAGENTE|CIDMONEDA|CTIPOCAM01|CREFEREN01|CSISTORIG|CNETO|CIMPUESTO1|CTOTAL|CPENDIENTE|CGASTO1|CGASTO2|CGASTO3|COBSERVACIONES|CTEXTOEXTRA1|CTEXTOEXTRA2|CTEXTOEXTRA3|CFECHAEXTRA\n" +
                "1|3|EN|1|1/5/2024 00:00:00:000|1/5/2024 00:00:00:000|3|Distribuidora Industrial SA|0|1|1|Compra inicial|0|19200|3072|22272|0|0|0|0|||||12/30/1899 00:00:00:000\n" +
                "2|1|FA|1|2/10/2024 00:00:00:000|3/11/2024 00:00:00:000|1|Abarrotes La Esperanza SA de CV|1|1|1||0|3400|544|3944|3944|0|0|0|||||12/30/1899 00:00:00:000\n" +
                "3|1|FA|2|3/1/2024 00:00:00:000|3/16/2024 00:00:00:000|2|Ferretería Hidalgo|0|1|1||0|1450|232|1682|1000|0|0|0|Pago parcial||||12/30/1899 00:00:00:000\n" +
                "4|2|PE|1|3/2/2024 00:00:00:000|3/2/2024 00:00:00:000|1|Abarrotes La Esperanza SA de CV|2|1|1||0|125|20|145|0|0|0|0|||||12/30/1899 00:00:00:000\n",
            ["demo/movimientos.txt"] =
                "CIDMOVIMIENTO|CIDDOCUMENTO|CNUMEROMOVIMIENTO|CIDPRODUCTO|CIDALMACEN|CUNIDADES|CPRECIO|CCOSTOCAPTURADO|CNETO|CIMPUESTO1|CTOTAL|CREFERENCIA|CFECHA|CAFECTAEXISTENCIA\n" +
                "1|1|1|1|1|1000|1.2|1.2|1200|192|1392||1/5/2024 00:00:00:000|1\n" +
                "2|1|2|2|1|20|900|900|18000|2880|20880||1/5/2024 00:00:00:000|1\n" +
                "3|2|1|1|1|200|2.5|0|500|80|580||2/10/2024 00:00:00:000|2\n" +
                "4|2|2|2|1|2|1450|0|2900|464|3364||2/10/2024 00:00:00:000|2\n" +
                "5|3|1|2|1|1|1450|0|1450|232|1682||3/1/2024 00:00:00:000|2\n" +
                "6|4|1|1|1|50|2.5|0|125|20|145||3/2/2024 00:00:00:000|0\n",
            ["demo/productos.txt"] =
                "CIDPRODUCTO|CCODIGOPRODUCTO|CNOMBREPRODUCTO|CTIPOPRODUCTO|CIDUNIDADBASE|CPRECIO1|CIMPUESTO1\n" +
                "1|P001|Tornillo hexagonal 1/4|1|1|2.5|16\n2|P002|Pintura vinílica blanca 19 L|1|2|1450|16\n3|S001|Servicio de entrega|3|3|250|16\n",
            ["demo/unidades.txt"] = "CIDUNIDAD|CNOMBREUNIDAD|CABREVIATURA|CDESPLIEGUE|CCLAVEINT|CCLAVESAT\n1|Pieza|pza|pz|H87|H87\n2|Cubeta|cubeta|cb|XBJ|XBJ\n3|Servicio|srv|sv|E48|E48\n",
            ["demo/valoresclasif.txt"] = "CIDVALORCLASIFICACION|CIDCLASIFICACION|CCODIGOVALORCLASIFICACION|CVALORCLASIFICACION\n1|7|MAY|Mayoreo\n2|7|MEN|Menudeo\n3|25|FER|Ferretería\n",
            ["demo/direcciones.txt"] =
                "CIDDIRECCION|CIDCATALOGO|CTIPOCATALOGO|CTIPODIRECCION|CNOMBRECALLE|CNUMEROEXTERIOR|CNUMEROINTERIOR|CCOLONIA|CCODIGOPOSTAL|CTELEFONO1|CEMAIL|CCIUDAD|CESTADO|CPAIS\n" +
                "1|1|1|0|Av. Juárez|120||Centro|64000|8181234567|compras@laesperanza.mx|Monterrey|Nuevo León|México\n",
        };

        /// <summary>
        /// Each call writes a separate full copy and returns its root. Deleting the folder is left
        /// to the caller.
        /// </summary>
        public static string Crea()
        {
            // A GUID in "N" format (no hyphens) makes the folder name unique under the temp path,
            // so concurrent or leftover copies do not collide.
            string raiz = Path.Combine(Path.GetTempPath(), "mgw-" + Guid.NewGuid().ToString("N"));
            foreach (var archivo in Archivos)
            {
                // Keys such as "demo/agentes.txt" keep "/" as written and are combined with the
                // root unchanged.
                string ruta = Path.Combine(raiz, archivo.Key);
                // The subfolder is created before writing. CreateDirectory does nothing when the
                // folder already exists, so the many "demo/" keys are harmless.
                Directory.CreateDirectory(Path.GetDirectoryName(ruta));
                // File.WriteAllText writes UTF-8 without a byte-order mark, which is the encoding
                // the accented names are stored in.
                File.WriteAllText(ruta, archivo.Value);
            }
            return raiz;
        }
    }
}
