/*
 * Fixed-layout address record for passing to or from native code by value. Fields are laid out in
 * declaration order with at most 4-byte alignment, and each string is an inline character buffer
 * sized to its text length plus one for a terminating null. The two Int32 fields sit between
 * buffers, so reordering or resizing any field shifts every later offset.
 */
using System;
using System.Runtime.InteropServices;

namespace TelneLin.SDKCom.Estructuras
{
    /// <summary>
    /// With the default Ansi character set each buffer takes one byte per character, so cCodCteProv
    /// fills offsets 0 to 30, one padding byte follows, and cTipoCatalogo starts at 32,
    /// cTipoDireccion at 36 and cNombreCalle at 40.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tDireccion
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30 + 1)]
        public string  cCodCteProv;
        public Int32 cTipoCatalogo;
        public Int32 cTipoDireccion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60 + 1)]
        public string cNombreCalle;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6 + 1)]
        public string  cNumeroExterior;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6 + 1)]
        public string  cNumeroInterior;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60 + 1)]
        public string cColonia;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6 + 1)]
        public string  cCodigoPostal;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15 + 1)]
        public string  cTelefono1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15 + 1)]
        public string  cTelefono2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15 + 1)]
        public string  cTelefono3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15 + 1)]
        public string  cTelefono4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50 + 1)]
        public string  cEmail;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50 + 1)]
        public string  cDireccionWeb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60 + 1)]
        public string cCiudad;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60 + 1)]
        public string cEstado;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60 + 1)]
        public string cPais;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60 + 1)]
        public string cTextoExtra;
    }
}
