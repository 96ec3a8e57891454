/*
 * Map report outcomes: Ok, no logs, or no GPS data.
 */
namespace Selmedex.Reporting
{
    public enum MapReportResultCode
    {
        Ok,
        NoLogs,
        NoGpsData,
    }
}
