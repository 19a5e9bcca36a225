/*
 * Decides whether the installed accounting system carries an accepted serial by reading value
 * names under the registry key at szRegKeySistema in the local machine hive. ValidarSerie passes
 * the accepted list to GetSerial. GetSerial picks the value name with the latest embedded date,
 * and ReturnNumSerial then reads that value's data to compare against the list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Tablero_Comercial
{
    internal static class AppHelpers
    {
        private static readonly string szRegKeySistema = @"SOFTWARE\WOW6432Node\Computación en Acción, SA CV\AppKey\ContPAQ_i_Comercial\Temp";
        private static readonly string SerieConcat = "Serial-";
        /// <summary>
        /// Holds the value name that GetSerial chose; because it is static, it keeps its last match
        /// across calls.
        /// </summary>
        private static string KeySerial = "";

        //Series Nuevas a utilizar por perpetuidad
        private static readonly List<string> NumeroSerie = new List<string> { "SERIE_PLACEHOLDER_1", "SERIE_PLACEHOLDER_2", "SERIE_PLACEHOLDER_3", "SERIE_PLACEHOLDER_4" };

        public static bool ValidarSerie()
        {
            return GetSerial(NumeroSerie);
        }

        private static bool GetSerial(List<string> NumSerial)
        {

            bool EncontroSerie = false;
            // Starting point for the date comparison, so any later date found in a value name
            // replaces it.
            DateTime FechaMayor = Convert.ToDateTime("01/01/1900");

            var Millave = Registry.LocalMachine.OpenSubKey(szRegKeySistema);
            String[] Variablas = Millave.GetValueNames();

            foreach (string Every in Variablas)
            {
                if (Every.Contains(SerieConcat))
                {
                    // For a name such as Serial-YYYYMMDD, the text after the first dash is cut
                    // into 4, 2 and 2 characters and rebuilt as YYYY/MM/DD before parsing;
                    // characters past the eighth are ignored.
                    string[] filterDate = Every.Split('-');

                    DateTime FechaTemporal = Convert.ToDateTime(string.Format("{0}/{1}/{2}", filterDate[1].Substring(0, 4), filterDate[1].Substring(4, 2), filterDate[1].Substring(6, 2)));

                    if (FechaTemporal > FechaMayor)
                    {
                        FechaMayor = FechaTemporal;
                        KeySerial = Every;
                    }
                }
            }

            if (Variablas != null && Variablas.Length != 0)
            {
                string SerialVigente = ReturnNumSerial(KeySerial);

                if (NumSerial.Contains(SerialVigente))
                {
                    EncontroSerie = true;
                }
                else
                {
                    EncontroSerie = false;
                }
            }

            return EncontroSerie;
        }

        private static string ReturnNumSerial(string KeySerial)
        {
            var Millave = Registry.LocalMachine.OpenSubKey(szRegKeySistema);

            return Millave.GetValue(KeySerial).ToString();
        }
    }
}
