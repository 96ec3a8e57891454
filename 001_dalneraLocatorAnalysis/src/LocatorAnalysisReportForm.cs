/*
 * Displays the locator analysis report from an XML data file passed to the constructor. Loading
 * reads the file into a new LocatorAnalysisDataSet and binds its tables to the report viewer.
 * Closing removes the file.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalnera.LocatorAnalysis
{
    public partial class LocatorAnalysisReportForm : Form
    {
        string xmlFilename = null;

		public LocatorAnalysisReportForm( string reportDataFilename )
		{
            xmlFilename = reportDataFilename; // save XML report data filename

            InitializeComponent();
        }

        private void LocatorAnalysisReportForm_Load(object sender, EventArgs e)
        {
            // load the report data from the XML data file
            LocatorAnalysisDataSet filteredReport = new LocatorAnalysisDataSet();

            try
			{
                // A read failure only shows a message box; binding and rendering still run, on a
                // dataset that may be empty or partly filled.
                filteredReport.ReadXml( xmlFilename );

            }
            catch (Exception ex)
            {
                MessageBox.Show( ex.Message, "Error" );
            }


            // The designer bound these sources to its own empty dataset, so here they are switched
            // to the tables just read.
            this.tableDocumentInfoBindingSource.DataSource = filteredReport.tableDocumentInfo;
            this.tableLocatorInfoBindingSource.DataSource = filteredReport.tableLocatorInfo;
            this.tablePie01BindingSource.DataSource = filteredReport.tablePie01;
            this.tablePie02BindingSource.DataSource = filteredReport.tablePie02;
            this.tableCriteriaBindingSource.DataSource = filteredReport.tableCriteria;
            this.tableStringListBindingSource.DataSource = filteredReport.tableStringList;
            this.tableModeStatisticsBindingSource.DataSource = filteredReport.tableModeStatistics;

            this.reportViewer1.RefreshReport();
        }

        private void LocatorAnalysisReportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // delete the data file
            try
            {
                // Errors while deleting are swallowed so that closing the form is never stopped.
                if (File.Exists(xmlFilename))
                    File.Delete(xmlFilename);
            }
            catch {}
        }
    }
}
