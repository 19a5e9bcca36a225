using System;
using System.Windows.Input;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.Entities.Domain
{

    /// <summary>
    /// Esta clase es un modelo de visualización que representa un item seleccionable
    /// (con checkbox) en la interfaz gráfica. Sirve para seleccionar varios elementos
    /// de un grupo y trabajar con ellos.
    /// </summary>
    internal class SelectItem : VisualEntityBase, ICloneable
    {

        /// <summary>
        /// A backing field is used so that the setter can raise a change notification.
        /// </summary>
        private bool _isChecked;

        /// <summary>
        /// Guarda el identificador.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// El código del item que se está seleccionando.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// El nombre del item que se está seleccionando.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// El mismo texto que Name, con el nombre que usan las listas de columnas extra.
        /// </summary>
        public string Description { get => Name; set => Name = value; }
        /// <summary>
        /// El mismo texto que Name, como título de la columna extra en el reporte de compras.
        /// </summary>
        public string Title => Name;
        /// <summary>
        /// Determina cuando el item (checkbox) se ha marcado (seleccionar).
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            // The notification lets a bound checkbox refresh. Id, Code and Name raise no
            // notification, so the UI does not see changes to them.
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }
        /// <summary>
        /// Comando usado en la interfaz gráfica.
        /// </summary>
        public ICommand OnChangeCheckCommand { get; set; }

        public int IdModelDocument { get; set; }

        public Search ToSearch()
        {
            // Only Id, Code and Name are carried into the Search object; the check state and the
            // command are not.
            return new Search { Id = this.Id, Code = this.Code, Name = this.Name };
        }
        /// <summary>
        /// The copy shares the same command instance as the original. The check state is copied
        /// through the property setter, so the new object raises its own notification.
        /// </summary>
        public object Clone()
        {
            return new SelectItem
            {
                Id = this.Id,
                Code = this.Code,
                Name = this.Name,
                IsChecked = this.IsChecked,
                OnChangeCheckCommand = this.OnChangeCheckCommand,
                IdModelDocument = this.IdModelDocument,
            };
        }
    }
}
