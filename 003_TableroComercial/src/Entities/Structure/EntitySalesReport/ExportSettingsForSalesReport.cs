namespace Tablero_Comercial.Entities.Structure.EntitySalesReport
{
    /// <summary>
    /// Options of a sales report export: which grouping the sheet follows (customer, agent or
    /// product) and the IsVE73 and IsCoEd layout switches.
    /// </summary>
    internal class ExportSettingsForSalesReport
    {
        public bool IsVE73 { get; set; }
        public bool IsCoEd { get; set; }
        public bool IsCustomer { get; set; }
        public bool IsAgent { get; set; }
        public bool IsProduct { get; set; }
    }
}
