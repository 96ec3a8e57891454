using System.Data;

namespace dalnera.IncidentReport
{
    /// <summary>
    /// The incident report data. Its tables and columns come from the schema that selmedex
    /// writes the report with (Schema\IncidentReportDataSet.xsd), built in here.
    /// </summary>
    public class IncidentReportDataSet : DataSet
    {
        public IncidentReportDataSet()
        {
            ReadXmlSchema(typeof(IncidentReportDataSet).Assembly.GetManifestResourceStream("dalnera.Schema.IncidentReportDataSet.xsd"));
        }

        public DataTable tableDocumentInfo { get { return Tables["tableDocumentInfo"]; } }
        public DataTable tableLocatorInfo { get { return Tables["tableLocatorInfo"]; } }
        public DataTable tablePie01 { get { return Tables["tablePie01"]; } }
        public DataTable tablePie02 { get { return Tables["tablePie02"]; } }
        public DataTable tableCriteria { get { return Tables["tableCriteria"]; } }
        public DataTable tableStringList { get { return Tables["tableStringList"]; } }
        public DataTable tableModeStatistics { get { return Tables["tableModeStatistics"]; } }
        public DataTable tableTimeline { get { return Tables["tableTimeline"]; } }
    }
}
