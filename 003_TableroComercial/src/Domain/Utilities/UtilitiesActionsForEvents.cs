using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.Domain.Utilities
{
    public class UtilitiesActionsForEvents
    {
        public UtilitiesActionsForEvents()
        {
            //Contructor no hace nada
        }
        /// <summary>
        /// Método utilitario que selecciona el texto de un componente generico TextBox y no hace focus
        /// </summary>
        /// <param name="sender">Elemento TextBox siederMéthodo</param>
        public void SelectAllWithoutAddFocus(TextBox sender)
        {
            // Selects all text without moving focus, so it is safe to call from focus events.
            sender.SelectionStart = 0;
            sender.SelectionLength = sender.Text.Length;
        }

        /// <summary>
        /// Método que asigna el tamaño porporcional a columnas en estructura de grilla que
        /// se desean utilizando como parametro su propiedad SortMemberPath
        /// </summary>
        /// <param name="Dgv">Grilla donde se aplicarán las modificaciones de tamaño</param>
        /// <param name="listColumnsWidthRelative">Lista con la propiedad SortMemberPath les da el tamaño proporcional a cada columna</param>
        public void DGV_TargetUpdate_Space(DataGrid Dgv, List<string> listColumnsWidthRelative)
        {
            // Zeroing the chosen columns and forcing a layout pass first clears their old widths
            // before star sizing is applied.
            foreach (DataGridColumn col in Dgv.Columns)
            {
                if (listColumnsWidthRelative.Contains(col.SortMemberPath))
                {
                    col.Width = 0;
                }
            }

            try
            {
                Dgv.UpdateLayout();
            }
            catch { }
            // Equal star shares: four columns get 0.25 each; one or none gets 1.
            float TWitdh = listColumnsWidthRelative.Count >= 2 ? 1f / listColumnsWidthRelative.Count : 1F;
            foreach (DataGridColumn col in Dgv.Columns)
            {
                if (listColumnsWidthRelative.Contains(col.SortMemberPath))
                {
                    col.Width = new DataGridLength(TWitdh, DataGridLengthUnitType.Star);
                }
            }
        }

        /// <summary>
        /// Hides the reserved columns, matched by SortMemberPath, only when the user lacks sales
        /// utility access; otherwise the grid is left unchanged.
        /// </summary>
        public void Hidden_ColunmDGV_ByPermission(DataGrid Dgv, List<string> listColumnsReserve)
        {
            if (!RuntimeEnvironment.SalesUtilityAccess)
            {
                foreach (DataGridColumn col in Dgv.Columns)
                {
                    if (listColumnsReserve.Contains(col.SortMemberPath))
                    {
                        col.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
