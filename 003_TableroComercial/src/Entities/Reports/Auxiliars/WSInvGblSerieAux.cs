namespace Tablero_Comercial.Entities.Reports.Auxiliars
{
    /// <summary>
    /// Serie column of the global inventory worksheet; Visible tells whether the sheet shows it.
    /// </summary>
    internal class WSInvGblSerieAux : HeaderPropertyBase
    {
        public bool Visible { get; set; }
    }
}
