/*
 * A tab listing the documents this commercial document was copied from and copied to. The view
 * model takes both lists directly from the parent detail view model's Document and exposes them
 * for binding. The view's grid hands its relative-width columns to the shared sizing helper after
 * each binding update.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    /// <summary>
    /// Interaction logic for TabCopiesView.xaml
    /// </summary>
    public partial class TabCopiesView : UserControl
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        private readonly List<string> listColumnsWidthRelative = new List<string> { "NameConcept" };
        public TabCopiesView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The cast to DataGrid requires that the handler be attached only to a grid; any other
        /// sender throws InvalidCastException.
        /// </summary>
        private void Dgv_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }
    class TabCopiesViewModel : ViewModelBase
    {

        public DocumentDetailViewModel ViewModelFather { get; set; }
        
        List<DocumentComercial> _listOfCopyFrom;
        public List<DocumentComercial> ListOfCopyFrom
        {
            get { return _listOfCopyFrom; }
            set { _listOfCopyFrom = value; OnPropertyChanged(); }
        }
        List<DocumentComercial> _listOfCopyTo;
        public List<DocumentComercial> ListOfCopyTo
        {
            get { return _listOfCopyTo; }
            set { _listOfCopyTo = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Both lists are taken as they are from the Document. A null parent or Document leaves
        /// them null.
        /// </summary>
        public TabCopiesViewModel(DocumentDetailViewModel viewModelFather)
        {
            ViewModelFather = viewModelFather;
            ListOfCopyFrom = ViewModelFather?.Document?.CopyOf;
            ListOfCopyTo = ViewModelFather?.Document?.CopyTo;
        }
        /// <summary>
        /// Leaves both lists null until they are set through the properties.
        /// </summary>
        public TabCopiesViewModel()
        {

        }
        
    }
}
