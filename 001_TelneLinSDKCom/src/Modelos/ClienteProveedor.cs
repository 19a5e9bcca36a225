/*
 * Plain data holder with settable properties and no logic.
 */
namespace TelneLin.SDKCom.Modelos
{
    public class ClienteProveedor
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public string RazonSocial { get; set; }
        public string RFC { get; set; }
        public int IdValorClasificacionCliente1 { get; set; }
        public int CodigoAgenteVenta { get; set; }
    }
}
