namespace Tablero_Comercial.Entities.Database.Comercial
{
    /// <summary>
    /// User of the RepositorioAdminPAQ database: its id, access level and login key.
    /// </summary>
    class CAC10000
    {
        public int IDUSUARIO { get; set; }
        public int NIVEL { get; set; }
        public string CLAVE { get; set; }
    }
}
