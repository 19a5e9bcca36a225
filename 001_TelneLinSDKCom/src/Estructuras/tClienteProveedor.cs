/*
 * Defines tClienteProveedor, the record ClientesProveedores passes by reference to create or fill
 * a customer or supplier. The marshaler lays it out in declaration order with 4-byte packing. Each
 * ByValTStr string becomes a fixed inline ANSI array of SizeConst bytes, holding at most
 * SizeConst-1 characters plus its terminator. The native library locates fields by byte offset, so
 * field order, types, sizes and Pack must stay as they are.
 */
using System.Runtime.InteropServices;

namespace TelneLin.SDKCom.Estructuras
{
    // Clientes y Proveedores
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct tClienteProveedor
    {
        /// <summary>
        /// The eight strings from here to aNombreMoneda take 321 bytes (31+61+24+21+21+51+51+61).
        /// This 31-byte code holds up to 30 characters, and longer text is truncated to fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string aCodigoCliente;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 61)]
        public string aRazonSocial;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string aFechaAlta;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        public string aRFC;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        public string aCURP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
        public string aDenComercial;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
        public string aRepLegal;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 61)]
        public string aNombreMoneda;
        /// <summary>
        /// Starts at offset 324, after 3 padding bytes that align it to 4.
        /// </summary>
        public int aListaPreciosCliente;
        /// <summary>
        /// Sits at offset 328, because Pack = 4 caps double alignment at 4 bytes.
        /// </summary>
        public double aDescuentoMovto;
        public int aBanVentaCredito;
        /// <summary>
        /// Each classification code holds at most 3 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionCliente1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionCliente2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionCliente3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionCliente4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionCliente5;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionCliente6;
        public int aTipoCliente;
        public int aEstatus;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string aFechaBaja;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string aFechaUltimaRevision;
        /// <summary>
        /// Lands at offset 420: 372 bytes precede the two date strings, which add 48. Pack = 4 lets
        /// this double sit at 420, whereas 8-byte alignment would push it to 424 and shift every
        /// later field.
        /// </summary>
        public double aLimiteCreditoCliente;
        public int aDiasCreditoCliente;
        public int aBanExcederCredito;
        public double aDescuentoProntoPago;
        public int aDiasProntoPago;
        public double aInteresMoratorio;
        public int aDiaPago;
        public int aDiasRevision;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        public string aMensajeria;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 61)]
        public string aCuentaMensajeria;
        public int aDiasEmbarqueCliente;
        /// <summary>
        /// The warehouse and agent codes are 31-byte fields, so like aCodigoCliente they hold up to
        /// 30 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string aCodigoAlmacen;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string aCodigoAgenteVenta;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string aCodigoAgenteCobro;
        public int aRestriccionAgente;
        public double aImpuesto1;
        public double aImpuesto2;
        public double aImpuesto3;
        public double aRetencionCliente1;
        public double aRetencionCliente2;
        /// <summary>
        /// The supplier classification codes mirror the customer ones: 4 bytes each, at most 3
        /// characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionProveedor1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionProveedor2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionProveedor3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionProveedor4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionProveedor5;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string aCodigoValorClasificacionProveedor6;
        public double aLimiteCreditoProveedor;
        public int aDiasCreditoProveedor;
        public int aTiempoEntrega;
        public int aDiasEmbarqueProveedor;
        public double aImpuestoProveedor1;
        public double aImpuestoProveedor2;
        public double aImpuestoProveedor3;
        public double aRetencionProveedor1;
        public double aRetencionProveedor2;
        public int aBanInteresMoratorio;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
        public string aTextoExtra1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
        public string aTextoExtra2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
        public string aTextoExtra3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string aFechaExtra;
        public double aImporteExtra1;
        public double aImporteExtra2;
        public double aImporteExtra3;
        /// <summary>
        /// Adding or removing a field after this one also changes the marshaled size of the struct
        /// that the library receives.
        /// </summary>
        public double aImporteExtra4;
    };

    
}
