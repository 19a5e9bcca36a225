/*
 * Base class for bindable entities: it raises PropertyChanged for a given name and implements the
 * dispose pattern. Dispose(bool) only sets a flag, so repeated calls do nothing, and derived
 * classes can override it for their own cleanup.
 */
using System;
using System.ComponentModel;

namespace Tablero_Comercial.Core
{
  public class VisualEntityBase : INotifyPropertyChanged, IDisposable
  {
    private bool disposedValue;

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        disposedValue = true;
      }
    }

    public void Dispose()
    {
      // No cambie este código. Coloque el código de limpieza en el método "Dispose(bool disposing)".
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }
  }
}
