/*
 * Keeps process-wide settings in static properties that any part of the WPF application reads and
 * writes: the signed-in user, per-feature access flags, tax names and rates, decimal places, price
 * list names, currency choice and header colours. Each property starts at the default shown and
 * keeps whatever was last assigned, so code reading them relies on an earlier assignment; nothing
 * here loads them. It also reports the assembly version and finds an open window of a given type.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Tablero_Comercial.Domain
{
    public static class RuntimeEnvironment
    {
        /// <summary>
        /// Win32 index passed to GetWindowLong or SetWindowLong to read or write a window's style
        /// bits.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_MINIMIZEBOX = 0x00020000; //<--- Minimize button
        public const int ROWS_IN_WS_XLSX = 1000000;

        public static string SystemName { get; set; } = "Tablero Comercial";

        /// <summary>
        /// Every access flag starts false, so each feature stays denied until something sets it
        /// true.
        /// </summary>
        public static bool AccessSQLConfig { get; set; } = false;

        public static bool AccessCurrencyConfig { get; set; } = false;

        public static bool AccessSystemPermission { get; set; } = false;
        
        public static bool SalesUtilityAccess { get; set; } = false;

        public static bool ProcessCustomerAnalysisAccess { get; set; } = false;

        public static bool ShoppingReportAccess { get; set; } = false;

        public static bool KardexReportAccess { get; set; } = false;

        public static int IdUser { get; set; }

        public static int LevelUser { get; set; }

        public static string Version
        {
            get
            {
                // Empty is returned when reading the version fails; otherwise the result is the
                // dotted Version text of the executing assembly.
                string version = string.Empty;

                try
                {
                    version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch (Exception)
                {

                }

                return version;
            }
        }

        public static string NameTax1 { get; set; }

        public static string NameTax2 { get; set; }

        public static double CompanyTax1 { get; set; }

        public static double CompanyTax2 { get; set; }

        /// <summary>
        /// Decimal places for units, prices and costs each default to 2.
        /// </summary>
        public static int UnitsDecimals { get; set; } = 2;

        public static int PriceDecimals { get; set; } = 2;

        public static int CostDecimals { get; set; } = 2;

        /// <summary>
        /// Ten slots, each null until assigned.
        /// </summary>
        public static string[] NameListPrice { get; set; } = new string[10];

        public static bool PriceIva { get; set; }

        public static int IdCurrencySystem { get; set; } = 1;

        public static bool UseSystemCurrency { get; set; } = true;

        public static Color InteriorColorHeaders { get; set; } = ColorTranslator.FromHtml("#343A89");

        public static Color FontColorHeaders { get; set; } = Color.White;

        /// <summary>
        /// Most ranges a parallel styling pass works on at once: the share of processors set in
        /// the preferences.
        /// </summary>
        public static int TaskLimit => Utilities.UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor();

        /// <summary>
        /// First column of the kardex bands, by key: 8 the band of the movement labels (Entradas,
        /// Salidas, Existencia) and 9 the first of the two three-column spans of the totals; both
        /// start at column F, the first "Entradas".
        /// </summary>
        public static System.Collections.Generic.Dictionary<int, int> Dictionary { get; } = new System.Collections.Generic.Dictionary<int, int> { [8] = 6, [9] = 6 };


        /// <summary>
        /// Walks the application's open windows in collection order and returns the first visible
        /// one of type T, or null when none is open and visible; reading
        /// Application.Current.Windows needs the UI thread.
        /// </summary>
        public static T GetValidWindowForOwner<T>() where T : Window
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window is T one && one.IsVisible)
                {
                    dynamic d = window;
                    T result = d;
                    return result;
                }
            }

            return null;
        }
    }
}
