/*
 * Code-behind for a data grid user control that hands its column handling to one shared
 * UtilitiesActionsForEvents instance: it hides the cost, utility and margin columns by permission
 * when built, and adjusts spacing on each binding target update.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Utility.ProfitperCustomer.Dgv
{
	public partial class DgvProfitperCustomerView : UserControl
	{
		private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();

		/// <summary>
		/// Column names that the spacing helper treats as relative width.
		/// </summary>
		private readonly List<string> listColumnsWidthRelative = new List<string> { "Name", "NameAltEntity" };

		public DgvProfitperCustomerView()
		{
			InitializeComponent();
			GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string> { "AmountCost", "Utility", "Margin" });
		}

		private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
		{
			DataGrid dgv = sender as DataGrid;
			GlobalActionsForEvents.DGV_TargetUpdate_Space(dgv, listColumnsWidthRelative);
		}
	}
}
