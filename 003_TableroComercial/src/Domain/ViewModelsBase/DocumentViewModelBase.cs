/*
 * Extends the document and product report base with customer, document and concept repositories, a
 * bindable concept-dialog view model and three report options, each raising PropertyChanged when
 * set.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept;
using Tablero_Comercial.UI.Dialogs.SelectConcept;
using Tablero_Comercial.UI.Main;

namespace Tablero_Comercial.Domain.ViewModelsBase
{
    internal abstract class DocumentViewModelBase : Doc_Prod_ViewModelBase
    {
        /// <summary>
        /// These are field initializers, so the repositories exist before the
        /// Doc_Prod_ViewModelBase constructor runs, and each instance gets its own.
        /// </summary>
        protected readonly ICustumerRepository CustomerRepository = new CustumerRepository();
        protected readonly IDocumentRepository DocumentRepository = new DocumentRepository();
        protected readonly IConceptRepository ConceptRepository = new ConceptRepository();

        private ContentConceptViewModel _ConceptContentViewModel;
        /// <summary>
        /// The three flags are independent: setting one never clears another, so nothing here keeps
        /// the detailed and summarized forms exclusive.
        /// </summary>
        private bool _IsChecked_Grouped_Product, _IsChecked_Form_Detailed, _IsChecked_Form_Summarized;

        /// <summary>
        /// Raises PropertyChanged on every assignment, including null or the same instance.
        /// </summary>
        public ContentConceptViewModel ConceptContentViewModel
        {
            get => _ConceptContentViewModel;
            set
            {
                _ConceptContentViewModel = value;
                OnPropertyChanged(nameof(ConceptContentViewModel));
            }
        }

        public bool IsChecked_Grouped_Product
        {
            get => _IsChecked_Grouped_Product;
            set
            {
                _IsChecked_Grouped_Product = value;
                OnPropertyChanged(nameof(IsChecked_Grouped_Product));
            }
        }

        public bool IsChecked_Form_Detailed
        {
            get => _IsChecked_Form_Detailed;
            set
            {
                _IsChecked_Form_Detailed = value;
                OnPropertyChanged(nameof(IsChecked_Form_Detailed));
            }
        }

        public bool IsChecked_Form_Summarized
        {
            get => _IsChecked_Form_Summarized;
            set
            {
                _IsChecked_Form_Summarized = value;
                OnPropertyChanged(nameof(IsChecked_Form_Summarized));
            }
        }
    }
}
