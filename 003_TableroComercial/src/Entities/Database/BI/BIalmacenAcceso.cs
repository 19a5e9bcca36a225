namespace Tablero_Comercial.Entities.Database.BI
{
    /// <summary>
    /// Row of BI_Almacenes_CSI: whether a profile may see a warehouse, 1 yes and 0 no.
    /// </summary>
    class BIalmacenAcceso
    {
        public int IdProfile { get; set; }
        public int IdWarehouse { get; set; }
        public int Access { get; set; }
    }
}
