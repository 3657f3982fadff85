using Veltelio.OrderManager.DataTransferObjects;

namespace Veltelio.OrderManager
{
    /// <summary>
    /// Builds reports on the order manager service.
    /// </summary>
    public interface IReporting
    {
        /// <summary>
        /// Returns the named report, filled from the queries, as a serialized report document.
        /// </summary>
        byte[] BuildReport(string reportName, ReportDataQuery[] queries);
    }
}
