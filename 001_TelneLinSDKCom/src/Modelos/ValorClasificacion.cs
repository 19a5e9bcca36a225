/*
 * Plain data holder with settable properties and no logic.
 */
namespace TelneLin.SDKCom.Modelos
{
    public class ValorClasificacion
    {
        public int ID { get; set; }
        public int IdClasificacion { get; set; }
        public string Codigo { get; set; }
        public string Valor { get; set; }
    }
}
