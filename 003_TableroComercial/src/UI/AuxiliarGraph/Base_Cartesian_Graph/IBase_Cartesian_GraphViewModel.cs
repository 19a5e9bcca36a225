namespace Tablero_Comercial.UI.AuxiliarGraph.Base_Cartesian_Graph
{
    /// <summary>
    /// The cartesian graph panel that WindowGraphView hosts.
    /// </summary>
    interface IBase_Cartesian_GraphViewModel
    {
    }
}
