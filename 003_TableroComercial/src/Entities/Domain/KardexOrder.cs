/*
 * Three kardex ordering choices, with DateModelCaptureOrder as the default value.
 */
namespace Tablero_Comercial.Entities.Domain
{
    public enum KardexOrder
    {
        DateModelCaptureOrder,
        DateCaptureOrder,
        CaptureOrder
    }
}
