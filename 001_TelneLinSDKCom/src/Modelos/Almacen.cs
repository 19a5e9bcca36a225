/*
 * Plain data holder with settable properties and no logic.
 */
namespace TelneLin.SDKCom.Modelos
{
    public class Almacen
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
    }
}
