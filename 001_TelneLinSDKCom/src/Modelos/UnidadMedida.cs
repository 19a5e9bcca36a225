/*
 * Plain data holder with settable properties and no logic.
 */
namespace TelneLin.SDKCom.Modelos
{
    public class UnidadMedida
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string Abreviatura { get; set; }
        public string Despliegue { get; set; }
        public string ClaveSat { get; set; }
        public string ClaveSatComercioExterior { get; set; }
    }
}
