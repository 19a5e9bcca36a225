/*
 * Contract for retrieving a list of Documento records without any filter.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IDocumentoRepositorio
    {
        List<Documento> ObternerDocumentos();
    }
}
