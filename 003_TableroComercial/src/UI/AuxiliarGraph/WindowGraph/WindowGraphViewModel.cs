/*
 * Empty view model for the graph window; it adds no state.
 */
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.AuxiliarGraph.WindowGraph
{
    class WindowGraphViewModel : ViewModelBase
    {

        public WindowGraphViewModel()
        {

        }
    }
}
