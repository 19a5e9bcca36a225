using TelneLin.SDKCom.Modelos;
using System.Text;

namespace TelneLin.SDKCom.Repositorio
{
    public class DireccionRepositorio : Interfaces.IDireccionRepositorio
    {
        /// <summary>
        /// Returns null when the SDK finds no address for this code with the second argument 0;
        /// otherwise returns the e-mail, which may be empty.
        /// </summary>
        public string ObtenerEmail(string codCliente)
        {
            var res = Direcciones.FBuscaDireccionCteProv(codCliente, 0);

            if (res == 0)
                return EstableceEmail();
            else
                return null;
        }

        private string EstableceEmail()
        {
            // The buffer holds up to 51 characters; a longer address would be cut to that length.
            var sCorreo = new StringBuilder(51);
            Direcciones.FLeeDatoDireccion("CEMAIL", sCorreo, 51);

            return sCorreo.ToString();
        }
    }
}
