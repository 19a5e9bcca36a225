namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// A named item of a list of unique worksheets: Name names the sheet and Color carries the
    /// text that tells it apart.
    /// </summary>
    internal class Well
    {
        public string Name { get; set; }
        public string Color { get; set; }
    }
}
