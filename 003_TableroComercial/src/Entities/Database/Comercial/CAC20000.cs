namespace Tablero_Comercial.Entities.Database.Comercial
{
    /// <summary>
    /// Process permission of a level in RepositorioAdminPAQ; ESTADO above zero grants it.
    /// </summary>
    class CAC20000
    {
        public string PROCESO { get; set; }
        public int ESTADO { get; set; }
    }
}
