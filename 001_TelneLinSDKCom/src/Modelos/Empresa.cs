/*
 * Plain data holder with settable properties and no logic.
 */
namespace TelneLin.SDKCom.Modelos
{
    public class Empresa
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string Ruta { get; set; }
    }
}
