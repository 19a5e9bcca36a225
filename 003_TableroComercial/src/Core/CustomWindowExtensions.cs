/*
 * Window helpers that edit a WPF window's native style bits through user32, set a window's owner
 * and startup position with a fallback, and show a message box on the owner's dispatcher thread.
 * The two Loaded methods take sender and event args so they can be called from a Loaded handler.
 * They need the native handle, which exists only once the window's source has been created.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Tablero_Comercial.Core
{
  internal static class CustomWindowExtensions
  {
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    private const int GWL_STYLE = -16;
    private const int WS_MINIMIZEBOX = 0x00020000;
    private const int WS_MAXIMIZEBOX = 0x00010000;
    private const int WS_SYSMENU = 0x00080000;

    // Reference
    private const int WM_SYSCOMMAND = 0x0112;
    private const int SC_MINIMIZE = 0xF020;

    /// <summary>
    /// Reads the style, clears only the minimize bit and writes the style back. For example,
    /// 0x16CF0000 becomes 0x16CD0000, and the maximize and system-menu bits stay as they were.
    /// </summary>
    public static void LoadedWithoutMinimizeButton(this Window window, object sender, RoutedEventArgs e)
    {
      IntPtr windowHandle = new WindowInteropHelper(window).Handle;

      int style = GetWindowLong(windowHandle, GWL_STYLE);
      SetWindowLong(windowHandle, GWL_STYLE, style & ~WS_MINIMIZEBOX);
    }

    /// <summary>
    /// Clears both bits in one write, so 0x16CF0000 becomes 0x16CC0000.
    /// </summary>
    public static void LoadedWithoutMinimizeAndMaximizeButton(this Window window, object sender, RoutedEventArgs e)
    {
      IntPtr windowHandle = new WindowInteropHelper(window).Handle;

      int style = GetWindowLong(windowHandle, GWL_STYLE);
      style = (style &  ~WS_MINIMIZEBOX & ~WS_MAXIMIZEBOX);
      SetWindowLong(windowHandle, GWL_STYLE, style);
    }

    /// <summary>
    /// Setting Owner can throw InvalidOperationException, for instance when the owner has never
    /// been shown. The catch keeps the window usable by centering it on the screen instead.
    /// </summary>
    public static void TryToAssignOwner(this Window pOwnedWindow, Window pOwnerWindow = null!)
    {
      try
      {
        if (pOwnerWindow == null)
        {
          pOwnedWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        else
        {
          pOwnedWindow.Owner = pOwnerWindow;
          pOwnedWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
      }
      catch (InvalidOperationException ex)
      {
        Console.WriteLine($"{nameof(TryToAssignOwner)} Window: {pOwnedWindow} Message: {ex.Message}");

        pOwnedWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }
    }

    public static MessageBoxResult MessageBoxShowSTAOwner(this Window owner, string messageBoxText = null!, string caption = null!, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None)
    {
      // Invoke runs the box on the window's dispatcher, so a background thread can call this and
      // blocks until the user closes the box. A null text or caption becomes empty.
      return owner.Dispatcher.Invoke(() => { return MessageBox.Show(owner, messageBoxText ?? string.Empty, caption ?? string.Empty, button, icon, defaultResult, options); });
    }
  }
}
