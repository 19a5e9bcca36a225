using System;
using System.IO;
using Newtonsoft.Json;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    /// <summary>
    /// Prints of a product.
    /// </summary>
    enum PrintProducts
    {
        prodinv
    }

    /// <summary>
    /// Export of the print of a product as JSON.
    /// </summary>
    static class PrintProduct
    {
        /// <summary>
        /// The print and its period (print, dates, warehouse) as JSON.
        /// </summary>
        public static string ToLap(PrintProducts print, DateTime initialDate, DateTime finishDate, string warehouse) =>
            JsonConvert.SerializeObject(new { print = print.ToString(), initialDate, finishDate, warehouse });

        /// <summary>
        /// Writes the print to "Impresion-Producto.json" in the reports folder of the company
        /// (formatting 0 on one line, 1 indented).
        /// </summary>
        public static void ExportJson(object print, int formatting)
        {
            string folder = Settings.Default.CompanyRoute + @"\Reportes Tablero";
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Impresion-Producto.json"), JsonConvert.SerializeObject(print, (Formatting)formatting));
        }
    }
}
