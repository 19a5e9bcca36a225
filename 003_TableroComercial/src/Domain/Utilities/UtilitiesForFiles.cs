/*
 * Reports whether a file is locked by trying to open it with no sharing allowed.
 */
using System.IO;

namespace Tablero_Comercial.Domain.Utilities
{
    internal static class UtilitiesForFiles
    {
        internal static bool ArchivoAbierto(FileInfo archivo)
        {
            FileStream stream = null;

            try
            {
                stream = archivo.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                // Any IOException counts as open, including FileNotFoundException, so check
                // existence first as DialogBy does.
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return false;
        }
    }

}
