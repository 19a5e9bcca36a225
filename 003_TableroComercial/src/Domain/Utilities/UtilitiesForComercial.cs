/*
 * Holds fixed lookup tables that turn numeric codes stored with commercial records into Spanish
 * display labels: one for payment methods and one for export additional-information keys. It also
 * holds an enum whose values are distinct powers of two. Nothing here is computed; callers read
 * the tables by key and combine or test the enum values bitwise.
 */
using System.Collections.Generic;

namespace Tablero_Comercial.Domain.Utilities
{
    //Utilities tips: MÉTODOS DE PAGO
    // Similar: https://www.sat.gob.mx/sala_de_prensa/boletines/sat_cfdi3.3/Cat_2025_Catalogos_Mayo.pdf 
    //https://www.sat.gob.mx/sala_de_prensa/boletines/sat_cfdi3.3/Cat_2024_Catalogos_Octubre.pdf
    // https://www.sat.gob.mx/sala_de_prensa/boletines/sat_cfdi3.3/Cat_2021_Catalogos_Septiembre.xlsx

    internal class UtilitiesForComercial
    {
        /// <summary>
        /// Keys are not contiguous (7, 9 to 11, 16, 18 to 22 and 32 to 98 are absent), so indexing
        /// with an unlisted code throws KeyNotFoundException; use TryGetValue when the code comes
        /// from stored data.
        /// </summary>
        public static readonly Dictionary<int, string> PaymentWay_CMETODOPAGO = new Dictionary<int, string>()
        {
            { 1, "Efectivo" },
            { 2, "Cheque Nominativo" },
            { 3, "Transferencia electrónica de fondos" },
            { 4, "Tarjeta de crédito" },
            { 5, "Monedero electrónico" },
            { 6, "Dinero electrónico" },
            { 8, "Vales de despensa" },
            { 12, "Dación en pago" },
            { 13, "Pago por subrogación" },
            { 14, "Pago por consignación" },
            { 15, "Condonación" },
            { 17, "Compensación" },
            { 23, "Novación" },
            { 24, "Confusión" },
            { 25, "Remisión de deuda" },
            { 26, "Prescripción o caducidad" },
            { 27, "A satisfación del acreedor" },
            { 28, "Tarjeta de débito" },
            { 29, "Tarjeta de servicios" },
            { 30, "Aplicación de anticipos" },
            { 31, "Intermediario de pagos" },
            { 99, "Por definir" }
        };
        // https://www.sat.gob.mx/sala_de_prensa/boletines/sat_cfdi3.3/Cat_2020_Catalogos_Juniopdf.pdf
        //https://www.sat.gob.mx/consultas/47995/consultar-tabla-relacion-de-cce
        // https://www.sat.gob.mx/asistencia_fiscal/42417_cuadro-de-atencion-audiencias-y-tramites-en-materia-de-comercio-exterior
               // https://www.sat.gob.mx/sala_de_prensa/boletines/sat_cfdi3.3/Cat_2021_Catalogos_Septiembre.xlsx
        // Utilities tips: Claves de información adicional para exportación
        public static readonly Dictionary<int, string> AddInfo_Export = new Dictionary<int, string>()
        {
            { 1, "No Aplica" },
            { 2, "Definitiva con clave A1" },
            { 3, "Temporal" },
            { 4, "Definitiva con clave distinta a A1 o cuando no existe enajenación en términos del CFF" }
        };

        /// <summary>
        /// Each member is a separate bit (1, 2, 4, 8, 16), so several fit in one value: Series |
        /// Lotes gives 20, and (value &amp; Pedimentos) != 0 tests one bit. Without a Flags
        /// attribute, ToString on 20 returns "20" rather than member names.
        /// </summary>
        public enum CCONTROLEXISTENCIA
        {
            Unidades = 1,
            Caracteristicas = 2,
            Series = 4,
            Pedimentos = 8,
            Lotes = 16
        }
    }
}
