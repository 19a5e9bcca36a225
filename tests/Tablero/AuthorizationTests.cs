/*
 * Checks how the permission flags on report screens are derived from rights dictionaries, and that
 * the Authorization catalogue and its screens agree. FlagOfRight maps each report-level right id
 * to the name of the property that exposes it, and the catalogue test looks each name up by
 * reflection on the screen object for that report.
 */
using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Domain;
using Xunit;

namespace TableroComercial.Tests.Tablero
{
    /// <summary>Permission evaluation: the report catalogue of Authorization and the flags each screen reads.</summary>
    public class AuthorizationTests
    {
        static readonly Dictionary<int, string> FlagOfRight = new Dictionary<int, string>
        {
            [1] = "Access", [2] = "Report8020", [3] = "Graph", [4] = "Excel", [5] = "PDF"
        };

        [Fact]
        public void ScreenFlagsReadTheRightsLoadedForTheirReport()
        {
            var agents = new Auth_Declaration.A_ProfitperAgent { PropsPermission = new Dictionary<int, bool> { [1] = true, [2] = true, [4] = false } };

            // Rights 1 and 2 are true and 4 is false; 3 and 5 are absent, and an absent id reads
            // as false just as an explicit false does.
            Assert.Equal((true, true, false, false, false), (agents.Access, agents.Report8020, agents.Excel, agents.PDF, agents.Graph));
            agents.PropsPermission = null; // rights cleared: nothing is granted
            Assert.False(agents.Access);
        }

        [Fact]
        public void EveryCatalogueRightIsReadByAFlagOfItsReportScreen()
        {
            var reports = Authorization.ListAllReportPermissions();

            Assert.Equal(Enumerable.Range(1, 25), reports.Select(r => r.Id));
            foreach (var report in reports)
            {
                var screen = Authorization.GetReportInInterface(report.Id);
                // Reflection finds each flag property by its name, so renaming a flag property
                // makes this check fail.
                Assert.All(report.PermissionsIndOfReportByPerfil, right => Assert.NotNull(screen.GetType().GetProperty(FlagOfRight[right.IdPermission])));
            }
            // Global rights are stored under report 0, which no screen takes, and use their own ids.
            Assert.Null(Authorization.GetReportInInterface(0));
            Assert.Empty(Authorization.ListAllGlobalPermission().Select(g => g.IdPermission).Intersect(FlagOfRight.Keys));
        }
    }
}
