/*
 * Fixed-layout movement line for native interop: an Int32 counter, three doubles and four inline
 * text buffers of 31, 31, 21 and 31 characters including the terminator.
 */
using System;
using System.Runtime.InteropServices;

namespace TelneLin.SDKCom.Estructuras
{
    /// <summary>
    /// With 4-byte packing aUnidades begins at offset 4, straight after aConsecutivo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tMovimiento
    {
        public Int32 aConsecutivo;
        public double aUnidades;
        public double aPrecio;
        public double aCosto;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30 + 1)]
        public string aCodProdSer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30 + 1)]
        public string aCodAlmacen;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20 + 1)]
        public string aReferencia;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30 + 1)]
        public string aCodClasificacion;
    }
}
