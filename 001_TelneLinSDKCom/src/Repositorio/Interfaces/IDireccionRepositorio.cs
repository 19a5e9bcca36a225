/*
 * Contract that, given a client code, returns its Direccion or only its email string.
 */
using TelneLin.SDKCom.Modelos;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IDireccionRepositorio
    {
       Direccion ObtenerDireccion(string codCliente);
       string ObtenerEmail(string codCliente);
    }
}
