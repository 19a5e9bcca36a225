using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
	internal partial class KardexProductsViewModel : ProductViewModelBase
	{
		/// <summary>
		/// Formulas and formats of the sheets: the grand totals, the number formats and the bold
		/// borders of the totals, column widths and frozen titles.
		/// </summary>
		private void FormulasYEstilos() => SaveFormat();

		/// <summary>
		/// Styles of the titles, opening rows, data, totals and characteristics of every sheet, one
		/// phase after the other.
		/// </summary>
		private Task TimerEstilos() => Task.Run(SaveFormatStylesCells);

		/// <summary>
		/// Groups the kardex rows by product into the sheets of WSpList and writes them on their
		/// sheets.
		/// </summary>
		private async Task StartkardexMayoresAMil()
		{
			await ProcessKardex();
			InsertDataMatrix();
		}

		/// <summary>
		/// Removes from every sheet the customs, series and lot columns that none of its rows uses.
		/// </summary>
		private void FiltrarDatos() => SettingColumnsIfTheyExists();

		private async Task DownloadKardexProductsMayorTasks()
		{
			try
			{
				// LongRunning gives the styling work its own thread instead of a pool thread. The
				// token cancels the task only if it has not started yet; the task then ends as
				// cancelled and the await throws here.
				await Task.Factory.StartNew(FormulasYEstilos, CancelTokenGlobal.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
			}
			catch (TaskCanceledException e)
			{
				MessageBox.Show("Source: " + e.Source + "\n Mensaje:" + e.Message, "Kardex Global Estilos", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				Console.WriteLine("Se cancelo aplicación de estilos en kardex global");
			}
		}

		private async Task StarKardexProducts()
		{
			stopwatch = new Stopwatch();
			// Invoke is synchronous, so the progress reset is shown before the load begins.
			Application.Current.Dispatcher.Invoke(delegate
			{
				base.PerCent = 0.0;
				base.StatusInformation = "Procesando Información kardex global ideal para archivos mayores a 60,000 registros, espere por favor";
			});
			try
			{
				// The token only stops the task from being scheduled. Once StartkardexMayoresAMil
				// is running, cancelling does not stop it.
				await Task.Run(StartkardexMayoresAMil, CancelTokenGlobal.Token);
			}
			catch (TaskCanceledException)
			{
				Console.WriteLine("Se cancelo inserción de datos kardex global");
			}
		}

		private async Task FilterDataKardex()
		{
			Application.Current.Dispatcher.Invoke(delegate
			{
				base.StatusInformation = "Evaluando Columnas Requeridas \u2714";
			});
			try
			{
				await Task.Run(FiltrarDatos, CancelTokenGlobal.Token);
			}
			catch (TaskCanceledException)
			{
				Console.WriteLine("Se cancelo evaluando columnas requeridas en kardex global");
			}
		}

		private async Task SetFormulasYEstilos()
		{
			Application.Current.Dispatcher.Invoke(delegate
			{
				base.StatusInformation = "Aplicando Formulas y Estilos Fondo a Todas las columnas progreso continuo";
			});
			try
			{
				await Task.Run(delegate
				{
					// Each Wait blocks this pool thread, so TimerEstilos starts only after the
					// formulas and styles task has finished.
					DownloadKardexProductsMayorTasks().Wait();
					TimerEstilos().Wait();
				}, CancelTokenGlobal.Token);
			}
			catch (TaskCanceledException)
			{
				Console.WriteLine("Se cancelo Aplicando Fórmulas y Estilos Globales en kardex global");
			}
		}
	}
}
