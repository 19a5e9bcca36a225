using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;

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
    }
}
