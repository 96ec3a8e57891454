using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using dalnera.IncidentReport;
using dalnera.LocatorAnalysis;

namespace dalnera
{
    /// <summary>
    /// Shows one report that selmedex has written to a temporary XML file:
    /// dalnera.exe &lt;type&gt;_report &lt;xml file&gt; [language].
    /// </summary>
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Form reportForm = OpenReport(args);
            if (reportForm == null)
            {
                MessageBox.Show("Usage: dalnera <report type> <xml file> [language]\nReport types: iseries_locator_analysis_report, i2_locator_analysis_report, " +
                    "iseries_incident_report, i2_incident_report, iseries_summary_report", "Error");
                return;
            }

            Application.Run(reportForm);
        }

        /// <summary>
        /// Sets the language, when given, and returns the form for the report type. For a missing
        /// argument or an unknown type it returns null and deletes the data file, which otherwise
        /// only a form deletes when it closes.
        /// </summary>
        public static Form OpenReport(string[] args)
        {
            if (args.Length < 2)
                return null;

            if (args.Length > 2 && args[2].Length > 0)
            {
                CultureInfo culture = new CultureInfo(args[2]);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }

            switch (args[0])
            {
                // The summary is a locator analysis over all dates, for I-series and I2 alike.
                case "iseries_locator_analysis_report":
                case "iseries_summary_report":
                    return new LocatorAnalysisISeriesForm(args[1]);
                case "i2_locator_analysis_report":
                    return new LocatorAnalysisReportForm(args[1]);
                case "iseries_incident_report":
                case "i2_incident_report":
                    return new IncidentReportForm(args[1]);
            }

            try
            {
                if (File.Exists(args[1]))
                    File.Delete(args[1]);
            }
            catch {}
            return null;
        }
    }
}
