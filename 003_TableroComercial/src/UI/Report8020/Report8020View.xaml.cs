using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.UI.BaseReport;

namespace Tablero_Comercial.UI.Report8020
{
	/// <summary>
	/// Lógica de interacción para Report8020View.xaml
	/// </summary>
	public partial class Report8020View : Window
	{
		public Report8020View()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Shows the 80/20 rows of the report's grid, owned by the given window.
		/// </summary>
		internal Report8020View(Window owner, IBaseReportExport report) : this()
		{
			this.TryToAssignOwner(owner);
			DataContext = new Report8020ViewModel(report);
		}
		public void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
	#region ViewModel class
	class Report8020ViewModel : ViewModelBase
	{
		public Report8020ViewModel()
		{

		}
		/// <summary>
		/// Hosts the report view with both collapsed visibility arguments, for the origin report
		/// passed in.
		/// </summary>
		public Report8020ViewModel(IBaseReportExport ViewModelOrigin)
		{
			SelectedViewModel = new BaseReportViewModel(Visibility.Collapsed, Visibility.Collapsed, ViewModelOrigin);
		}
	}
	#endregion
}
