/*
 * Looks up classification values through the vendor API's current value record and copies its
 * fields into ValorClasificacion objects. Each public method first positions that shared record,
 * by classification, number and code, by value id, or at the first entry, and then reads it with
 * EstablecerValor. Reads therefore always reflect the last positioning call. ObtenerValoresPorId
 * walks every record and keeps only those whose classification id matches.
 */
using TelneLin.SDKCom.Modelos;
using TelneLin.SDKCom.Repositorio.Interfaces;
using System.Collections.Generic;
using System.Text;

namespace TelneLin.SDKCom.Repositorio
{
    public class ValorClasificacionRepositorio : IValorClasificacionRepositorio
    {
        public ValorClasificacion ObtenerValor(int clasificacionDe, int numClasificacion, string codigoValorClasificacion)
        {
            int resultado = ValorDeClasificaciones.FBuscaClasificacion(clasificacionDe, numClasificacion, codigoValorClasificacion);

            // Only a result of 0 leads to reading the record; anything else returns null.
            return resultado == 0 ? EstablecerValor() : null;
        }
        public ValorClasificacion ObtenerValorPorId(int id)
        {
            int resultado = ValorDeClasificaciones.FBuscaIdValorClasif(id);

            return resultado == 0 ? EstablecerValor() : null;
        }
        public List<ValorClasificacion> ObtenerValores()
        {
            var valores = new List<ValorClasificacion>();

            ValorDeClasificaciones.FPosPrimerValorClasif();

            valores.Add(EstablecerValor());

           
            // Each successful move adds the newly current record, and the walk ends when a move
            // returns nonzero or the end flag reads 1 after adding.
            while (ValorDeClasificaciones.FPosSiguienteValorClasif() == 0)
            {
                valores.Add(EstablecerValor());
                if (ValorDeClasificaciones.FPosEOFValorClasif() == 1)
                {                    
                    break;
                }
                
            }
           

            return valores;
        }
        /// <summary>
        /// Filters on CIDCLASIFICACION, the classification id, not on the value id that
        /// ObtenerValorPorId uses.
        /// </summary>
        public List<ValorClasificacion> ObtenerValoresPorId(int id)
        {
            var valores = new List<ValorClasificacion>();

            StringBuilder idClasificacion = new StringBuilder(12);

            ValorDeClasificaciones.FPosPrimerValorClasif();

            ValorDeClasificaciones.FLeeDatoValorClasif("CIDCLASIFICACION", idClasificacion, 12);

            // Matching compares text: for id 5, a field reading "5" matches while "05" would not.
            if (id.ToString() == idClasificacion.ToString())
            {
                valores.Add(EstablecerValor());
            }							

            while (ValorDeClasificaciones.FPosSiguienteValorClasif() == 0)
            {
                // The same buffer is reused, and each read overwrites it with the current record's
                // classification id.
                ValorDeClasificaciones.FLeeDatoValorClasif("CIDCLASIFICACION", idClasificacion, 12);

                if (id.ToString() == idClasificacion.ToString())
                {
                    valores.Add(EstablecerValor());
                }

                if (ValorDeClasificaciones.FPosEOFValorClasif() == 1)
                {
                    break;
                }
            }

            return valores;
        }


        private ValorClasificacion EstablecerValor()
        {
            StringBuilder idValor = new StringBuilder(12);
            StringBuilder idClasificacion = new StringBuilder(12);
            StringBuilder codigo = new StringBuilder(4);
            StringBuilder valor = new StringBuilder(61);



            ValorDeClasificaciones.FLeeDatoValorClasif("CIDVALORCLASIFICACION", idValor, 12);
            ValorDeClasificaciones.FLeeDatoValorClasif("CIDCLASIFICACION", idClasificacion, 12);
            ValorDeClasificaciones.FLeeDatoValorClasif("CCODIGOVALORCLASIFICACION", codigo, 4);
            ValorDeClasificaciones.FLeeDatoValorClasif("CVALORCLASIFICACION", valor, 61);



            // int.Parse throws if either id field's text is not a whole number.
            return new ValorClasificacion
            {
                ID = int.Parse(idValor.ToString()),
                IdClasificacion = int.Parse(idClasificacion.ToString()),
                Codigo = codigo.ToString(),
                Valor = valor.ToString(),
            };
        }
    }
}
