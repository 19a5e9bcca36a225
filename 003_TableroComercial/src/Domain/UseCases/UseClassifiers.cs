/*
 * Holds four classification sets (product, customer, supplier, agent), each filled by its own
 * async initializer that awaits UtilitiesForClassifiers.GetClassificationAsync with a fixed pair
 * of numbers and assigns the result to the matching property. Every assignment goes through a
 * property setter that raises OnPropertyChanged from VisualEntityBase. The four initializers share
 * no state, so callers may run them in any order or concurrently.
 */
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Domain.UseCases
{
    internal class UseClassifiers : VisualEntityBase
    {
        private Classification _classificationProduct;
        private Classification _classificationCustomer;
        private Classification _classificationSupplier;
        private Classification _classificationAgent;
        /// <summary>
        /// The setter has no equality check, so change notification fires on every assignment, even
        /// when the same instance is assigned again.
        /// </summary>
        public Classification ClassificationProduct
        {
            get { return _classificationProduct; }
            set
            {
                _classificationProduct = value;
                OnPropertyChanged(nameof(ClassificationProduct));
            }
        }
        public Classification ClassificationCustomer
        {
            get { return _classificationCustomer; }
            set
            {
                _classificationCustomer = value;
                OnPropertyChanged(nameof(ClassificationCustomer));
            }
        }
        public Classification ClassificationSupplier
        {
            get { return _classificationSupplier; }
            set
            {
                _classificationSupplier = value;
                OnPropertyChanged(nameof(ClassificationSupplier));
            }
        }
        public Classification ClassificationAgent
        {
            get { return _classificationAgent; }
            set
            {
                _classificationAgent = value;
                OnPropertyChanged(nameof(ClassificationAgent));
            }
        }
        /// <summary>
        /// The property is assigned only after the await completes, so it keeps its previous value
        /// (null at first) while the load is pending. If GetClassificationAsync throws, the
        /// exception surfaces through the returned task and the property is left unchanged.
        /// </summary>
        internal async Task InitialicedClassificationProduct()
        {
            ClassificationProduct = await UtilitiesForClassifiers.GetClassificationAsync(25, 30);
        }
        internal async Task InitialicedClassificationCustomer()
        {
            ClassificationCustomer = await UtilitiesForClassifiers.GetClassificationAsync(7, 12);
        }
        internal async Task InitialicedClassificationSupplier()
        {
            ClassificationSupplier = await UtilitiesForClassifiers.GetClassificationAsync(13, 18);
        }
        internal async Task InitialicedClassificationAgent()
        {
            ClassificationAgent = await UtilitiesForClassifiers.GetClassificationAsync(1, 6);
        }
    }
}
