namespace Tablero_Comercial.Domain
{
    /// <summary>
    /// Product status the kardex queries take: all, active or inactive products.
    /// </summary>
    enum TypeProduc
    {
        AllProduc,
        Activo,
        Desactivo
    }
}
