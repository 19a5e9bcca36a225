/*
 * Maps numeric permission keys to named boolean flags for each screen or report. BaseAuthorization
 * holds a PropsPermission dictionary that callers fill with key/flag pairs. Each flag property
 * looks up one fixed key on every read, so the flags always reflect the dictionary's current
 * content. Key 1 gives Access, 4 Excel, 5 PDF, 3 Graph and 2 Report8020, and a missing key or a
 * null dictionary reads as false. The nested empty classes only choose, through their base class,
 * which of these flags they expose.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tablero_Comercial.Domain
{
    internal class Auth_Declaration
    {
        /// <summary>
        /// Datos que se van a obtener a la base de datos
        /// </summary>
        internal class BaseAuthorization : IBasePropsAuthorization
        {
            /// <summary>
            /// Accede a la aplicacion
            /// </summary>
            public bool Access => PropsPermission?.Where(x => x.Key == 1).Select(x => x.Value).FirstOrDefault() ?? false;

            /// <summary>
            /// Exportar a Excel
            /// </summary>
            public bool Excel => PropsPermission?.Where(x => x.Key == 4).Select(x => x.Value).FirstOrDefault() ?? false;
            /// <summary>
            /// Listado de permisos
            /// </summary>
            public Dictionary<int, bool> PropsPermission { get; set; } = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Adds only the PDF flag (key 5) to Access and Excel; it has no Graph flag.
        /// </summary>
        internal class TwoModesExportWithoutGraph : BaseAuthorization
        {
            /// <summary>
            /// Exportar PDF
            /// </summary>
            public bool PDF => PropsPermission?.Where(x => x.Key == 5).Select(x => x.Value).FirstOrDefault() ?? false;
        }

        /// <summary>
        /// Adds PDF (key 5) and Graph (key 3). A_Dash_SalesAndTops, A_Dash_SalesIndicators,
        /// A_Dash_CollectionIndicators and A_SalesByWarehouse derive from it.
        /// </summary>
        internal class DashboardBaseAuthorization : BaseAuthorization
        {
            /// <summary>
            /// Exportar PDF
            /// </summary>
            public bool PDF => PropsPermission?.Where(x => x.Key == 5).Select(x => x.Value).FirstOrDefault() ?? false;
            /// <summary>
            /// Muestra la gráfica
            /// </summary>
            public bool Graph => PropsPermission?.Where(x => x.Key == 3).Select(x => x.Value).FirstOrDefault() ?? false;
        }

        /// <summary>
        /// Has the same flags as DashboardBaseAuthorization plus Report8020 (key 2). It derives
        /// from BaseAuthorization directly, so it is not a DashboardBaseAuthorization and its PDF
        /// and Graph are separate members.
        /// </summary>
        internal class UtilityBaseAuthorization : BaseAuthorization
        {
            /// <summary>
            /// Exportar PDF
            /// </summary>
            public bool PDF => PropsPermission?.Where(x => x.Key == 5).Select(x => x.Value).FirstOrDefault() ?? false;
            /// <summary>
            /// Muestra la gráfica
            /// </summary>
            public bool Graph => PropsPermission?.Where(x => x.Key == 3).Select(x => x.Value).FirstOrDefault() ?? false;
            /// <summary>
            /// Muestra el reporte 80/20
            /// </summary>
            public bool Report8020 => PropsPermission?.Where(x => x.Key == 2).Select(x => x.Value).FirstOrDefault() ?? false;
        }

        internal class A_Dash_SalesAndTops : DashboardBaseAuthorization
        {

        }

        internal class A_Dash_SalesIndicators : DashboardBaseAuthorization
        {

        }

        internal class A_Dash_CollectionIndicators : DashboardBaseAuthorization
        {

        }

        internal class A_DocumentUtiliy : UtilityBaseAuthorization
        {

        }

        internal class A_ProductProfit : UtilityBaseAuthorization
        {

        }

        internal class A_ProfitperAgent : UtilityBaseAuthorization
        {

        }

        internal class A_ProfitperCustomer : UtilityBaseAuthorization
        {

        }

        /// <summary>
        /// This class and the others that derive straight from BaseAuthorization expose only Access
        /// and Excel, even if PropsPermission holds keys 2, 3 or 5.
        /// </summary>
        internal class A_AnnualCustomerProfit : BaseAuthorization
        {

        }

        internal class A_PurchaseReport : BaseAuthorization
        {

        }

        internal class A_SalesReport : BaseAuthorization
        {

        }

        internal class A_InventoryReport : BaseAuthorization
        {

        }

        internal class A_InventoryReportByWarehouse : BaseAuthorization
        {

        }

        internal class A_KardexProducts : BaseAuthorization 
        { 
        
        }

        internal class A_LowRotationProduct : BaseAuthorization
        {

        }


        internal class A_MaximusMinimous : BaseAuthorization
        { 
        
        }

        internal class A_InventoryByWarehouse : BaseAuthorization 
        {

        }

        internal class A_SalesByWarehouse : DashboardBaseAuthorization 
        { 
        
        }

        /// <summary>
        /// A_DaySales and A_PriceList get Access, Excel and PDF, but no Graph.
        /// </summary>
        internal class A_DaySales : TwoModesExportWithoutGraph 
        {

        }

        internal class A_PriceList : TwoModesExportWithoutGraph 
        { 
        
        }

        internal class A_CustomerAnalysis : BaseAuthorization 
        {

        }

        internal class A_ReportCollectionOfThePeriod : BaseAuthorization
        {

        }

        internal class A_ReportCollectionStatus : BaseAuthorization
        {

        }

        internal class A_MaxMinInventoryAnalysis : BaseAuthorization
        { 
        
        }

        internal class A_ProductABCReport : BaseAuthorization 
        { 
        
        }

        internal class A_CustomerABCReport : BaseAuthorization
        { 
        
        }

        internal class A_AgentABCReport : BaseAuthorization
        {

        }
    }
}
