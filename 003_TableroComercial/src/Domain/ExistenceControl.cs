using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.Domain
{
    /// <summary>
    /// Existence controls of a product that split its kardex rows by document, with the
    /// CCONTROLEXISTENCIA values of CONTPAQi.
    /// </summary>
    enum ExistenceControl
    {
        Series = (int)UtilitiesForComercial.CCONTROLEXISTENCIA.Series,
        Pedimentos = (int)UtilitiesForComercial.CCONTROLEXISTENCIA.Pedimentos
    }
}
