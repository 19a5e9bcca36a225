/*
 * Reads products from the SDK's single current product record: FBuscaIdProducto, FBuscaProducto
 * and the FPos calls move that record, and EstableceProducto reads whichever record is current, so
 * it must follow a positioning call that returned 0. Lookups return null when positioning fails,
 * while the stock query throws on a nonzero code with the SDK's error text. Because the record is
 * shared, a lookup made during a walk moves the walk too.
 */
using TelneLin.SDKCom.Modelos;
using TelneLin.SDKCom.Repositorio.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;

namespace TelneLin.SDKCom.Repositorio
{
    /// <summary>
    /// Reads products through the SDK's shared product cursor, and their stock.
    /// </summary>
    public class ProductoRepositorio : IProductoRepositorio
    {
        public Producto ObtenerProductoPorId(int id)
        {
            // 0 means the record was found and is now current; any other code gives null.
            var res = Productos.FBuscaIdProducto(id);

            if (res == 0)
                return EstableceProducto();
            else
                return null;
        }

        public Producto ObtenerProductoPorCodigo(string codigo)
        {
            var res = Productos.FBuscaProducto(codigo);

            if (res == 0)
                return EstableceProducto();
            else
                return null;
        }

        /// <summary>
        /// Returns an empty list if the first positioning call fails; otherwise walks until a move
        /// returns nonzero or the end flag reads 1.
        /// </summary>
        public List<Producto> ObtenerProductos()
        {
            List<Producto> productos = new List<Producto>();

            if (Productos.FPosPrimerProducto() != 0)
                return productos;

            productos.Add(EstableceProducto());
            // Each successful move adds its record before the end flag is checked, so the last
            // product is added once and the loop then stops.
            while (Productos.FPosSiguienteProducto() == 0)
            {
                productos.Add(EstableceProducto());

                if (Productos.FPosEOFProducto() == 1)
                    break;
            }

            return productos;
        }

        public double ObternerExistenciaProducto(string aCodigoProducto, string aCodigoAlmacen, string aAnio, string aMes, string aDia)
        {
            double existencia = 0;
            // existencia is filled through ref and is only returned when the code is 0.
            int x = Productos.FRegresaExistencia(aCodigoProducto, aCodigoAlmacen, aAnio, aMes, aDia, ref existencia);
            if (x != 0)
            {
                throw new Exception(string.Format("Error al obtener la existencia: {0}", General.RError(x)));
            }

            return existencia;
        }

        private Producto EstableceProducto()
        {
            // Each buffer's capacity equals the length passed to FLeeDatoProducto, e.g. 31 for the
            // code field.
            var sIDPRODUCTO = new StringBuilder(12);
            var sCODIGO = new StringBuilder(31);
            var sNOMBRE = new StringBuilder(61);
            var sTIPO = new StringBuilder(7);
            var sIDUNIDADBASE = new StringBuilder(12);
            var sPRECIO1 = new StringBuilder(21);

            Productos.FLeeDatoProducto("CIDPRODUCTO", sIDPRODUCTO, 12);
            Productos.FLeeDatoProducto("CCODIGOPRODUCTO", sCODIGO, 31);
            Productos.FLeeDatoProducto("CNOMBREPRODUCTO", sNOMBRE, 61);
            Productos.FLeeDatoProducto("CTIPOPRODUCTO", sTIPO, 7);
            Productos.FLeeDatoProducto("CIDUNIDADBASE", sIDUNIDADBASE, 12);
            // A missing or non-numeric price reads as 0, because TryParse is used here rather than
            // Parse.
            Productos.FLeeDatoProducto("CPRECIO1", sPRECIO1, 21);

            // Id, Tipo and IdUnidadBase use int.Parse and throw on empty or non-numeric values.
            return new Producto
            {
                Id = int.Parse(sIDPRODUCTO.ToString()),
                Codigo = sCODIGO.ToString(),
                Nombre = sNOMBRE.ToString(),
                Tipo = int.Parse(sTIPO.ToString()),
                IdUnidadBase = int.Parse(sIDUNIDADBASE.ToString()),
                Precio1 = double.TryParse(sPRECIO1.ToString(), out double precio) ? precio : 0
            };
        }
    }
}
