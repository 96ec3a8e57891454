/*
 * Map report contract: the properties pick the serial number, activity id and time range (or all
 * dates). CreateReport takes a QueryType and returns a MapReportResultCode, and the result can be
 * written as a Google HTML, GPX or KML file, each writer returning a bool.
 */
using System;
using Selmedex.Enumerations;

namespace Selmedex.Reporting
{
    public interface IMapReport
    {
        long ActivityId { get; set; }
        string FileName { get; set; }
        GooglePointType GoogleType { get; set; }
        MapReportType MapType { get; set; }
        bool SelectAllDates { get; set; }
        string SerialNumber { get; set; }
        DateTime TimeFrom { get; set; }
        DateTime TimeTo { get; set; }

        MapReportResultCode CreateReport(QueryType qt);
        bool WriteGoogleHtmlFile(string filename, GooglePointType pointType);
        bool WriteGpxFile(string filename);
        bool WriteKmlFile(string filename);
    }
}
