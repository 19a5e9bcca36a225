namespace Tablero_Comercial.Domain
{
    /// <summary>
    /// Names of the processes whose duration is written to the activity time log, grouped by
    /// kind of process.
    /// </summary>
    static class ClassTYpeLogProcess
    {
        public enum ProcessLoadingDataToAccount
        {
            reportActivityOfSellerVsClient
        }
    }
}
