/*
 * Exposes a header height and the current page's title as settable properties.
 */
namespace Tablero_Comercial.Domain.UseCases
{
    interface IPageEvent
    {
        double HeaderSheetHeight { get; set; }
        string TitleInPageCurrent { get; set; }
    }
}
