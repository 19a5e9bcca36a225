/*
 * Carries the property name that ViewModelBase.OnFocusRequested passes when raising
 * FocusRequested.
 */
using System;

namespace Tablero_Comercial.Core
{
  public class FocusRequestedEventArgs : EventArgs
  {
    public string PropertyName { get; private set; }
    public FocusRequestedEventArgs(string propertyName)
    {
      PropertyName = propertyName;
    }
  }
}
