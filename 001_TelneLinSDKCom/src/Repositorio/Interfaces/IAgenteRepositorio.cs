/*
 * Agent lookups: one Agente by id, or a list selected by an id argument.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IAgenteRepositorio
    {
        Agente ObtenerAgentePorId(int id);
        List<Agente> ObtenerAgentes(int id);
    }
}
