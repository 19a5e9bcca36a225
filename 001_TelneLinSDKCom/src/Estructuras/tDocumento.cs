/*
 * Fixed-layout document header for native interop, mixing amounts, integer flags and inline
 * null-terminated text buffers in declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace TelneLin.SDKCom.Estructuras
{
    /// <summary>
    /// Pack = 4 caps alignment at four bytes, so aFolio occupies 0 to 7, aNumMoneda 8 to 11, and
    /// aTipoCambio starts at 12 instead of 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tDocumento
    {
      public double aFolio;
      public Int32 aNumMoneda;
      public double aTipoCambio;
      public double aImporte;
      public double aDescuentoDoc1;
      public double aDescuentoDoc2;
      public Int32 aSistemaOrigen;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30 + 1)]
      public string aCodConcepto;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11 + 1)]
      public string aSerie;
      /// <summary>
      /// aFecha holds at most 23 characters plus the terminating null.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 23 + 1)]
      public string aFecha;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30 + 1)]
      public string aCodigoCteProv;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30 + 1)]
      public string aCodigoAgente;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20 + 1)]
      public string aReferencia;
      public Int32 aAfecta;
      public double aGasto1;
      public double aGasto2;
      public double aGasto3;
    }
}
