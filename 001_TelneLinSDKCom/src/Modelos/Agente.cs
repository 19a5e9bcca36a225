/*
 * Plain data holder with settable properties and no logic.
 */
namespace TelneLin.SDKCom.Modelos
{
    public class Agente
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public int Tipo { get; set; }
    }
}
