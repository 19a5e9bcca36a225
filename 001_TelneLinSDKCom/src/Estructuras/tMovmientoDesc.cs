/*
 * Fixed-layout movement line like tMovimiento, but with five percentage and amount discount pairs
 * between the cost and the text buffers, for native interop.
 */
using System.Runtime.InteropServices;


namespace TelneLin.SDKCom.Estructuras
{
    /// <summary>
    /// Pack = 4 keeps the doubles on 4-byte boundaries: aUnidades starts at 4, and the thirteen
    /// doubles end at offset 108, where aCodProdSer begins.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tMovmientoDesc
    {
        public int aConsecutivo;
        public double aUnidades;
        public double aPrecio;
        public double aCosto;
        public double aPorcDescto1;
        public double aImporteDescto1;
        public double aPorcDescto2;
        public double aImporteDescto2;
        public double aPorcDescto3;
        public double aImporteDescto3;
        public double aPorcDescto4;
        public double aImporteDescto4;
        public double aPorcDescto5;
        public double aImporteDescto5;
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
