/*
 * Carries a classification's numeric id and its name as read from the database.
 */
namespace Tablero_Comercial.Entities.Database
{
    class AdmClasificacion
    {
        public int CIDCLASIFICACION { get; set; }
        public string CNOMBRECLASIFICACION { get; set; }
    }
}
