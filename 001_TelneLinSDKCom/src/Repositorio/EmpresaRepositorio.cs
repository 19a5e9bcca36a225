/*
 * Lists the companies the SDK reports by walking its company enumeration. FPosPrimerEmpresa fills
 * the id, name and path out-parameters for the first entry. FPosSiguienteEmpresa refills them for
 * each following entry until it returns nonzero.
 */
using TelneLin.SDKCom.Modelos;
using System.Collections.Generic;
using System.Text;

namespace TelneLin.SDKCom.Repositorio
{
    public class EmpresaRepositorio : Interfaces.IEmpresaRepositorio
    {
        public List<Empresa> ObternerEmpresas()
        {
            List<Empresa> empresas = new List<Empresa>();

            int aIdEmpresa = 0;
            var aNombreEmpresa = new StringBuilder(61);
            var aRutaEmpresa = new StringBuilder(254);

            var validar = Empresas.FPosPrimerEmpresa(ref aIdEmpresa, aNombreEmpresa, aRutaEmpresa);
            // A nonzero status on the first call yields an empty list.
            if (validar != 0)
                return empresas;

            var empresa = new Empresa
            {
                ID = aIdEmpresa,
                Nombre = aNombreEmpresa.ToString(),
                Ruta = aRutaEmpresa.ToString()
            };
            empresas.Add(empresa);

            while (Empresas.FPosSiguienteEmpresa(ref aIdEmpresa, aNombreEmpresa, aRutaEmpresa) == 0)
            {
                // A new Empresa is built for each entry, and ToString takes the reused buffers'
                // current text. Later refills therefore do not change earlier items.
                empresa = new Empresa
                {
                    ID = aIdEmpresa,
                    Nombre = aNombreEmpresa.ToString(),
                    Ruta = aRutaEmpresa.ToString()
                };
                empresas.Add(empresa);
            }

            return empresas;
        }
    }
}
