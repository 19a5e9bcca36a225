namespace Tablero_Comercial.UI.Config.Preference.Tabs
{
    /// <summary>
    /// Keys of a report's PropsPermission dictionary, the same numbers Auth_Declaration reads.
    /// </summary>
    static class UserPermissions
    {
        /// <summary>
        /// Key 1: the user may open (see) the report, read by Auth_Declaration as Access.
        /// </summary>
        public const int Visualize = 1;
    }
}
