/*
 * Property-only contract for an incident report: its time, length in minutes, type, location and
 * operator, plus the target and serial number.
 */
using System;

namespace Selmedex.Reporting
{
    public interface IIncidentReport
    {
        int IncidentMinutes { get; set; }
        DateTime IncidentTime { get; set; }
        string IncidentType { get; set; }
        string Location { get; set; }
        string Operator { get; set; }

        string ReportFor { get; set; }
        string SerialNumber { get; set; }
    }
}
