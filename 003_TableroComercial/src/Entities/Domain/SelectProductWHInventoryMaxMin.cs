using System;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Row for choosing products per warehouse and applying suggested minimum and maximum stock.
    /// </summary>
    class SelectProductWHInventoryMaxMin: VisualEntityBase, ICloneable
    {
        #region Helpers

        private bool? _isChecked;

        /// <summary>
        /// Propiedad que alterna la interfaz para activar o no el control.
        /// </summary>
        public bool IsChecked
        {
            // An unset value reads as false.
            get { return _isChecked != null && _isChecked.Value; }
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// ID del producto.
        /// </summary>
        public int IdProduct { get; set; }
        
        /// <summary>
        /// Clave del producto.
        /// </summary>
        public string CodeProduct { get; set; }

        /// <summary>
        /// Nombre del producto.
        /// </summary>
       public string NameProduct { get; set; }

        /// <summary>
        /// ID del almacén.
        /// </summary>
        public int IdWarehouse { get; set; }

        /// <summary>
        /// Código del almacén.
        /// </summary>
        public string CodeWarehoouse { get; set; }

        /// <summary>
        /// Nombre del almacén.
        /// </summary>
        public string NameWarehouse { get; set; }

        /// <summary>
        /// Mínimo no inicial.
        /// </summary>
        public double MinInventory { get; set; }

        /// <summary>
        /// Máximo no inicial.
        /// </summary>
        public double MaxInventory { get; set; }

        /// <summary>
        /// Mínimo de inventarios calculado.
        /// </summary>
        public double MinInventorySuggested { get; set; }

        /// <summary>
        /// Máximo de inventarios, calculado.
        /// </summary>
        public double MaxInventorySuggested { get; set; }
        #endregion


        #region Methods

        /// <summary>
        /// Copies IsChecked through the setter, so the clone raises its own notification.
        /// </summary>
        public object Clone()
        {
            return new SelectProductWHInventoryMaxMin
            {
                IsChecked = IsChecked,
                IdProduct = IdProduct,
                CodeProduct = CodeProduct,
                NameProduct = NameProduct,
                IdWarehouse = IdWarehouse,
                CodeWarehoouse = CodeWarehoouse,
                NameWarehouse = NameWarehouse,
                MinInventory = MinInventory,
                MaxInventory = MaxInventory,
                MinInventorySuggested = MinInventorySuggested,
                MaxInventorySuggested = MaxInventorySuggested

            };

        }

        #endregion
    }
}
