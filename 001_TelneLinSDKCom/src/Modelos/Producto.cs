/*
 * Plain data holder with settable properties and no logic.
 */
namespace TelneLin.SDKCom.Modelos
{
    public class Producto
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public int Tipo { get; set; }
        public int IdUnidadBase { get; set; }
        public double Precio1 { get; set; }
    }
}
