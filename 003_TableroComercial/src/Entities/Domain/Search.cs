/*
 * A selectable item with an id, a code and a name; setting Name raises a property change notice.
 * ObjectRepresentAll builds the entry that stands for all items.
 */
using System;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.Entities.Domain
{
    public class Search : VisualEntityBase, ICloneable
    {
        #region Helpers

        public int Id { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// Name of the setting looked up for Code, when the item is used as a settings key.
        /// </summary>
        public string SearchKey { get; set; }

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        #endregion

        #region Methods

        public static Search ObjectRepresentAll()
        {
            return new Search
            {
                Id = 0,
                Code = "(Todos)",
                Name = ""
            };
        }

        /// <summary>
        /// Copies Id, Code and Name only, so SearchKey starts as null on the copy.
        /// </summary>
        public object Clone()
        {
            return new Search
            {
                Id = Id,
                Code = Code,
                Name = Name,

            };
        }

        #endregion
    }

}
