using System.Collections.Generic;

namespace Tablero_Comercial.Entities.Domain
{ 
    /// <summary>
    /// Esta clase representa el documento de una transacción, tiene información sobre cada
    /// documento realizado. Al hablar de documentos, se habla de ventas, cotizaciones,
    /// pedidos, facturas, etc.
    /// </summary>
    internal class Document
    {
        /// <summary>
        /// Datos del documento, (estos datos se repiten en ciertos sitios, por lo que, se
        /// han abstraido en una clase).
        /// </summary>
        public DocumentUtility DocumentData { get; set;}
        /// <summary>
        /// Todos los movimientos que ha tenido un documento, pueden haber
        /// dos o más artículos facturados.
        /// </summary>
        public List<Movement> Movements { get; set; }
    }
}
