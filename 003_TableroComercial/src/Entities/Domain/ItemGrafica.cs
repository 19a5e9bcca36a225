namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Esta clase funciona a modo de modelo, con el fin de preparar los datos que son
    /// mostrados en las gráficas.
    /// </summary>
    internal class ItemGrafica
    {
        /// <summary>
        /// Este parámetro es el identificador, que representa en este caso, el último documento
        /// a vender.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Es el valor que contiene el item para graficarse.
        /// </summary>
        public double Value { get; set; }
        /// <summary>
        /// Es la descripción del item, la cual se usa para 
        /// las gráficas.
        /// </summary>
        public string Description { get; set; }
    }
}
