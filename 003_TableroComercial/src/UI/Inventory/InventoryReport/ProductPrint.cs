/*
 * Pairs a ModePrintProduct value with a description text for it.
 */

using System;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    class ProductPrint
    {
        public ModePrintProduct ModePrintProduct { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Product, period and warehouse (code; empty for every warehouse) of the print of one
        /// product, its detail, the transfer document (13 entrada, 14 salida) its transfers count
        /// as, and the sheet of the workbook the print goes to.
        /// </summary>
        public string CodeProduct { get; set; }
        public DateTime InitialDate { get; set; }
        public DateTime FinishDate { get; set; }
        public string Almacene { get; set; } = string.Empty;
        public DetailInventory DetailInventory { get; set; }
        public int TypeOfTransfer { get; set; }
        public int ExcelWsItem { get; set; }
    }
}
