using System;

namespace Tablero_Comercial.Core
{
  /// <summary>
  /// Owns one COM object and releases it once on Dispose; ObjectCOM is null when the object is not
  /// a T or after disposal.
  /// </summary>
  public class ComWrapper<T> : IDisposable where T : class
  {
    private object _comObject;

    public T ObjectCOM { get { return _comObject as T; } }

    /// <summary>
    /// Same object as ObjectCOM, under the name the sales report uses.
    /// </summary>
    public T Instance => ObjectCOM;

    /// <summary>
    /// Wraps comObject, as the constructor does.
    /// </summary>
    public static ComWrapper<T> Create(T comObject) => new ComWrapper<T>(comObject);

    public ComWrapper(object comObject)
    {
      _comObject = comObject ?? throw new ArgumentNullException("comObject");
    }

    public void Dispose()
    {
      if (_comObject != null)
      {
        Console.WriteLine($"Releasing {typeof(T)}");
        // ReleaseComObject decrements the runtime callable wrapper's count; nulling the field
        // afterwards makes a second Dispose a no-op.
        System.Runtime.InteropServices.Marshal.ReleaseComObject(_comObject);
        _comObject = null;
        GC.SuppressFinalize(this);
      }
    }
  }
}
