/*
 * Chooses how IMapReport.CreateReport queries logs: by serial number and date range, or by
 * activity id.
 */
namespace Selmedex.Enumerations
{
    public enum QueryType
    {
        SerialNumberDateRange,
        ActivityId
    }
}
