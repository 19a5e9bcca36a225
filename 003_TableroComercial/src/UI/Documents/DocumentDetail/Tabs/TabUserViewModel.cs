/*
 * Holds only a reference to the parent document-detail view model, set by its constructor. It has
 * no base class, so unlike the sibling tabs it raises no change notifications.
 */
namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    class TabUserViewModel
    {


        /// <summary>
        /// ViewmodelDocumentDetail
        /// </summary>
        public DocumentDetailViewModel ViewModelFather { get; set; }
        public TabUserViewModel(DocumentDetailViewModel viewModelFather)
        {
            ViewModelFather = viewModelFather;
        }

        #region FOR DESIGN

        public TabUserViewModel()
        {       
        }

        #endregion

    }
}
