namespace Tablero_Comercial.Entities.Database.BI
{
    /// <summary>
    /// Row of BI_Preference_CSI: a preference and its description.
    /// </summary>
    class PreferenciasBI
    {
        public int IdPreference { get; set; }
        public string DescriptionPre { get; set; }
    }
}
