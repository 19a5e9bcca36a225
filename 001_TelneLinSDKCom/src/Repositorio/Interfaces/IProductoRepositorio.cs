/*
 * Product lookups by id, code or full list, plus a stock figure for a product and warehouse code
 * on a date given as year, month and day strings.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IProductoRepositorio
    {
        Producto ObtenerProductoPorId(int id);
        Producto ObtenerProductoPorCodigo(string codigo);
        List<Producto> ObtenerProductos();
        double ObternerExistenciaProducto(string aCodigoProducto, string aCodigoAlmacen, string aAnio, string aMes, string aDia);
    }
}
