/*
 * Contract for retrieving a list of Empresa records without any filter.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IEmpresaRepositorio
    {
        List<Empresa> ObternerEmpresas();
    }
}
