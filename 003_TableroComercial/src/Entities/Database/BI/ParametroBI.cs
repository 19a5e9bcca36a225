namespace Tablero_Comercial.Entities.Database.BI
{
    /// <summary>
    /// Row of BI_Parametros_CSI: the currency reports are shown in and whether it is the
    /// system's own currency.
    /// </summary>
    class ParametroBI
    {
        public int IdMoneda { get; set; }
        public bool MonedaSistema { get; set; }
    }
}
