namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Esta clase representa un modelo de documento.
    /// </summary>
    internal class ModelDocument
    {
        /// <summary>
        /// El nombre del modelo.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Un valor asociado al nombre, un identificador del nombre.
        /// </summary>
        public string Value { get; set; }
    }
}
