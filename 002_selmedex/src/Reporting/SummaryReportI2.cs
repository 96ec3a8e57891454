using Selmedex.Enumerations;

namespace Selmedex.Reporting
{
    /// <summary>
    /// The I2 summary: the locator analysis of the serial number over all its logged dates,
    /// written in the LocatorAnalysisDataSet schema.
    /// </summary>
    public class SummaryReportI2 : ISummaryReport
    {
        public string ReportFor { get; set; }
        public string SerialNumber { get; set; }

        public ResultCode CreateReport(string xmlFilename)
        {
            LatReportI2 rpt = new LatReportI2
            {
                SerialNumber = SerialNumber,
                ReportFor = ReportFor,
                SelectAllDates = true
            };
            return rpt.CreateReport(xmlFilename);
        }
    }
}
