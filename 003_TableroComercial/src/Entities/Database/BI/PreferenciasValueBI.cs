namespace Tablero_Comercial.Entities.Database.BI
{
    /// <summary>
    /// Row of BI_PreferenceValue_CSI; the value is stored in the ValueP column.
    /// </summary>
    class PreferenciasValueBI
    {
        public int IdSQL { get; set; }
        public int IdUser { get; set; }
        public int IdPreference { get; set; }
        public int IdReport { get; set; }
        public string ValueP { get; set; }

        public PreferenciasValue ToDomain()
        {
            // Only the value property changes name here, from ValueP to Value.
            return new PreferenciasValue()
            {
                IdSQL = IdSQL,
                IdUser = IdUser,
                IdPreference = IdPreference,
                IdReport = IdReport,
                Value = ValueP
            };
        }
    }
}
