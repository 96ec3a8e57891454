/*
 * Report contract with target and serial number properties; CreateReport takes an XML file name
 * and returns a ResultCode.
 */
using Selmedex.Enumerations;

namespace Selmedex
{
    public interface ISummaryReport
    {
        string ReportFor { get; set; }
        string SerialNumber { get; set; }

        ResultCode CreateReport(string xmlFilename);

    }
}
