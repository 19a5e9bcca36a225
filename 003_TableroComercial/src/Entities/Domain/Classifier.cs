/*
 * Named classifier whose values are split into a selected list and a not-selected list. Each
 * setter calls OnPropertyChanged with its own property name. Clone builds a new classifier whose
 * lists hold clones of every value, so edits to the copy leave the source unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.Entities.Domain
{
    internal class Classifier : VisualEntityBase, ICloneable
    {
        private string _name = string.Empty;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // The setter does not compare old and new values, so every assignment notifies,
                // even a repeated one.
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Starts as an empty list. Only replacing the whole list notifies; Add or Remove on the
        /// List&lt;T&gt; raises no property change.
        /// </summary>
        private List<ClassificationValue> _valuesNotSelect = new List<ClassificationValue>();
        public List<ClassificationValue> ValuesNotSelect
        {
            get
            {
                return _valuesNotSelect;
            }
            set
            {
                _valuesNotSelect = value;
                OnPropertyChanged("ValuesNotSelect");
            }
        }
        private List<ClassificationValue> _valuesSelect = new List<ClassificationValue>();
        public List<ClassificationValue> ValuesSelect
        {
            get
            {
                return _valuesSelect;
            }
            set
            {
                _valuesSelect = value;
                OnPropertyChanged("ValuesSelect");
            }
        }

        /// <summary>
        /// A null list stays null in the copy through the null-conditional operators. The copy's
        /// setters also call OnPropertyChanged while it is being built.
        /// </summary>
        public object Clone()
        {
            return new Classifier()
            {
                Name = _name,
                ValuesNotSelect = _valuesNotSelect?.Select(x => (ClassificationValue)x.Clone())?.ToList(),
                ValuesSelect = _valuesSelect?.Select(x => (ClassificationValue)x.Clone())?.ToList()
            };
        }
    }
}
