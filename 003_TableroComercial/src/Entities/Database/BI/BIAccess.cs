namespace Tablero_Comercial.Entities.Database.BI
{
    /// <summary>
    /// Row of BI_Access_CSI: whether a profile has a permission on a report; report 0 holds the
    /// global permissions.
    /// </summary>
    class BIAccess
    {
        public int IdProfile { get; set; }
        public int IdReport { get; set; }
        public int IdPermission { get; set; }
        public bool Access { get; set; }
    }
}
