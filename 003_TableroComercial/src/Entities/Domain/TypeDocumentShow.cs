using System;
using System.ComponentModel;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Document models a report reads, as flags: each flag is 1 shifted by the model id stored in
    /// CIDDOCUMENTODE, so (TypeDocumentShow)(1 &lt;&lt; 4) is Factura.
    /// </summary>
    [Flags]
    public enum TypeDocumentShow
    {
        [Description("Remisión")]
        Remision = 1 << 3,
        [Description("Factura")]
        Factura = 1 << 4,
        [Description("Devolución de factura")]
        DevolucionFactura = 1 << 5,
        [Description("Devolución de remisión")]
        DevolucionRemision = 1 << 6,
        [Description("Compra")]
        Compra = 1 << 19
    }

    /// <summary>
    /// Which warehouses a report reads: those the user's profile may see, or the ones chosen in
    /// the form.
    /// </summary>
    [Flags]
    public enum TypeStorageShow
    {
        [Description("Almacenes permitidos al perfil del usuario")]
        ProfileWarehouses = 1,
        [Description("Almacenes seleccionados")]
        SelectedWarehouses = 2
    }
}
