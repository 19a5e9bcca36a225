namespace System.Runtime.CompilerServices
{
  /// <summary>
  /// Lets records compile for .NET Framework 4.8, whose library lacks this type.
  /// </summary>
  internal static class IsExternalInit { }
}
