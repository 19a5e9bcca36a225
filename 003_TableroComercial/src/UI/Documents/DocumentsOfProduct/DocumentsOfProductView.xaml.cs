using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Documents.DocumentsOfProduct
{
    public partial class DocumentsOfProductView : Window
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        private readonly List<string> listColumnsWidthRelative = new List<string>
        {
            "NameCustumer",
            "NameAgent"
        };
        public DocumentsOfProductView()
        {
            InitializeComponent();
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string>
            {
                "AmountCost",
                "Utility",
                "Margin"
            });
        }

        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }
}
