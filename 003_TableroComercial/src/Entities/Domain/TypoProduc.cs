/*
 * Product type filter; AllProduc is first and is therefore the default value.
 */
namespace Tablero_Comercial.Entities.Domain
{
    public enum TypoProduc
    {
        AllProduc,
        Product,
        Packages,
        ProductPackages,
        Service
    }
}
