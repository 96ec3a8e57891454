/*
 * Report contract with an integer Avg and Good criterion for each of four measures: auto, power,
 * radio and transmitter. CreateReport takes an XML file name and returns a ResultCode.
 */
using Selmedex.Enumerations;

namespace Selmedex.Reporting
{
    public interface ICriteriaBasedReport
    {
        int CriteriaAutoAvg { get; set; }
        int CriteriaAutoGood { get; set; }
        int CriteriaPowerAvg { get; set; }
        int CriteriaPowerGood { get; set; }
        int CriteriaRadioAvg { get; set; }
        int CriteriaRadioGood { get; set; }
        int CriteriaTransmitterAvg { get; set; }
        int CriteriaTransmitterGood { get; set; }

        ResultCode CreateReport(string xmlFilename);
    }
}
