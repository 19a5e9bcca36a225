using System;

namespace Tablero_Comercial.Core
{
  /// <summary>
  /// A view model that asks its view to move the focus to the control bound to a property.
  /// </summary>
  public interface IRequestFocus
  {
    event EventHandler<FocusRequestedEventArgs> FocusRequested;
  }
}
