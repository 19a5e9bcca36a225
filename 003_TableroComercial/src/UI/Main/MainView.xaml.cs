using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Configuracion = Tablero_Comercial.Properties.Configuracion;

namespace Tablero_Comercial.UI.Main
{
	/// <summary>
	/// Logique d'interaction pour MainView.xaml
	/// </summary>
	public partial class MainView : Window
	{
		/// <summary>
		/// A fresh start builds its own view model; the view model is set before
		/// InitializeComponent so bindings resolve on load.
		/// </summary>
		public MainView(Window pOwner)
		{
			this.TryToAssignOwner(pOwner);
			DataContext = new MainViewModel(this);

			InitializeComponent();
			Loaded += OnWindowLoadedNoResume;
		}
		/// <summary>
		/// Reuses an existing view model and points it at this window so it can resume its earlier
		/// state once loaded.
		/// </summary>
		internal MainView(Window pOwner, MainViewModel pMVM)
		{
			this.TryToAssignOwner(pOwner);
			pMVM.WinTeam = this;			

			InitializeComponent();
			DataContext = pMVM;

			Loaded += OnWindowLoadedResume;
		}
		/// <summary>
		/// async void event handler: any exception is caught and logged here because nothing else
		/// would observe it.
		/// </summary>
		private async void OnWindowLoadedResume(object sender, RoutedEventArgs e)
		{
			try
			{
				// Refreshes command CanExecute states before the view model's startup work runs.
				CommandManager.InvalidateRequerySuggested();
				await ((MainViewModel)DataContext).ReanudateifRequire(this);
			}
			catch (Exception ex)
			{
				new Configuracion().GuardarError(ex.ToString());
			}
		}
		/// <summary>
		/// Closes with a true result, which LoginViewModel reads as "keep this view model": the
		/// login window then offers to continue, and the next main window resumes the open report.
		/// Closing the window any other way gives false and the view model is disposed.
		/// </summary>
		private void BtnLogout_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
		private async void OnWindowLoadedNoResume(object sender, RoutedEventArgs e)
		{
			try
			{
				CommandManager.InvalidateRequerySuggested();
				await ((MainViewModel)DataContext).InducedCompanyOrSQLIfReadyOrRequire(this);				
			}
			catch (Exception ex)
			{
				new Configuracion().GuardarError(ex.ToString());
			}
		}
	}
}
