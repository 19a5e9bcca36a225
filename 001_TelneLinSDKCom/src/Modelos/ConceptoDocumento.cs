/*
 * Plain data holder with settable properties and no logic.
 */
namespace TelneLin.SDKCom.Modelos
{
    public class ConceptoDocumento
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool EsCfd { get; set; }
        public string VersionEsquemaSat { get; set; }
    }
}
