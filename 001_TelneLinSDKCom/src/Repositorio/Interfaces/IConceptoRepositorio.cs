/*
 * Contract that fetches one ConceptoDocumento by its numeric id.
 */
using TelneLin.SDKCom.Modelos;

namespace TelneLin.SDKCom.Repositorio.Interfaces
{
    public interface IConceptoRepositorio
    {
        ConceptoDocumento ObtenerConceptoPorId(int id);
    }
}
