/*
 * Base view model that raises property-change and focus-request events and holds one nested child
 * view model. It also offers helpers that focus WPF controls, test whether a file is locked, and
 * validate ranges with an error message box. Dispose walks down the chain of selected child view
 * models, disposing each one before clearing the link.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.Core
{
    class ViewModelBase : INotifyPropertyChanged, IRequestFocus, IDisposable
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the name when a property setter calls this without an argument.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public event EventHandler<FocusRequestedEventArgs> FocusRequested;

    protected virtual void OnFocusRequested(string propertyName)
    {
      FocusRequested?.Invoke(this, new FocusRequestedEventArgs(propertyName));
    }

    public Configuracion Configuracion
    {
      get
      {
        // Builds a new Configuracion on each read, so values set on one instance are not seen
        // through the next read.
        return new Configuracion();
      }
    }


    private ViewModelBase _SelectedViewModel;
    public ViewModelBase SelectedViewModel
    {
      get { return _SelectedViewModel; }
      set { _SelectedViewModel = value; OnPropertyChanged("SelectedViewModel"); }
    }

    /// <summary>
    /// Pone el focus en el control y lo deja en el ultimo caracter
    /// </summary>
    /// <param name="tb"></param>
    public void SelectTextBox(TextBox tb)
    {
      tb.Focus();
      tb.SelectionStart = tb.Text.Length;
      tb.SelectionLength = 0;
    }

    /// <summary>
    /// Pone el focus en el control y selecciona todo el texto
    /// </summary>
    /// <param name="tb"></param>
    public void SelectTextBoxAll(TextBox tb)
    {
      tb.Focus();
      tb.SelectionStart = 0;
      tb.SelectionLength = tb.Text.Length;
    }

    public bool ArchivoAbierto(FileInfo archivo)
    {
      FileStream stream = null;

      try
      {
        // FileShare.None asks for exclusive access, so the open fails with IOException while
        // another process holds the file.
        stream = archivo.Open(FileMode.Open, FileAccess.Read, FileShare.None);
      }
      catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
      {
        return false;
      }
      catch (IOException)
      {
        return true;
      }
      finally
      {
        if (stream != null)
          stream.Close();
      }

      //el archivo no está bloqueado por otro proceso
      return false;
    }

    public void SelectGrid(DataGrid grid)
    {
      grid.Focus();

      if (grid.SelectedCells.Count > 0)
        grid.CurrentCell = grid.SelectedCells[0];
    }

    public bool IsValidRangeDate(DateTime InitialDate, DateTime FinalDate)
    {
      // DateTime.CompareTo gives 1 only when the initial date is later, so equal dates count as a
      // valid range.
      if (1 == InitialDate.CompareTo(FinalDate)) //si es mayor regresa 1
      {
        MessageBox.Show("La Fecha Final es menor a su Fecha Inicial \nNo se han afectado cambios", "Rango de fechas invalido", MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }

      return true;
    }

    protected bool IsValidRangeCode(string min, string max, string AliasMessage)
    {
      // This is an ordered string comparison, not a numeric one: min "B9" and max "B10" compare
      // '9' with '1', so the range is rejected.
      if (0 < min.CompareTo(max)) //si es mayor regresa 1
      {
        MessageBox.Show("El código final es menor a su código inicial \nNo se han afectado cambios", "Rango de " + AliasMessage + " invalido", MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }

      return true;
    }

    public virtual void Dispose()
    {
      SelectedViewModel?.Dispose();
      SelectedViewModel = null;

      // Forces a full collection after the child has been released.
      GC.Collect(GC.MaxGeneration);
      GC.SuppressFinalize(this);
    }
  }
}
