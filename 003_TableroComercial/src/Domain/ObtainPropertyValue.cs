namespace Tablero_Comercial.Domain
{
    static class ObtainPropertyValue
    {
        /// <summary>
        /// Value of the public property of that name, or null when the object has none.
        /// </summary>
        public static object GetPropertyValue(object source, string propertyName) => source.GetType().GetProperty(propertyName)?.GetValue(source);
    }
}
