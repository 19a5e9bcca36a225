namespace Tablero_Comercial.Entities.Reports.Auxiliars
{
    /// <summary>
    /// Lot or customs column of the by-warehouse inventory worksheet, filled from the product's lot
    /// layers; Coordinates is its column letter, empty when the sheet leaves it out.
    /// </summary>
    internal class WSInvStoreLoteAux : HeaderPropertyBase
    {
        public string Coordinates { get; set; } = string.Empty;
    }
}
