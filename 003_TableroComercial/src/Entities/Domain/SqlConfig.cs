/*
 * SQL Server connection settings; the server defaults to localhost and the database to a fixed
 * name.
 */
namespace Tablero_Comercial.Entities.Domain
{
    class SqlConfig
    {
        public string Server { get; set; } = "localhost";

        public string Instance { get; set; }

        public string DataBase { get; set; } = "CompacWAdmin";

        public string User { get; set; }

        public string Password { get; set; }
    }
}
