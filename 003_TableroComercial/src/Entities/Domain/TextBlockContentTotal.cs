/*
 * Holds the label, value and converter parameter of a total shown in a view. Each setter stores
 * its field and then raises OnPropertyChanged with the property's name.
 */
using Tablero_Comercial.Core;

namespace Tablero_Comercial.Entities.Domain
{
    class TextBlockContentTotal : VisualEntityBase
    {
        public string Label
        {
            get => _label; set
            {
                _label = value;
                // The name is a string literal, so renaming the property does not update it; the
                // same holds for Value and ConverterParam.
                OnPropertyChanged("Label");
            }
        }

        public object Value
        {
            get => _value; set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public string ConverterParam
        {
            get => _converterParam; set
            {
                _converterParam = value;
                OnPropertyChanged("ConverterParam");
            }
        }

        private string _label;
        private object _value;
        private string _converterParam;


    }
}
