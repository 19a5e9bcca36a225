using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Model;
using Tablero_Comercial.UI.Inventory.InventoryReport;

namespace Tablero_Comercial.Domain.ViewModelsBase
{
    /// <summary>
    /// Base for product and inventory screens: adds store access and inventory type and product
    /// state option flags.
    /// </summary>
    internal abstract partial class ProductViewModelBase : Doc_Prod_ViewModelBase
    {
        /// <summary>
        /// Set by subclasses while a report runs.
        /// </summary>
        protected bool ExecutingReport;
        protected readonly IStoreRepository StoreRepository = new StoreRepository();

        /// <summary>
        /// Global and per store inventory are separate flags; exclusivity is left to the view's
        /// radio grouping.
        /// </summary>
        private bool _IsChecked_InventoryType_Global, _IsChecked_InventoryType_Store;
        /// <summary>
        /// All, active and inactive are stored independently; the view decides which one is on.
        /// </summary>
        private bool _IsChecked_ProductState_All, _IsChecked_ProductState_ActiveProduct, _IsChecked_ProductState_InactiveProduct;


        public bool IsChecked_InventoryType_Global
        {
            get => _IsChecked_InventoryType_Global;
            set
            {
                _IsChecked_InventoryType_Global = value;
                OnPropertyChanged(nameof(IsChecked_InventoryType_Global));
            }
        }

        public bool IsChecked_InventoryType_Store
        {
            get => _IsChecked_InventoryType_Store;
            set
            {
                _IsChecked_InventoryType_Store = value;
                OnPropertyChanged(nameof(IsChecked_InventoryType_Store));
            }
        }

        public bool IsChecked_ProductState_All
        {
            get => _IsChecked_ProductState_All;
            set
            {
                _IsChecked_ProductState_All = value;
                OnPropertyChanged(nameof(IsChecked_ProductState_All));
            }
        }

        public bool IsChecked_ProductState_ActiveProduct
        {
            get => _IsChecked_ProductState_ActiveProduct;
            set
            {
                _IsChecked_ProductState_ActiveProduct = value;
                OnPropertyChanged(nameof(IsChecked_ProductState_ActiveProduct));
            }
        }

        public bool IsChecked_ProductState_InactiveProduct
        {
            get => _IsChecked_ProductState_InactiveProduct;
            set
            {
                _IsChecked_ProductState_InactiveProduct = value;
                OnPropertyChanged(nameof(IsChecked_ProductState_InactiveProduct));
            }
        }

        #region Progress
        /// <summary>
        /// Other names of the progress bar value and label, so a report that speaks of a percent
        /// and a status text moves the same bar.
        /// </summary>
        public double PerCent { get => ValueProgress; set => ValueProgress = value; }
        public string StatusInformation { get => DescriptionLabelProgress; set => DescriptionLabelProgress = value; }
        #endregion

        #region Print of a product
        /// <summary>
        /// Product, period, warehouse and mode of the print; a screen with its own selector
        /// overrides it.
        /// </summary>
        public virtual ProductPrint ProductPrintItem { get; set; } = new ProductPrint();

        /// <summary>
        /// Queries of the product being printed.
        /// </summary>
        protected ProductModel ProductModel => new ProductModel(ProductPrintItem);

        /// <summary>
        /// Rows gathered by the Create methods: movements, the per-warehouse summary, the
        /// complements (origin, characteristics, lot, customs) and the lot rows.
        /// </summary>
        protected List<object[]> ListOfArraysRows = new List<object[]>();
        protected List<object[]> ArrayDataInventory { get; set; } = new List<object[]>();
        protected List<object[]> ListOfArraysComplements { get; set; } = new List<object[]>();
        protected List<object[]> ListOfArraysLot { get; set; } = new List<object[]>();

        /// <summary>
        /// While true the accept button prints nothing; the cancel button flips it.
        /// </summary>
        protected bool Turning { get; set; }

        /// <summary>
        /// Which optional blocks the movements need: the lot block when any movement carries a
        /// lot, the customs block when any carries a pedimento.
        /// </summary>
        protected (bool Lot, bool Petition) ControllerOfColumnsVisible(List<ProductMovement> movements) =>
            (movements.Any(x => !string.IsNullOrWhiteSpace(x.NoLote)), movements.Any(x => !string.IsNullOrWhiteSpace(x.Pedimento)));
        #endregion
    }
}
