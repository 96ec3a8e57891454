/*
 * Shows one incident report from an XML data file whose name the constructor keeps. On load it
 * reads that file into a fresh IncidentReportDataSet, binds each designer binding source to its
 * table and renders the report; on closing it deletes the file.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalnera.IncidentReport
{
    public partial class IncidentReportForm : Form
    {
        string xmlFilename = null;

        public IncidentReportForm( string reportDataFilename )
        {
            xmlFilename = reportDataFilename; // save XML report data filename

            InitializeComponent();
        }

        private void IncidentReportForm_Load(object sender, EventArgs e)
        {
            // load the report data from the XML data file
            IncidentReportDataSet filteredReport = new IncidentReportDataSet();

            try
            {
                filteredReport.ReadXml( xmlFilename );
            }
            catch (Exception ex)
            {
                // A failed read is only shown in a message box; the form still opens and binds the
                // tables with whatever rows they hold.
                MessageBox.Show( ex.Message, "Error" );
            }

            // The designer bound these sources to its own empty data set, so rebinding them here
            // is what gives the report its rows.
            this.tableDocumentInfoBindingSource.DataSource = filteredReport.tableDocumentInfo;
            this.tableLocatorInfoBindingSource.DataSource = filteredReport.tableLocatorInfo;
            this.tablePie01BindingSource.DataSource = filteredReport.tablePie01;
            this.tablePie02BindingSource.DataSource = filteredReport.tablePie02;
            this.tableCriteriaBindingSource.DataSource = filteredReport.tableCriteria;
            this.tableStringListBindingSource.DataSource = filteredReport.tableStringList;
            this.tableModeStatisticsBindingSource.DataSource = filteredReport.tableModeStatistics;
            this.tableTimelineBindingSource.DataSource = filteredReport.tableTimeline;

            this.reportViewer1.RefreshReport();
        }

        private void IncidentReportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // delete the data file
            try
            {
                // The file is deleted whether or not it was read; a failed delete is ignored.
                if (File.Exists(xmlFilename))
                    File.Delete(xmlFilename);
            }
            catch {}
        }
    }
}
