/*
 * A report choice: its id, its shown description and the presentation mode it uses.
 */
using Tablero_Comercial.UI.Dashboard.SalesandTops;

namespace Tablero_Comercial.Entities.Domain
{
    class ReportIn
    {
        #region Helpers

        public int Id { get; set; }

        public string Description { get; set; }

        public ModePresentation Mode { get; set; }
        #endregion

    }
}
