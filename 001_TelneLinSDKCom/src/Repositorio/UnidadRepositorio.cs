/*
 * Finds units of measure through lookups and cursor moves on the vendor API's current unit record,
 * then copies that record's fields into a UnidadMedida. Every public method first positions the
 * shared current record, by id, by name or at the first entry, and only then calls
 * EstableceUnidad. EstableceUnidad reads whatever record is current, so the reads always follow
 * the last positioning call.
 */
using TelneLin.SDKCom.Modelos;
using TelneLin.SDKCom.Repositorio.Interfaces;
using System.Collections.Generic;
using System.Text;

namespace TelneLin.SDKCom.Repositorio
{
    public class UnidadRepositorio:IUnidadRepositorio
    {
        public UnidadMedida ObtenerUnidadPorId(int id)
        {
            int resultado = UnidadesDeMedida.FBuscaIdUnidad(id);

            // Any result other than 0 gives null, and no fields are read in that case.
            return resultado == 0 ? EstableceUnidad() : null;
        }
        public UnidadMedida ObtenerUnidadPorNombre(string nombreUnidad)
        {
            int resultado = UnidadesDeMedida.FBuscaUnidad(nombreUnidad);

            return resultado == 0 ? EstableceUnidad() : null;
        }
        public List<UnidadMedida> ObtenerUnidades()
        {
            var meds = new List<UnidadMedida>();

            UnidadesDeMedida.FPosPrimerUnidad();
            meds.Add(EstableceUnidad());

            // Each loop pass adds the record it just moved to, and the loop stops once a move
            // returns nonzero or the end flag reads 1.
            while (UnidadesDeMedida.FPosSiguienteUnidad() == 0)
            {                
                meds.Add(EstableceUnidad());

                if (UnidadesDeMedida.FPosEOFUnidad() == 1)
                {
                    break;
                }
                
            }          
            

            return meds;
        }
        private UnidadMedida EstableceUnidad()
        {
            // Each capacity matches the length passed to the corresponding read call below.
            StringBuilder idUnidad = new StringBuilder(12);
            StringBuilder nombre = new StringBuilder(61);
            StringBuilder abreviatura = new StringBuilder(4);
            StringBuilder despliegue = new StringBuilder(4);
            StringBuilder claveInt = new StringBuilder(4);
            StringBuilder claveSat = new StringBuilder(4);


            UnidadesDeMedida.FLeeDatoUnidad("CIDUNIDAD", idUnidad, 12);
            UnidadesDeMedida.FLeeDatoUnidad("CNOMBREUNIDAD", nombre, 61);
            UnidadesDeMedida.FLeeDatoUnidad("CABREVIATURA", abreviatura, 4);
            UnidadesDeMedida.FLeeDatoUnidad("CDESPLIEGUE", despliegue, 4);
            UnidadesDeMedida.FLeeDatoUnidad("CCLAVEINT", claveInt, 4);
            UnidadesDeMedida.FLeeDatoUnidad("CCLAVESAT", claveSat, 4);

            // int.Parse throws if the id text is empty or not a whole number.
            return new UnidadMedida
            {
                ID = int.Parse(idUnidad.ToString()),
                Nombre = nombre.ToString(),
                Abreviatura = abreviatura.ToString(),
                Despliegue = despliegue.ToString(),
                ClaveSat = claveInt.ToString(),
                ClaveSatComercioExterior = claveSat.ToString()
            };
        }
    }
}
