/*
 * Checks that the report program opens a form for each known report type, binds the tables of the
 * XML file it is given to the form's ReportViewer, and deletes that file when the form closes or
 * when the type is refused. The data test fills a typed dataset, writes it to a temporary file,
 * opens it through Program.OpenReport with the type and path as arguments, then compares row
 * counts per data source. The cleanup clears the synchronization context that the shown form
 * leaves on the test thread.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using dalnera;
using dalnera.IncidentReport;
using dalnera.LocatorAnalysis;
using Microsoft.Reporting.WinForms;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests.Dalnera
{
    [TestClass]
    public class ReportFormTests
    {
        [TestCleanup]
        public void LeaveNoFormsContext()
        {
            // A shown form installs the WinForms synchronization context on the test thread; a later
            // test that waits there for async work would never see it continue.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        [DataTestMethod]
        [DataRow("iseries_locator_analysis_report")]
        [DataRow("i2_locator_analysis_report")]
        [DataRow("i2_incident_report")]
        public void ReportFormShowsEveryTableOfItsFileAndDeletesTheFileOnClosing(string reportType)
        {
            // Types containing "incident" use the incident dataset; both analysis types share the
            // locator analysis dataset.
            DataSet written = reportType.Contains("incident") ? (DataSet)new IncidentReportDataSet() : new LocatorAnalysisDataSet();
            for (int t = 0; t < written.Tables.Count; t++)
            {
                // Table t gets t + 1 rows, so tables 0, 1 and 2 hold 1, 2 and 3 rows, and a source
                // bound to the wrong table shows up as a count mismatch.
                for (int i = 0; i <= t; i++)
                {
                    DataRow row = written.Tables[t].NewRow();
                    foreach (DataColumn column in written.Tables[t].Columns)
                        row[column] = ValueAsWritten(column, i);
                    written.Tables[t].Rows.Add(row);
                }
            }
            string file = Path.GetTempFileName();
            written.WriteXml(file);

            using (Form form = Program.OpenReport(new[] { reportType, file }))
            {
                form.Show();
                ReportViewer viewer = form.Controls.OfType<ReportViewer>().Single();
                // Every table but DocumentInfo goes to the viewer, as in the two analysis forms.
                Assert.AreEqual(written.Tables.Count - 1, viewer.LocalReport.DataSources.Count);
                foreach (ReportDataSource source in viewer.LocalReport.DataSources)
                    Assert.AreEqual(written.Tables["table" + source.Name].Rows.Count, ((BindingSource)source.Value).Count, source.Name);
                form.Close();
            }
            // Disposing after Close is not enough on its own; the test needs the form's closing to
            // have removed the file.
            Assert.IsFalse(File.Exists(file));
        }

        [TestMethod]
        public void UnknownReportTypeIsRefusedAndItsFileDeleted()
        {
            string file = Path.GetTempFileName();
            // An unknown type gives no form, and the file passed with it is still removed.
            Assert.IsNull(Program.OpenReport(new[] { "monthly_report", file }));
            Assert.IsFalse(File.Exists(file));
        }

        /// <summary>A value of the kind selmedex's report writers put into the column.</summary>
        private static object ValueAsWritten(DataColumn column, int i)
        {
            // Columns are matched by name first; any other column gets i if it is an int and a
            // string otherwise.
            switch (column.ColumnName)
            {
                case "Period":
                case "Duration":
                    return new TimeSpan(0, 0, i);
                case "Percentage":
                    return float.NaN;
                case "Good":
                    return i.ToString();
                case "Time":
                    // With i = 0 this gives -1, and with i = 1 about -0.983.
                    return i / 60f - 1;
            }
            return column.DataType == typeof(int) ? (object)i : "Str" + i;
        }
    }
}
