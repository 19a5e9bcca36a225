using LiveCharts.Wpf;
using Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.UI.Dashboard.SalesandTops.Graphics
{
    /// <summary>
    /// Top ten customers of the period, in one exercise or against a comparison exercise.
    /// </summary>
    internal class GraphTopCustomer_ContrastAmountUnits_ComparativeExercise_ViewModel : GraphTopAgentOrCustomer_ContrastAmountsUnits_ComparativeExercise_ViewModel<GraphTopCustomer_ContrastAmountsUnits_ComparativeExercise_View>
    {
        public GraphTopCustomer_ContrastAmountUnits_ComparativeExercise_ViewModel() : base(ByWay.Customer, "Cliente") { }

        public override CartesianChart GetChart() => ViewTeam?.CartesianChartClients;
    }
}
