namespace Tablero_Comercial.Entities.Database.BI
{
    /// <summary>
    /// Row of BI_Report_CSI: a report that permissions are granted on.
    /// </summary>
    class BIReport
    {
        public int IdReport { get; set; }
        public string Description { get; set; }
    }
}
