/*
 * Contract for reading ClienteProveedor records by numeric id or by string code, and for listing
 * them either filtered by a type number or unfiltered.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IClienteProveedorRepositorio
    {
        ClienteProveedor ObtenerClienteProveedorPorId(int id);
        ClienteProveedor ObtenerClienteProveedorPorCodigo(string codigo);
        List<ClienteProveedor> ObtenerClientesProveedores(int tipoCliente);
        List<ClienteProveedor> ObtenerClientesProveedores();
    }
}
