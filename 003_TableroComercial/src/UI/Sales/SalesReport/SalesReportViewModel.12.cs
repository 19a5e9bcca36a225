using Newtonsoft.Json;
using System;
using System.Windows;
using Tablero_Comercial.Code;
using Tablero_Comercial.Code.Globals;
using Tablero_Comercial.Code.Resources;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Collections;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.Utilities.Json;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.SDKControlLicencias;
using Tablero_Comercial.Sql;
using Tablero_Comercial.UI.BalanceOnAsignatedAccounts.CheckedNode;
using Tablero_Comercial.UI.Controls.Evolutionary.SalesReport;
using static System.Environment;
using Exception = System.Exception;
using Excel = Microsoft.Office.Interop.Excel;
using System.Diagnostics.CodeAnalysis;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.Enums.StructureEnumerables;
using static Tablero_Comercial.UI.Sales.SalesReport.SalesReportViewModel;
using Tablero_Comercial.UI.Controls.Chart;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    internal partial class SalesReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// Kinds of sales concept a report can hold. Members have no explicit values, so they are
        /// numbered 0 to 3 in declaration order: Factura is 0 and DevolucionRemision is 3.
        /// </summary>
        private enum IndexConceptType
        {
            /// <summary>
            /// Reordering or inserting members shifts these numbers, which changes the meaning of
            /// any stored value or index based on them.
            /// </summary>
            Factura,
            DevolucionFactura,
            Remision,
            DevolucionRemision
        }
    }
}
