namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Clase que representa los datos de un cliente.
    /// </summary>
    internal class Custumer
    {
        /// <summary>
        /// Identificador.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Código del cliente.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Nombre del cliente.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Los días de credito.
        /// </summary>
        public int CreditDays { get; set; }
        /// <summary>
        /// El límite de crédito, (es dinero).
        /// </summary>
        public double CreditLimit { get; set; }
    }
}
