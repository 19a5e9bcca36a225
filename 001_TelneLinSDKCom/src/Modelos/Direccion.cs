/*
 * Plain data holder with settable properties and no logic.
 */
namespace TelneLin.SDKCom.Modelos
{
    /// <summary>
    /// Every field except Id and TipoDireccion is a string, so street numbers and postal codes keep
    /// leading zeros and letters as entered; no property checks or formats its value.
    /// </summary>
    public class Direccion
    {
        public int Id { get; set; }
        public int TipoDireccion { get; set; }
        public string NombreCalle { get; set; }
        public string NumeroExterior { get; set; }
        public string NumeroInterior { get; set; }
        public string Colonia { get; set; }
        public string CodigoPostal { get; set; }
        public string Telefono1 { get; set; }
        public string Email { get; set; }
        public string Ciudad { get; set; }
        public string Estado { get; set; }
        public string Pais { get; set; }
    }
}
