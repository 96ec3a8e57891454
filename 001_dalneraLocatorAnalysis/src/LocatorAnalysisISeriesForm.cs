/*
 * Shows a locator analysis report from an XML data file whose path the constructor receives. On
 * load, the file is read into a new LocatorAnalysisDataSet whose tables feed the report viewer. On
 * closing, the file is deleted.
 */
using System;
using System.IO;
using System.Windows.Forms;

using dalnera.IncidentReport;

namespace dalnera.LocatorAnalysis
{
    public partial class LocatorAnalysisISeriesForm : Form
    {
        string xmlFilename = null;

		public LocatorAnalysisISeriesForm( string reportDataFilename )
		{
            xmlFilename = reportDataFilename; // save XML report data filename

            InitializeComponent();
        }

        private void LocatorAnalysisISeriesReportForm_Load(object sender, EventArgs e)
        {
            // load the report data from the XML data file
            LocatorAnalysisDataSet filteredReport = new LocatorAnalysisDataSet();

            try
			{
                // If the file is missing or unreadable, the error is only shown and loading goes
                // on, so the report renders from whatever was read, possibly nothing.
                filteredReport.ReadXml( xmlFilename );

            }
            catch (Exception ex)
            {
                MessageBox.Show( ex.Message, "Error" );
            }


            // Each binding source is repointed from the designer's empty dataset to a table of the
            // dataset just read.
            this.tableDocumentInfoBindingSource.DataSource = filteredReport.tableDocumentInfo;
            this.tableLocatorInfoBindingSource.DataSource = filteredReport.tableLocatorInfo;
            this.tablePie01BindingSource.DataSource = filteredReport.tablePie01;
            this.tablePie02BindingSource.DataSource = filteredReport.tablePie02;
            this.tableCriteriaBindingSource.DataSource = filteredReport.tableCriteria;
            this.tableStringListBindingSource.DataSource = filteredReport.tableStringList;
            this.tableModeStatisticsBindingSource.DataSource = filteredReport.tableModeStatistics;

            this.reportViewer1.RefreshReport();
        }

        private void LocatorAnalysisISeriesReportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // delete the data file
            try
            {
                // The file is deleted on close, so it serves only one showing, and a failed delete
                // is ignored.
                if (File.Exists(xmlFilename))
                    File.Delete(xmlFilename);
            }
            catch {}
        }
    }
}
