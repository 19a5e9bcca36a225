namespace Tablero_Comercial.Entities.Reports.Auxiliars
{
    /// <summary>
    /// Serie column of the by-warehouse inventory worksheet; Visible tells whether the sheet shows it.
    /// </summary>
    internal class WSInvStoreSerieAux : HeaderPropertyBase
    {
        public bool Visible { get; set; }
    }
}
