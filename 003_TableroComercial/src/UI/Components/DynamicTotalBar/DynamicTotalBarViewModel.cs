using System.Collections.Generic;
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Components.DynamicTotalBar
{
    /// <summary>
    /// Bar of report totals; the owner defines the totals by key (label, value and the format
    /// parameter of each) and later writes their values.
    /// </summary>
    internal class DynamicTotalBarViewModel : ViewModelBase
    {
        private Dictionary<string, TextBlockContentTotal> _dictionaryOf_Totals = new Dictionary<string, TextBlockContentTotal>();

        public Dictionary<string, TextBlockContentTotal> DictionaryOf_Totals { get => _dictionaryOf_Totals; set { _dictionaryOf_Totals = value; OnPropertyChanged(); } }

        /// <summary>
        /// Puts every total back to zero of its own kind: counts stay integers so their "N0"
        /// format still applies, amounts become 0.0.
        /// </summary>
        public void SetAllValuesCero()
        {
            foreach (TextBlockContentTotal total in DictionaryOf_Totals.Values)
            {
                total.Value = total.Value is int ? 0 : 0.0;
            }
        }
    }
}
