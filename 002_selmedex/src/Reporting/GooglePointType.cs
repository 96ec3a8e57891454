/*
 * How points are drawn by IMapReport.WriteGoogleHtmlFile: as a flag, a circle or a line.
 */
namespace Selmedex.Reporting
{
    public enum GooglePointType
    {
        Flag,
        Circle,
        Line
    }
}
