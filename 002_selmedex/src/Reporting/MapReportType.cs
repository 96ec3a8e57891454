/*
 * Map output formats, one for each of IMapReport's three file writers.
 */
namespace Selmedex.Reporting
{
    public enum MapReportType
    {
        GoogleHtml,
        Kml,
        Gpx,
    }
}
