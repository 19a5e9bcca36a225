/*
 * Contract for ValorClasificacion lookups: one by id, one by clasificacionDe, numClasificacion and
 * value code, or lists, either unfiltered or selected by an id.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IValorClasificacionRepositorio
    {
        ValorClasificacion ObtenerValorPorId(int id);
        ValorClasificacion ObtenerValor(int clasificacionDe, int numClasificacion, string codigoValorClasificacion);
        List<ValorClasificacion> ObtenerValores();
        List<ValorClasificacion> ObtenerValoresPorId(int id);
    }
}
