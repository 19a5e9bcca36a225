namespace Tablero_Comercial.Entities.Database.BI
{
    /// <summary>
    /// Row of BI_Permission_CSI; Type is the permission's kind code, such as "A".
    /// </summary>
    class BIPermission
    {
        public int IdPermission { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
    }
}
