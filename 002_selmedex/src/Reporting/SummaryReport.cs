using Selmedex.Enumerations;

namespace Selmedex.Reporting
{
    /// <summary>
    /// The I-series summary: the locator analysis of the serial number over all its logged dates,
    /// written in the LocatorAnalysisDataSet schema.
    /// </summary>
    public class SummaryReport : ISummaryReport
    {
        public string ReportFor { get; set; }
        public string SerialNumber { get; set; }

        public ResultCode CreateReport(string xmlFilename)
        {
            LatReport rpt = new LatReport
            {
                SerialNumber = SerialNumber,
                ReportFor = ReportFor,
                SelectAllDates = true
            };
            return rpt.CreateReport(xmlFilename);
        }
    }
}
