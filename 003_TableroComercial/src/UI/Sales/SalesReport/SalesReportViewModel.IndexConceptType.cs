/*
 * Declares a private enum, nested in the sales report view model, that lists four concept kinds:
 * Factura and Remision, each followed by its Devolucion counterpart.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using static System.Environment;
using Exception = System.Exception;
using Excel = Microsoft.Office.Interop.Excel;
using System.Diagnostics.CodeAnalysis;
using Tablero_Comercial.Domain.Enums;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;
using static Tablero_Comercial.UI.Sales.SalesReport.SalesReportViewModel;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    internal partial class SalesReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// The members take the default int values 0 to 3 in declaration order, so reordering or
        /// inserting a member changes their numeric values.
        /// </summary>
        private enum IndexConceptType
        {
            Factura,
            DevolucionFactura,
            Remision,
            DevolucionRemision
        }
    }
}
