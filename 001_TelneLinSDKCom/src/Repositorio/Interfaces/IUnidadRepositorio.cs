/*
 * Contract for UnidadMedida lookups by numeric id or by name, and for listing units with no
 * filter.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IUnidadRepositorio
    {
        UnidadMedida ObtenerUnidadPorId(int id);
        UnidadMedida ObtenerUnidadPorNombre(string nombreUnidad);
        List<UnidadMedida> ObtenerUnidades();
    }
}
