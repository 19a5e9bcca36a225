using LiveCharts.Wpf;
using Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.UI.Dashboard.SalesandTops.Graphics
{
    /// <summary>
    /// Top ten agents of the period, in one exercise or against a comparison exercise.
    /// </summary>
    internal class GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_ViewModel : GraphTopAgentOrCustomer_ContrastAmountsUnits_ComparativeExercise_ViewModel<GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_View>
    {
        public GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_ViewModel() : base(ByWay.Agent, "Agente") { }

        public override CartesianChart GetChart() => ViewTeam?.CartesianChartAgents;
    }
}
