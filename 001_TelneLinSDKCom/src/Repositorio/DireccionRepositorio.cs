/*
 * Loads an address and its e-mail from the SDK's address cursor. Both public methods search with
 * the given code and 0 as the second argument. On status 0 they read fields of the record that
 * search leaves current. EstableceDireccion calls EstableceEmail, so the e-mail comes from the
 * same record before anything moves the cursor.
 */
using TelneLin.SDKCom.Modelos;
using System.Text;

namespace TelneLin.SDKCom.Repositorio
{
    public class DireccionRepositorio : Interfaces.IDireccionRepositorio
    {
        /// <summary>
        /// Same search as ObtenerEmail: the address of type 0 of this code, or null when the SDK
        /// finds none.
        /// </summary>
        public Direccion ObtenerDireccion(string codCliente)
        {
            var res = Direcciones.FBuscaDireccionCteProv(codCliente, 0);

            if (res == 0)
                return EstableceDireccion();
            else
                return null;
        }

        /// <summary>
        /// Returns null on a nonzero search status. Otherwise it returns only the CEMAIL field,
        /// without building a Direccion.
        /// </summary>
        public string ObtenerEmail(string codCliente)
        {
            var res = Direcciones.FBuscaDireccionCteProv(codCliente, 0);

            if (res == 0)
                return EstableceEmail();
            else
                return null;
        }

        /// <summary>
        /// Copies the current address record, passing each buffer's capacity as its read length. Id
        /// and TipoDireccion go through int.Parse and throw FormatException on non-integer text.
        /// Street numbers, postal code and phone stay as strings.
        /// </summary>
        private Direccion EstableceDireccion()
        {
            var sID = new StringBuilder(12);
            var sTIPODIRECCION = new StringBuilder(7);
            var sCALLE = new StringBuilder(61);
            var sNUMEROEXTERIOR = new StringBuilder(7);
            var sNUMEROINTERIOR = new StringBuilder(7);
            var sCOLONIA = new StringBuilder(61);
            var sCODIGOPOSTAL = new StringBuilder(7);
            var sTELEFONO1 = new StringBuilder(16);
            var sCIUDAD = new StringBuilder(61);
            var sESTADO = new StringBuilder(61);
            var sPAIS = new StringBuilder(61);

            Direcciones.FLeeDatoDireccion("CIDDIRECCION", sID, 12);
            Direcciones.FLeeDatoDireccion("CTIPODIRECCION", sTIPODIRECCION, 7);
            Direcciones.FLeeDatoDireccion("CNOMBRECALLE", sCALLE, 61);
            Direcciones.FLeeDatoDireccion("CNUMEROEXTERIOR", sNUMEROEXTERIOR, 7);
            Direcciones.FLeeDatoDireccion("CNUMEROINTERIOR", sNUMEROINTERIOR, 7);
            Direcciones.FLeeDatoDireccion("CCOLONIA", sCOLONIA, 61);
            Direcciones.FLeeDatoDireccion("CCODIGOPOSTAL", sCODIGOPOSTAL, 7);
            Direcciones.FLeeDatoDireccion("CTELEFONO1", sTELEFONO1, 16);
            Direcciones.FLeeDatoDireccion("CCIUDAD", sCIUDAD, 61);
            Direcciones.FLeeDatoDireccion("CESTADO", sESTADO, 61);
            Direcciones.FLeeDatoDireccion("CPAIS", sPAIS, 61);

            return new Direccion
            {
                Id = int.Parse(sID.ToString()),
                TipoDireccion = int.Parse(sTIPODIRECCION.ToString()),
                NombreCalle = sCALLE.ToString(),
                NumeroExterior = sNUMEROEXTERIOR.ToString(),
                NumeroInterior = sNUMEROINTERIOR.ToString(),
                Colonia = sCOLONIA.ToString(),
                CodigoPostal = sCODIGOPOSTAL.ToString(),
                Telefono1 = sTELEFONO1.ToString(),
                Email = EstableceEmail(),
                Ciudad = sCIUDAD.ToString(),
                Estado = sESTADO.ToString(),
                Pais = sPAIS.ToString()
            };
        }

        private string EstableceEmail()
        {
            // Reads CEMAIL from whichever address record is current, so a successful search must
            // come first.
            var sCorreo = new StringBuilder(51);
            Direcciones.FLeeDatoDireccion("CEMAIL", sCorreo, 51);

            return sCorreo.ToString();
        }
    }
}
