/*
 * Contract for reading the list of Almacen records, taking no filter.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IAlmacenRepositorio
    {
        List<Almacen> ObtenerAlmacenes();
    }
}
