namespace Tablero_Comercial.Entities.Reports.Auxiliars
{
    /// <summary>
    /// Lot or customs column of the global inventory worksheet, filled from the product's lot
    /// layers; Coordinates is its column letter, empty when the sheet leaves it out.
    /// </summary>
    internal class WSInvGblLoteAux : HeaderPropertyBase
    {
        public string Coordinates { get; set; } = string.Empty;
    }
}
