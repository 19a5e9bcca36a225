using Tablero_Comercial.UI.Dashboard.SalesandTops;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Movement line with amounts from Amount.
    /// </summary>
    class Movement : Amount
    {
        #region Helpers
        public int Id { get; set; }

        /// <summary>
        /// ID del producto.
        /// </summary>
        public int IdProduct { get; set; }

        /// <summary>
        /// Clave del producto.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Nombre del producto.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Unidades del producto - valor fraccionario -.
        /// </summary>
        public double Units { get; set; }

        /// <summary>
        /// En cuál documento modelo se encuentra.
        /// </summary>
        public int ModelDocument { get; set; }

        /// <summary>
        /// Afecta almacén.
        /// </summary>
        public int AffectsStocks { get; set; }

        /// <summary>
        /// Modo de visualización del Movimiento.
        /// </summary>
        public int HiddenMovement { get; set; }

        /// <summary>
        /// Unidades pendientes de surtir.
        /// </summary>
        public double PendingUnits { get; set; }

        /// <summary>
        /// Unidad de medida del producto.
        /// </summary>
        public string UnitOfMeasurement { get; set; }

        /// <summary>
        /// Surtido es al documento registrado de este movento.
        /// </summary>
        public double DestinationDocument { get; set; }

        /// <summary>
        /// Devolución es al documento registrado en este movimiento.
        /// </summary>
        public double ReturnDocument { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Utility = SalesAmount − Discount − AmountCost; Margin = Utility / net sale. Example:
        /// 1000 sale, 100 discount, 600 cost give Utility 300 and Margin 0.333. A net sale of zero
        /// gives NaN or infinity.
        /// </summary>
        public void CalculateProps()
        {
            Utility = this.SalesAmount - this.Discount - this.AmountCost;

            Margin = Utility / (SalesAmount - Discount);
        }
        #endregion
    }
}
