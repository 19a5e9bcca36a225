namespace Tablero_Comercial.Domain
{
    /// <summary>
    /// Scope of kit products the kardex queries take; Any does not restrict them.
    /// </summary>
    enum TypeScopeProductCKit
    {
        Any
    }
}
