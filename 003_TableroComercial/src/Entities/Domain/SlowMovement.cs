using System;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Slow-moving stock row by product, warehouse and purchase document.
    /// </summary>
    class SlowMovement
    {
        #region Helpers
        /// <summary>
        /// ID del producto.
        /// </summary>
        public int IdProduct { get; set; }

        /// <summary>
        /// Código del producto.
        /// </summary>
        public string CodeProduct { get; set; }

        /// <summary>
        /// Nombre del producto.
        /// </summary>
        public string NameProduct { get; set; }

        /// <summary>
        /// ID del almacén.
        /// </summary>
        public int IdStore { get; set; }

        /// <summary>
        /// Código del almacén.
        /// </summary>
        public string CodeStore { get; set; }

        /// <summary>
        /// Nombre del almacén.
        /// </summary>
        public string NameStore { get; set; }

        /// <summary>
        /// ID del documento.
        /// </summary>
        public int IdDocument { get; set; }

        /// <summary>
        /// Fecha.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Compra conformado serie/folio.
        /// </summary>
        public string BuySerieFolio { get; set; }

        /// <summary>
        /// Existencia inicial.
        /// </summary>
        public double InitialExistence { get; set; }

        /// <summary>
        /// Existencia entrante.
        /// </summary>
        public double Icome { get; set; }

        /// <summary>
        /// Existencia saliente.
        /// </summary>
        public double Output { get; set; }

        /// <summary>
        /// Porcentaje de rotación.
        /// </summary>
        public double Percentage { get; set; }

        /// <summary>
        /// Existencia actual.
        /// </summary>
        public double Existence { get; set; }

        /// <summary>
        /// Costo.
        /// </summary>
        public double Cost { get; set; }
        #endregion
    }
}
