using System.Collections.Generic;
using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Domain.PropertyNotify
{
    /// <summary>
    /// Global state of the program, with change notification (whether a job is running and its
    /// animation shows), and the global resources of its Excel documents: their style, their
    /// constants, the documents read for the report in progress and the message box.
    /// </summary>
    internal class SingletonClassGlobal : ViewModelBase
    {
        #region Instancia
        /// <summary>
        /// The one instance of the program.
        /// </summary>
        public static SingletonClassGlobal Singleton { get; } = new SingletonClassGlobal();
        #endregion

        #region Propiedades
        private bool _isWorking;
        public bool IsWorking
        {
            get => _isWorking;
            set { _isWorking = value; OnPropertyChanged(); }
        }

        private bool _isAnimation;
        public bool IsAnimation
        {
            get => _isAnimation;
            set { _isAnimation = value; OnPropertyChanged(); }
        }
        #endregion

        #region Recursos globales
        /// <summary>
        /// Texts shared by the screens.
        /// </summary>
        internal static class GeneralConstants
        {
            public const string TituloMSGBoxAdvertencia = "Advertencia";
        }

        /// <summary>
        /// Style of the Excel documents: every cell of the sheet in Arial 8.
        /// </summary>
        internal static class GlobalResourceStyles
        {
            public static void setDocumentStyleExcelFormat(WorksheetProperties worksheetProperties)
            {
                var cells = worksheetProperties.Worksheet.Cells;
                cells.Font.Name = "Arial";
                cells.Font.Size = 8;
            }
        }

        /// <summary>
        /// Documents read for the report in progress, their lines by document key
        /// (MovementDetail.IdDocument).
        /// </summary>
        internal static class GlobalData_Documents
        {
            public static Dictionary<string, List<MovementDetail>> Documents { get; private set; } = new Dictionary<string, List<MovementDetail>>();

            /// <summary>
            /// Starts an empty dictionary for a new report.
            /// </summary>
            public static void InitializeDictionary() => Documents = new Dictionary<string, List<MovementDetail>>();
        }

        /// <summary>
        /// Icon of the program's message box.
        /// </summary>
        internal enum MessageBoxIcon
        {
            Information = (int)MessageBoxImage.Information
        }

        /// <summary>
        /// The program's message box: the WPF one with the program's icon set.
        /// </summary>
        internal sealed class MessageBoxERP
        {
            public MessageBoxResult MessageBoxERPShow(string message, string title, MessageBoxButton button, MessageBoxIcon icon) =>
                MessageBox.Show(message, title, button, (MessageBoxImage)icon);
        }
        #endregion
    }
}
