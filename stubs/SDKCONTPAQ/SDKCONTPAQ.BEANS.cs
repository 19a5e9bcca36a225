/*
 * Stands in for the two enumerations of the CONTPAQi SDK beans (SDKCONTPAQ.BEANS) that
 * SalesReportViewModel.PopulateDataTable.cs names: the kind of data of a report and the bit of a total column.
 * Only the members that file calls.
 */
using System;

namespace SDKCONTPAQ.BEANS
{
    /// <summary>
    /// Kind of data a sales report reads: sales with returns, or plain movements.
    /// </summary>
    internal enum CREPORTTIPODATO
    {
        DatosVentasDevoluciones,
        DatosMovimientos
    }

    /// <summary>
    /// Bits of the total columns of a report; the commission column is bit 12.
    /// </summary>
    [Flags]
    internal enum CTOTALESREPORTE
    {
        CCOMISION_12 = 1 << 12
    }
}
