/*
 * Holds the permission catalogue of the reporting application in code and synchronises it with the
 * tables behind IPermissionRepository. The catalogue has five report-level permissions, five
 * global permissions stored under report id 0, and 25 reports, each with a subset of the
 * report-level ones. EvaluateStructLevelBD raises an older database step by step to structure
 * level 6. SetInBDInitialData and SetInBDInitialAccessForProfileLevel seed empty tables, and
 * EvaluateProfileAndUpdate adds the access rows a profile lacks. LoadPermissionValuesFromBD then
 * loads a profile's rows into RuntimeEnvironment flags and into the static per-report objects that
 * GetReportInInterface maps from report ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Tablero_Comercial.Domain.Auth_Declaration;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Database.BI;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Config.PermissionProfilesConfig.Content;

namespace Tablero_Comercial.Domain
{
    /// <summary>
    /// Each instance carries its own repository for the database steps. The catalogue builders, the
    /// per-report objects and GetReportInInterface are static, so every instance and every reader
    /// of those properties shares them.
    /// </summary>
    internal class Authorization
    {
        #region VariablesGlobales

        /// <summary>
        /// Created with the instance, so each Authorization works through its own
        /// PermissionRepository. The static FillMissingDataWarehousePermission cannot reach this
        /// field and builds a separate one.
        /// </summary>
        private readonly IPermissionRepository PermissionRepository = new PermissionRepository();

        #endregion VariablesGlobales

        #region ReportAuthorizations

        /// <summary>
        /// One object per report id, 1 to 25 in the order below. GetReportInInterface returns these
        /// objects by id and LoadPermissionValuesFromBD fills their PropsPermission. They are
        /// static with public setters, so replacing one changes what every later lookup returns. A
        /// replacement whose PropsPermission is null stops the clearing loop in
        /// LoadPermissionValuesFromBD at that id.
        /// </summary>
        public static A_Dash_SalesAndTops A_Dash_SalesAndTops { get; set; } = new A_Dash_SalesAndTops();
        public static A_DocumentUtiliy A_DocumentUtiliy { get; set; } = new A_DocumentUtiliy();
        public static A_ProductProfit A_ProductProfit { get; set; } = new A_ProductProfit();
        public static A_ProfitperAgent A_ProfitperAgent { get; set; } = new A_ProfitperAgent();
        public static A_ProfitperCustomer A_ProfitperCustomer { get; set; } = new A_ProfitperCustomer();
        public static A_AnnualCustomerProfit A_AnnualCustomerProfit { get; set; } = new A_AnnualCustomerProfit();
        public static A_PurchaseReport A_PurchaseReport { get; set; } = new A_PurchaseReport();
        public static A_SalesReport A_SalesReport { get; set; } = new A_SalesReport();
        public static A_InventoryReport A_InventoryReport { get; set; } = new A_InventoryReport();
        public static A_KardexProducts A_KardexProducts { get; set; } = new A_KardexProducts();
        public static A_LowRotationProduct A_LowRotationProduct { get; set; } = new A_LowRotationProduct();
        public static A_MaximusMinimous A_MaximusMinimous { get; set; } = new A_MaximusMinimous();
        public static A_InventoryReportByWarehouse A_InventoryReportByWarehouse { get; set; } = new A_InventoryReportByWarehouse();
        public static A_SalesByWarehouse A_SalesByWarehouse { get; set; } = new A_SalesByWarehouse();
        public static A_DaySales A_DaySales { get; set; } = new A_DaySales();
        public static A_PriceList A_PriceList { get; set; } = new A_PriceList();
        public static A_Dash_SalesIndicators A_Dash_SalesIndicators { get; set; } = new A_Dash_SalesIndicators();
        public static A_Dash_CollectionIndicators A_Dash_CollectionIndicators { get; set; } = new A_Dash_CollectionIndicators();
        public static A_CustomerAnalysis A_CustomerAnalysis { get; set; } = new A_CustomerAnalysis();
        public static A_ReportCollectionOfThePeriod A_ReportCollectionOfThePeriod { get; set; } = new A_ReportCollectionOfThePeriod();
        public static A_ReportCollectionStatus A_ReportCollectionStatus { get; set; } = new A_ReportCollectionStatus();
        public static A_MaxMinInventoryAnalysis A_MaxMinInventoryAnalysis { get; set; } = new A_MaxMinInventoryAnalysis();
        public static A_ProductABCReport A_ProductABCReport { get; set; } = new A_ProductABCReport();
        public static A_CustomerABCReport A_CustomerABCReport { get; set; } = new A_CustomerABCReport();
        public static A_AgentABCReport A_AgentABCReport { get; set; } = new A_AgentABCReport();

        #endregion ReportAuthorizations

        #region Get_DataTable_Methods

        /// <summary>
        /// Master list of the five report-level permissions, ids 1 to 5. ListAllReportPermissions
        /// picks from it by id and passes each pick through Clone(), and SetInBDInitialData writes
        /// these entries with type "R". Ids 6 to 10 belong to ListAllGlobalPermission instead.
        /// </summary>
        private static List<ReportWithPermissions.DetailPermission> ListAllPermissions = new()
        {
            new ReportWithPermissions.DetailPermission(){IdPermission = 1,Description="Acceso",Check = true},
            new ReportWithPermissions.DetailPermission(){IdPermission = 2,Description="Acceso 80/20",Check = true},
            new ReportWithPermissions.DetailPermission(){IdPermission = 3,Description="Acceso a Gráficas",Check = true},
            new ReportWithPermissions.DetailPermission(){IdPermission = 4,Description="Acceso a Exportar Excel",Check = true},
            new ReportWithPermissions.DetailPermission(){IdPermission = 5,Description="Acceso a Exportar PDF",Check = true}
        };


        /// <summary>
        /// Builds a new list on each call, so a caller that changes the entries does not affect
        /// later results. These five ids are stored with IdReport 0, which is how
        /// EvaluateProfileAndUpdate, SetInBDInitialAccessForProfileLevel and
        /// LoadPermissionValuesFromBD tell them from report rows. The switch in
        /// LoadPermissionValuesFromBD maps each id to one RuntimeEnvironment flag, so an id without
        /// a case there is stored but never read into a flag.
        /// </summary>
        public static List<GlobalPermission> ListAllGlobalPermission()
        {
            return new List<GlobalPermission>()
            {
                new GlobalPermission(){IdPermission = 6,Description="Acceso Al Sistema",Check = true},
                new GlobalPermission(){IdPermission = 7,Description="Acceso Costo / Utilidad / Margen",Check = true},
                new GlobalPermission(){IdPermission = 8,Description="Acceso Configuraciones SQL",Check = true},
                new GlobalPermission(){IdPermission = 9,Description="Acceso Configuraciones Moneda Extranjera",Check = true},
                new GlobalPermission(){IdPermission = 10,Description="Acceso Procesar Análisis De Cliente",Check = true}
            };
        }

        /// <summary>
        /// Builds the 25-report catalogue anew on each call. Each report takes the entries of
        /// ListAllPermissions whose ids appear in its inline list; Where keeps the order of
        /// ListAllPermissions, not of the inline list, and ids absent from it are ignored. For
        /// example, report 17 lists {1,3,5} and gets Acceso, Acceso a Gráficas and Acceso a
        /// Exportar PDF, with no Excel export. Ids must match the arms of GetReportInInterface, and
        /// the level steps of EvaluateStructLevelBD select ranges such as 13 to 16 by id.
        /// </summary>
        public static List<ReportWithPermissions> ListAllReportPermissions()
        {
            return new List<ReportWithPermissions>()
            {
                new ReportWithPermissions()
                {
                    // Report ids are the IdReport values written to the database; 0 is never used
                    // here because it marks global permissions.
                    Id = 1,
                    Description = "Dashboard / Top",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 3, 4, 5}.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 2,
                    Description = "Utilidad por Documento",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1,2,3, 4, 5}.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 3,
                    Description = "Utilidad por Producto",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1,2, 3, 4, 5}.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 4,
                    Description = "Utilidad por Agente",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 2,3, 4, 5}.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 5,
                    Description = "Utilidad por Cliente",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 2, 3, 4, 5}.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 6,
                    Description = "Utilidad por Cliente Anual",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4, }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 7,
                    Description = "Reporte de compras",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4, }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 8,
                    Description = "Reporte de ventas",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4, }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 9,
                    Description = "Inventario Actual",
                     PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4, }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 10,
                    Description = "Kárdex Global y por Almacén",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4, }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 11,
                    Description = "Productos de baja rotación",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4, }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 12,
                    Description = "Máximos y Mínimos",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4, }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 13,
                    Description = "Inventario Actual del Almacén",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 14,
                    Description = "Ventas Por Almacén",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 3, 4, 5 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 15,
                    Description = "Ventas Del Día",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4, 5 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 16,
                    Description = "Lista de Precios",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4, 5 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 17,
                    Description = "Dashboard Indicadores Venta",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1,3,5 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 18,
                    Description = "Dashboard Indicadores Cobranza",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1,3,4,5 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 19,
                    Description = "Análisis de cliente General",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 20,
                    Description = "Cobranza del periodo",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 21,
                    Description = "Pronostico de cobranza",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 22,
                    Description = "Análisis de máximos y mínimos",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 23,
                    Description = "ABC de Productos",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 24,
                    Description = "ABC de Clientes",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                },
                new ReportWithPermissions()
                {
                    Id = 25,
                    Description = "ABC de Agentes",
                    PermissionsIndOfReportByPerfil = new(ListAllPermissions.Where(x =>new List<int>(){1, 4 }.Contains(x.IdPermission)).Select(x => x.Clone()))
                }
            };
        }

        #endregion Get_DataTable_Methods

        #region Lvl_0_Methods

        /// <summary>
        /// For one profile, adds every access row the catalogue defines but the stored rows lack,
        /// each granted with Access = true. Rows already present are left untouched, whatever their
        /// Access value. Pairs are matched on (IdReport, IdPermission) against the rows read once
        /// at the start, so rows inserted during this call are not re-read. The notice at the end
        /// appears when at least one insert succeeded.
        /// </summary>
        public async Task EvaluateProfileAndUpdate(int IDProfileLevel)
        {
            // Ends true if any insert in either section succeeded; a pair whose six attempts all
            // fail does not set it.
            bool IsAgregate = false;
            var ListOf_Permission = await PermissionRepository.GetPermisos(IDProfileLevel);

            #region Lvl_Reports

            foreach (var itemRWP in ListAllReportPermissions())
            {
                foreach (var itemDP in itemRWP.PermissionsIndOfReportByPerfil)
                {
                    // Matches on both ids, so a row for the same permission under another report
                    // does not count. Example: a profile holding (1,4) but not (1,5) gets only
                    // (1,5) inserted for report 1.
                    var item1 = ListOf_Permission.Where(x => x.IdReport == itemRWP.Id && x.IdPermission == itemDP.IdPermission)
                        .FirstOrDefault();

                    if (item1 == null)
                    {
                        // Allows up to six attempts: intent runs 0 through 5, and the loop also
                        // stops on the first true from InsertAccess. After six failures the pair
                        // is skipped and the loop moves on to the next one.
                        int intent = 0;
                        bool state = false;
                        while (intent <= 5 && state == false)
                        {
                            BIAccess BI = new BIAccess()
                            {
                                IdProfile = IDProfileLevel,
                                IdReport = itemRWP.Id,
                                IdPermission = itemDP.IdPermission,
                                Access = true
                            };
                            state = await PermissionRepository.InsertAccess(BI);

                            intent++;
                        }
                        IsAgregate |= state;
                    }
                }
            }

            #endregion Lvl_Reports

            #region Main_Permissions

            // Global permissions are checked only against rows with IdReport 0, the same key under
            // which SetInBDInitialAccessForProfileLevel writes them and LoadPermissionValuesFromBD
            // reads them.
            foreach (var itemGP in ListAllGlobalPermission())
            {
                var item1 = ListOf_Permission.Where(x => x.IdReport == 0 && x.IdPermission == itemGP.IdPermission)
                    .FirstOrDefault();

                if (item1 == null)
                {
                    int intent = 0;
                    bool state = false;
                    while (intent <= 5 && state == false)
                    {
                        BIAccess BI = new BIAccess()
                        {
                            IdProfile = IDProfileLevel,
                            IdReport = 0,
                            IdPermission = itemGP.IdPermission,
                            Access = true
                        };
                        state = await PermissionRepository.InsertAccess(BI);

                        intent++;
                    }
                    IsAgregate |= state;
                }
            }

            #endregion Main_Permissions

            if (IsAgregate)
            {
                System.Windows.MessageBox.Show("Se generaron nuevas declaraciones de permisos para este perfil", "Perfil con permisos pendientes", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Brings the structure of the permission tables up to level 6, the level the current
        /// catalogue matches. Each branch adds the permissions and reports introduced at its level,
        /// stores the next level, shows a notice and calls itself. The recursive call re-reads the
        /// level, so the next branch runs only once UpdateNivelDB has stored the new value. Levels
        /// 6 and above match no branch and end the chain. Example: a stored level 4 runs branches 4
        /// and 5, shows two notices and stops at 6.
        /// </summary>
        public async Task EvaluateStructLevelBD()
        {
            int level = 0;
            level = await PermissionRepository.GetNivelDB();

            // Level 0 means empty tables. The full current catalogue is written at once, and the
            // level is set to 6 without a recursive call, so no level step runs on the next
            // call to this method.
            if (level == 0)
            {
                // Writes permission and report definitions only; no profile receives access rows
                // in this branch.
                await SetInBDInitialData();
                level = 6;
                int contador = 0;
                bool estado = false;

                do
                {
                    estado = await PermissionRepository.UpdateNivelDB(level);
                    contador++;
                } while (contador <= 5 && estado == false);
                // The {6} and other literal interpolations always print the fixed number, whatever
                // the outcome of UpdateNivelDB.
                System.Windows.MessageBox.Show($"Se actualizo la base de datos directamente al nivel {6}", $"Gestión de permisos - Nivel Actualización: {6}", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else if (level == 1)
            {
                // Going from level 1 to 2 adds global permission 8 and grants it to profile 1
                // alone. Other profiles get it later through EvaluateProfileAndUpdate, as the
                // notice advises, because ListAllGlobalPermission contains id 8.
                int contador = 0;
                bool estado = false;

                // Like the other do-while retries in this method, this one makes at most six
                // attempts: contador goes from 1 to 6, and the loop exits on the first true.
                do
                {
                    estado = await PermissionRepository.InsertPermission(new BIPermission
                    {
                        IdPermission = 8,
                        Description = "Acceso Configuraciones SQL",
                        Type = "A"
                    });
                    contador++;
                } while (contador <= 5 && estado == false);

                contador = 0;
                estado = false;

                do
                {
                    estado = await PermissionRepository.InsertAccess(new BIAccess()
                    {
                        IdProfile = 1,
                        IdReport = 0,
                        IdPermission = 8,
                        Access = true
                    });
                    contador++;
                } while (contador <= 5 && estado == false);

                // The level is stored only after the inserts above, and it advances even if those
                // inserts used up their attempts. If the run stops before this point, the level
                // stays at 1 and this branch runs again on the next call.
                level = 2;
                contador = 0;
                estado = false;

                do
                {
                    estado = await PermissionRepository.UpdateNivelDB(level);
                    contador++;
                } while (contador <= 5 && estado == false);
                System.Windows.MessageBox.Show("Se realizo la declaración de un nuevo tipo de acceso:\n\n<----- 'Acceso Configuraciones SQL' ----->\n\nSe activo automáticamente el acceso para el perfil supervisor, se recomienda ir a actualizar permisos para el resto de perfiles ", $"Gestión de permisos - Nivel Actualización: {2}", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                // Continues the chain at level 2 once the stored value reads back as 2.
                await EvaluateStructLevelBD();
            }
            else if (level == 2)
            {
                // Going from level 2 to 3 adds global permission 9, grants it to profile 1, and
                // adds the definitions of reports 13 to 16.
                int contador = 0;
                bool estado = false;

                do
                {
                    estado = await PermissionRepository.InsertPermission(new BIPermission
                    {
                        IdPermission = 9,
                        Description = "Acceso Configuraciones Moneda Extranjera",
                        Type = "A"
                    });
                    contador++;
                } while (contador <= 5 && estado == false);

                contador = 0;
                estado = false;

                do
                {
                    estado = await PermissionRepository.InsertAccess(new BIAccess()
                    {
                        IdProfile = 1,
                        IdReport = 0,
                        IdPermission = 9,
                        Access = true
                    });
                    contador++;
                } while (contador <= 5 && estado == false);
                // Descriptions come from the catalogue, so report definitions added here match
                // those that SetInBDInitialData writes on a fresh database.
                foreach (var acc in ListAllReportPermissions().Where(x => x.Id >= 13 && x.Id <= 16))
                {
                    contador = 0;
                    estado = false;
                    do
                    {
                        estado = await PermissionRepository.InsertReport(new BIReport
                        {
                            IdReport = acc.Id,
                            Description = acc.Description
                        });
                        contador++;
                    } while (contador <= 5 && estado == false);
                }
                level = 3;
                contador = 0;
                estado = false;

                do
                {
                    estado = await PermissionRepository.UpdateNivelDB(level);
                    contador++;
                } while (contador <= 5 && estado == false);

                // This notice also lists reports 13 to 16, which this branch inserts above.
                System.Windows.MessageBox.Show("Se realizo la declaración de un nuevo tipo de acceso:\n\n<----- 'Acceso Configuraciones Moneda Extranjera' ----->\n\nSe activo automáticamente el acceso para el perfil supervisor, \n\n Se realizo la declaración de nuevos reportes:\n <----- 'Inventario Actual del Almacén' ----->\n <----- 'Ventas Por Almacén' ----->\n <----- 'Ventas Del Día' ----->\n <----- 'Lista de Precios' ----->\n\nse recomienda ir a actualizar permisos para el resto de perfiles ", $"Gestión de permisos - Nivel Actualización: {3}", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                await EvaluateStructLevelBD();
            }
            else if (level == 3)
            {
                // Going from level 3 to 4 adds report definitions 17 and 18 and writes a global
                // access for permission 9 to profile 1.
                int contador = 0;
                bool estado = false;

                do
                {
                    estado = await PermissionRepository.InsertReport(new BIReport
                    {
                        IdReport = 17,
                        Description = "Dashboard Indicadores Venta"
                    });
                    contador++;
                } while (contador <= 5 && estado == false);
                contador = 0;
                estado = false;
                do
                {
                    estado = await PermissionRepository.InsertReport(new BIReport
                    {
                        IdReport = 18,
                        Description = "Dashboard Indicadores Cobranza"
                    });
                    contador++;
                } while (contador <= 5 && estado == false);
                contador = 0;
                estado = false;

                do
                {
                    estado = await PermissionRepository.InsertAccess(new BIAccess()
                    {
                        IdProfile = 1,
                        IdReport = 0,
                        IdPermission = 9,
                        Access = true
                    });
                    contador++;
                } while (contador <= 5 && estado == false);
                level = 4;
                contador = 0;
                estado = false;

                do
                {
                    estado = await PermissionRepository.UpdateNivelDB(level);
                    contador++;
                } while (contador <= 5 && estado == false);
                System.Windows.MessageBox.Show("Se realizo la declaración de nuevos reportes:\n <----- 'Dashboard Indicadores Venta' ----->\n <----- 'Dashboard Indicadores Cobranza' ----->\n\nse recomienda ir a actualizar permisos para el resto de perfiles ", $"Gestión de permisos - Nivel Actualización: {4}", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                await EvaluateStructLevelBD();
            }
            else if (level == 4)
            {
                // Going from level 4 to 5 adds global permission 10 and the definition of report
                // 19. No access row is written in this branch, so profiles, profile 1 included,
                // get access to these only through EvaluateProfileAndUpdate.
                int contador = 0;
                bool estado = false;

                do
                {
                    estado = await PermissionRepository.InsertPermission(new BIPermission
                    {
                        IdPermission = 10,
                        Description = "Acceso Procesar Análisis De Cliente",
                        Type = "A"
                    });
                    contador++;
                } while (contador <= 5 && estado == false);
                contador = 0;
                estado = false;

                do
                {
                    estado = await PermissionRepository.InsertReport(new BIReport
                    {
                        IdReport = 19,
                        Description = "Análisis de cliente General"
                    });
                    contador++;
                } while (contador <= 5 && estado == false);

                level = 5;
                contador = 0;
                estado = false;

                do
                {
                    estado = await PermissionRepository.UpdateNivelDB(level);
                    contador++;
                } while (contador <= 5 && estado == false);
                System.Windows.MessageBox.Show("Se realizo la declaración de un nuevo reporte:\n <----- 'Análisis de cliente General' ----->\n Se realizo la declaración de un nuevo acceso\n <----- 'Acceso Procesar Análisis De Cliente' ----->\n\nse recomienda ir a actualizar permisos para el resto de perfiles ", $"Gestión de permisos - Nivel Actualización: {5}", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                await EvaluateStructLevelBD();
            }
            else if (level == 5)
            {
                // Going from level 5 to 6 adds the definitions of reports 20 to 25, taken from the
                // catalogue, and writes no access rows.
                foreach (var acc in ListAllReportPermissions().Where(x => x.Id >= 20 && x.Id <= 25))
                {
                    int contador = 0;
                    var estado = false;

                    // Uses a while loop that checks the bound before each try, with the same limit
                    // of six attempts as the do-while loops above.
                    while (contador <= 5 && estado == false)
                    {
                        estado = await PermissionRepository.InsertReport(new BIReport
                        {
                            IdReport = acc.Id,
                            Description = acc.Description
                        });
                        contador++;
                    }
                }
                level = 6;
                int intent = 0;
                bool state = false;

                while (intent <= 5 && state == false)
                {
                    state = await PermissionRepository.UpdateNivelDB(level);
                    intent++;
                }
                System.Windows.MessageBox.Show("Se realizo la declaración de nuevos reporte:\n <----- 'Cobranza del periodo' ----->\n <----- 'Pronostico de cobranza' ----->\n <----- 'Análisis de máximos y mínimos' ----->\n <----- 'ABC de Productos' ----->\n <----- 'ABC de Clientes' ----->\n <----- 'ABC de Agentes' ----->\n Se realizo la declaración de un nuevo acceso\n <----- 'Acceso Procesar Análisis De Cliente' ----->\n\nse recomienda ir a actualizar permisos para el resto de perfiles ", $"Gestión de permisos - Nivel Actualización: {6}", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                await EvaluateStructLevelBD();
            }
        }

        #endregion Lvl_0_Methods

        #region LvlMethods

        /// <summary>
        /// Loads one profile's stored rows into the in-memory authorisation state. It first empties
        /// PropsPermission on each report object from id 1 upwards, stopping at the first id whose
        /// object or PropsPermission is null, which with the current mapping is id 26. Global rows
        /// then set RuntimeEnvironment flags, and report rows fill each report's PropsPermission
        /// keyed by permission id.
        /// </summary>
        internal async Task LoadPermissionValuesFromBD(int IDProfileLevel)
        {
            var ListOf_Permission = await PermissionRepository.GetPermisos(IDProfileLevel);

            int contador = 1;
            // The ?. lets the loop reach id 26, where GetReportInInterface returns null, and end
            // there instead of throwing.
            while (GetReportInInterface(contador)?.PropsPermission is not null)
            {
                GetReportInInterface(contador)?.PropsPermission?.Clear();
                contador++;
            }

            // A null result skips both loading steps, leaving the RuntimeEnvironment flags as they
            // were and the report permissions just cleared.
            if (!(ListOf_Permission is null))
            {
                (ListOf_Permission
                .Where(x => x.IdReport == 0)

                .OrderBy(x => x.IdPermission) as IEnumerable<PermissionRegistration>)

                .ToList()?.ForEach(x =>
                {
                    // Only ids 6 to 10 are mapped, and any other global id is ignored. A flag
                    // whose row is absent keeps the value it had before this call.
                    switch (x.IdPermission)
                    {
                        case 6: RuntimeEnvironment.AccessSystemPermission = x.Access; break;
                        case 7: RuntimeEnvironment.SalesUtilityAccess = x.Access; break;
                        case 8: RuntimeEnvironment.AccessSQLConfig = x.Access; break;
                        case 9: RuntimeEnvironment.AccessCurrencyConfig = x.Access; break;
                        case 10: RuntimeEnvironment.ProcessCustomerAnalysisAccess = x.Access; break;
                    }
                });
            }
            // Set true when a stored row names a report id that GetReportInInterface has no object
            // for, for example a report 26 defined on the server. The warning below then tells the
            // user that this machine is older than the server.
            bool isVersionCorrect = false;
            if (!(ListOf_Permission is null))
            {
                (ListOf_Permission.Where(x => x.IdReport != 0)
                .OrderBy(x => (x.IdReport, x.IdPermission)) as IEnumerable<PermissionRegistration>)
                .ToList()?.ForEach(item =>
                {
                    // Flag is always true here, so every row for an unknown report sets
                    // isVersionCorrect before the row is skipped.
                    bool Flag = true;
                    if (GetReportInInterface(item.IdReport)?.PropsPermission is null)
                    {
                        isVersionCorrect |= Flag;
                        return;
                    }

                    // When the same (IdReport, IdPermission) pair appears more than once, the
                    // first row in sort order is kept and later ones are ignored, instead of Add
                    // throwing on a duplicate key.
                    if (!GetReportInInterface(item.IdReport).PropsPermission.ContainsKey(item.IdPermission))
                    {
                        GetReportInInterface(item.IdReport)
                            .PropsPermission
                            .Add(item.IdPermission, item.Access);
                    }
                });
            }
            if (isVersionCorrect)
            {
                System.Windows.MessageBox.Show("Este equipo tiene una version anterior al servidor", $"Tablero Comercial v{RuntimeEnvironment.Version}", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Writes the definitions of the whole catalogue: the five report-level permissions, the
        /// five global permissions, then the 25 reports. That is 35 inserts when each succeeds on
        /// its first try. A definition whose six attempts all fail is passed over without stopping
        /// the rest. No access rows are written here; SetInBDInitialAccessForProfileLevel does that
        /// per profile.
        /// </summary>
        internal async Task SetInBDInitialData()
        {
            #region Permiso

            foreach (var itemDP in ListAllPermissions)
            {
                int intent = 0;
                bool state = false;
                while (intent <= 5 && state == false)
                {
                    // Type "R" here and "A" below separate report-level from global permission
                    // definitions; the level steps of EvaluateStructLevelBD also use "A" for ids 8
                    // to 10.
                    state = await PermissionRepository.InsertPermission(new BIPermission
                    {
                        IdPermission = itemDP.IdPermission,
                        Description = itemDP.Description,
                        Type = "R"
                    });
                    intent++;
                }
            }

            #endregion Permiso

            #region GlobalPermission

            foreach (var itemGP in ListAllGlobalPermission())
            {
                int intent = 0;
                bool state = false;
                while (intent <= 5 && state == false)
                {
                    state = await PermissionRepository.InsertPermission(new BIPermission
                    {
                        IdPermission = itemGP.IdPermission,
                        Description = itemGP.Description,
                        Type = "A"
                    });
                    intent++;
                }
            }

            #endregion GlobalPermission

            #region Report

            // Only id and description are stored per report. Which permissions apply to a report
            // is not written as a definition and appears only in the access rows created per
            // profile.
            foreach (var itemRWP in ListAllReportPermissions())
            {
                int intent = 0;
                bool state = false;
                while (intent <= 5 && state == false)
                {
                    state = await PermissionRepository.InsertReport(new BIReport
                    {
                        IdReport = itemRWP.Id,
                        Description = itemRWP.Description
                    });
                    intent++;
                }
            }

            #endregion Report
        }

        /// <summary>
        /// Grants one profile every access the catalogue defines, each with Access = true, without
        /// reading existing rows first, unlike EvaluateProfileAndUpdate. With the current catalogue
        /// that is 71 report rows plus 5 global rows under IdReport 0: 76 inserts when each
        /// succeeds at once. For example, report 1 contributes 4 rows, reports 2 to 5 contribute 5
        /// each, and report 6 contributes 2.
        /// </summary>
        internal async Task SetInBDInitialAccessForProfileLevel(int IDProfileLevel)
        {
            #region Report

            foreach (var itemRWP in ListAllReportPermissions())
            {
                foreach (var itemDP in itemRWP.PermissionsIndOfReportByPerfil)
                {
                    int intent = 0;
                    bool state = false;
                    while (intent <= 5 && state == false)
                    {
                        state = await PermissionRepository.InsertAccess(new BIAccess()
                        {
                            IdProfile = IDProfileLevel,
                            IdReport = itemRWP.Id,
                            IdPermission = itemDP.IdPermission,
                            Access = true
                        });
                        intent++;
                    }
                }
            }

            #endregion Report

            #region GlobalPermission

            // Global accesses use IdReport 0, the same key EvaluateProfileAndUpdate checks for
            // them.
            foreach (var itemGP in ListAllGlobalPermission())
            {
                int intent = 0;
                bool state = false;
                while (intent <= 5 && state == false)
                {
                    state = await PermissionRepository.InsertAccess(new BIAccess()
                    {
                        IdProfile = IDProfileLevel,
                        IdReport = 0,
                        IdPermission = itemGP.IdPermission,
                        Access = true
                    });
                    intent++;
                }
            }

            #endregion GlobalPermission
        }

        #endregion LvlMethods

        /// <summary>
        /// Maps a report id to its static authorisation object. Ids outside 1 to 25, including 0
        /// for global rows, return null, and callers rely on that null. LoadPermissionValuesFromBD
        /// stops clearing at the first null and treats rows for such ids as coming from a newer
        /// server. A new report needs an arm here with the next id, a static property above, and an
        /// entry in ListAllReportPermissions.
        /// </summary>
        public static IBasePropsAuthorization GetReportInInterface(int IdReport)
        {
            return IdReport switch
            {
                1 => A_Dash_SalesAndTops,
                2 => A_DocumentUtiliy,
                3 => A_ProductProfit,
                4 => A_ProfitperAgent,
                5 => A_ProfitperCustomer,
                6 => A_AnnualCustomerProfit,
                7 => A_PurchaseReport,
                8 => A_SalesReport,
                9 => A_InventoryReport,
                10 => A_KardexProducts,
                11 => A_LowRotationProduct,
                12 => A_MaximusMinimous,
                13 => A_InventoryReportByWarehouse,
                14 => A_SalesByWarehouse,
                15 => A_DaySales,
                16 => A_PriceList,
                17 => A_Dash_SalesIndicators,
                18 => A_Dash_CollectionIndicators,
                19 => A_CustomerAnalysis,
                20 => A_ReportCollectionOfThePeriod,
                21 => A_ReportCollectionStatus,
                22 => A_MaxMinInventoryAnalysis,
                23 => A_ProductABCReport,
                24 => A_CustomerABCReport,
                25 => A_AgentABCReport,
                _ => null,
            };
        }

        /// <summary>
        /// Grants the current user's profile, RuntimeEnvironment.LevelUser, access to every store
        /// that GetStoreAll returns for that level. It is static and builds its own repositories.
        /// It inserts without checking for existing warehouse rows, and each insert gets up to six
        /// attempts.
        /// </summary>
        internal async static Task FillMissingDataWarehousePermission()
        {
            IStoreRepository SR = new StoreRepository();
            IPermissionRepository PermissionRepository = new PermissionRepository();
            
            List<SelectItem>? list = await SR.GetStoreAll(RuntimeEnvironment.LevelUser);
            foreach (var item in list)
            {                
               
                int intent = 0;
                bool state = false;
                while (intent <= 5 && state == false)
                {
                    // Warehouse access is written as the integer 1, unlike the true used for
                    // report and global access rows.
                    state = await PermissionRepository.InsertAccessWarehouse(new BIalmacenAcceso()
                    {
                        IdProfile = RuntimeEnvironment.LevelUser,
                        IdWarehouse = item.Id,
                        Access = 1
                    });
                    intent++;
                }
            }
        }

    }
}
