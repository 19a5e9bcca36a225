using Tablero_Comercial.Properties;

namespace Tablero_Comercial.Domain.Helpers
{
    /// <summary>
    /// Keeps in the error log the text of an exception caught where nothing else can be done.
    /// </summary>
    static class CatchError
    {
        public static void CatchTxt(string text) => new Configuracion().GuardarError(text);
    }
}
