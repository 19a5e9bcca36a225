using Microsoft.Office.Interop.Excel;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace ExportKitAddInMicrosoftOfficeInteropExcel.Models
{
    /// <summary>
    /// Dispose releases only the Worksheet COM reference. The row counters are plain integers, and
    /// repeated Dispose calls release the same reference again.
    /// </summary>
    internal class WorksheetProperties : IDisposable
    {
        /// <summary>
        /// Planilha do Excel
        /// </summary>
        public Worksheet Worksheet { get; set; }

        /// <summary>
        /// Linha inicial dos valores
        /// </summary>
        public int RowInitialValues { get; set; }

        /// <summary>
        /// Linha para processamento de inserção de valores em todo processamento na <see cref="Worksheet"/>
        /// </summary>
        public int RowIteration { get; set; }

        public void Dispose()
        {
            if (Worksheet != null)
            {
                Marshal.ReleaseComObject(Worksheet);
            }
        }
    }
}
