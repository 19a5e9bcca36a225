/*
 * Releases the held COM object once on Dispose and then nulls it, so later Dispose calls do
 * nothing and ObjectCOM returns null.
 */
namespace ExportKitAddInMicrosoftOfficeInteropExcel;

using System;
using System.Runtime.InteropServices;

public class ComWrapper<T> : IDisposable
	where T : class
{
	private object _comObject;

	public T ObjectCOM { get => this._comObject as T; }

	public ComWrapper(object comObject) =>
		this._comObject = comObject ?? throw new ArgumentNullException($"{nameof(comObject)}");

	public void Dispose()
	{
		if (this._comObject is not null)
		{
			Console.WriteLine(string.Format("Releasing {0}", typeof(T)));
			Marshal.ReleaseComObject(this._comObject);
			this._comObject = null;
		}
	}
}
