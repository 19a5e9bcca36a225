/*
 * Describes one pagination button: an id, the Skip and Take values of its page, a caption, and a
 * style that raises change notification, so highlighting can be swapped at runtime.
 */
using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.AuxiliarGraph.OthersComponents
{
    class ButtonPaginationContent : VisualEntityBase
    {
        public int Id { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public string Description { get; set; }
        private Style _StyleButton;

        public Style StyleButton
        {
            get { return _StyleButton; }
            set
            {
                _StyleButton = value;
                OnPropertyChanged(nameof(StyleButton));
            }
        }
        /// <summary>
        /// The setter is internal, so only code in this assembly assigns the command.
        /// </summary>
        public System.Windows.Input.ICommand ToNumberPageCommandAsReference { get; internal set; }
    }
}
