namespace Tablero_Comercial.Entities.Database
{
    // Enum with the identifier to consume classifications 
    public enum ClassificatioProduct
    {
        /// <summary>
        /// Classification is 0, not a stored id; the others are the stored ids.
        /// </summary>
        Classification = 0,
        Classification1 = 25,
        Classification2 = 26,
        Classification3 = 27,
        Classification4 = 28,
        Classification5 = 29,
        Classification6 = 30,
    }
}
