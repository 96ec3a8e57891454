/*
 * Exercises the report builders end to end on one database in a temporary folder. Class setup
 * writes I-series and DD locator CSV files with known times, modes and GPS fixes, then imports
 * them. Each test builds reports against that data. Analysis, incident and summary reports are
 * written as XML, read back into typed data sets and opened in the dalnera forms, whose viewers
 * must get every row. Map reports are read as text and their markers or track points counted.
 * Before each test the database path and working folder are reset, and after each the
 * synchronization context is cleared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CalbeRel.Locators;
using CalbeRel.Locators.I2.Csv;
using CalbeRel.Locators.I2.Csv.Enumerations;
using dalnera.IncidentReport;
using dalnera.LocatorAnalysis;
using Microsoft.Reporting.WinForms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Selmedex;
using Selmedex.Enumerations;
using Selmedex.Reporting;

namespace Tests.Reports
{
    /// <summary>
    /// The reports of the Reports tab, on a database filled by importing CSV files: an I-series
    /// locator (six logs on 2 May, two on 9 May, GPS on three and one of them), a DD locator whose
    /// logs are stored in UTC with a +1 h zone (the same pattern), and one locator of each kind
    /// without GPS.
    /// </summary>
    [TestClass]
    public class ReportTests
    {
        /// <summary>
        /// Used both to write the CSV files and to import them, so dates round-trip with the same
        /// day-first pattern.
        /// </summary>
        private static readonly CultureInfo Culture = FileCulture();
        /// <summary>
        /// The only date with logs from every locator. Analysis and incident tests query this date
        /// alone.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 5, 2);
        /// <summary>
        /// A second date for the two GPS locators, giving them two scans when every date is
        /// included.
        /// </summary>
        private static readonly DateTime LaterDay = new DateTime(2024, 5, 9);
        /// <summary>
        /// One uniquely named folder per run, shared by every test; it holds the database, the CSV
        /// files and each report written.
        /// </summary>
        private static string folder;

        [ClassInitialize]
        public static void ImportLogs(TestContext context)
        {
            // A new GUID in the name keeps runs from sharing or clearing each other's data.
            folder = Path.Combine(Path.GetTempPath(), "reports_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DataInterface.SetPath(folder);
            // Six I-series logs: two Power, then Radio, Auto and two transmitter frequencies; the
            // first three carry GPS.
            string[] modes = { "Power", "Power", "Radio", "Auto", "33KHz", "8KHz" };
            // Gives 000777 three fixes on Day and, with the next file, four over all dates. The
            // map tests count exactly these.
            Import(WriteIseriesCsv("000777", 1, Day.AddHours(8), modes, 3));
            Import(WriteIseriesCsv("000777", 2, LaterDay.AddHours(8), new[] { "Power", "Power" }, 1));
            // 000888 and 100300 have logs but no fixes, so maps for them return NoGpsData.
            Import(WriteIseriesCsv("000888", 1, Day.AddHours(8), new[] { "Power", "Radio" }, 0));
            // The DD files start an hour earlier in UTC than the I-series ones, so both read 08:00
            // in local time.
            Import(WriteDDCsv("100200", 1, Day.AddHours(7), 3, DetectionMode.POWER, DetectionMode.POWER, DetectionMode.RADIO,
                DetectionMode.PASSIVE_AUTO, DetectionMode.TX_MANUAL, DetectionMode.SONDE));
            Import(WriteDDCsv("100200", 2, LaterDay.AddHours(7), 1, DetectionMode.POWER, DetectionMode.POWER));
            Import(WriteDDCsv("100300", 1, Day.AddHours(7), 0, DetectionMode.POWER, DetectionMode.RADIO));
        }

        /// <summary>
        /// The day-first dates and times with seconds that CsvManager writes, in a culture of the
        /// test's own (a named culture would be shared with other tests through Mono's cache).
        /// </summary>
        private static CultureInfo FileCulture()
        {
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            culture.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
            culture.DateTimeFormat.LongTimePattern = "HH:mm:ss";
            return culture;
        }

        [ClassCleanup]
        public static void DeleteFolder()
        {
            // Deletion failures are swallowed so cleanup never fails the run; a locked file just
            // leaves the folder behind.
            try { Directory.Delete(folder, true); } catch { }
        }

        [TestInitialize]
        public void UseTheDatabase()
        {
            // The path is set through a static call. Setting it again before each test keeps a
            // path set elsewhere in the run from reaching these tests.
            DataInterface.SetPath(folder);
            // The schemas (Schema\) sit beside the program, whose folder is the working one.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Runs after every test, including failed ones.
        /// </summary>
        [TestCleanup]
        public void LeaveNoFormsContext()
        {
            // A shown form installs the WinForms synchronization context on the test thread.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        private static void Import(string file)
        {
            // The file name is the failure message, so a failed import points at the CSV that
            // caused it.
            Assert.IsTrue(DataInterface.ImportCsvFileToDatabase(file, Culture), file);
        }

        /// <summary>One log a second from start; the first gpsFixes logs have a position.</summary>
        private static string WriteIseriesCsv(string serial, int index, DateTime start, string[] modes, int gpsFixes)
        {
            // Each log is one unit of fileLength, and the start address steps by 4096 per file
            // index. Transfer and clock times sit two hours after the first log.
            IseriesFile file = new IseriesFile()
            {
                transferredBy = "bob", transferDateTime = start.AddHours(2), rtcDateTime = start.AddHours(2),
                fileIndex = index, fileStartAddress = 4096 * index, fileLength = modes.Length,
                serialNumber = serial, userID = "ann", firmwareVersion = "2.1", model = "750xf"
            };
            for (int i = 0; i < modes.Length; i++)
            {
                // Fixes climb 0.001 degrees each, so log 2 sits at 51.502, -0.25. The KML test
                // looks for that coordinate; logs past gpsFixes get null latitude and longitude.
                file.lines.Add(new IseriesFileLine() { logDateTime = start.AddSeconds(i), calDueMonths = 6, estPerformed = "No",
                    batteryLevel = 9, mode = modes[i], signal = 50, hazard = false, unit = "U1", lineOrSonde = "L1",
                    latitude = i < gpsFixes ? 51.5 + i * 0.001 : (double?)null, longitude = i < gpsFixes ? -0.25 : (double?)null });
            }
            // Named by serial and index, so the two files of one locator never overwrite each
            // other.
            string name = Path.Combine(folder, "sn" + serial + "_f" + index + ".CSV");
            file.writeCsvFileUsingCulture(name, Culture);
            return name;
        }

        /// <summary>One log a second from the UTC start; transmitter logs are on 33kHz, sonde on 640Hz, auto on power.</summary>
        private static string WriteDDCsv(string serial, int index, DateTime utcStart, int gpsFixes, params DetectionMode[] modes)
        {
            SessionID session = new SessionID();
            "DD Locator".ToCharArray().CopyTo(session.Model, 0);
            serial.ToCharArray().CopyTo(session.SerialNumber, 0);
            "1.08".ToCharArray().CopyTo(session.FirmwareVersion, 0);
            "ann".ToCharArray().CopyTo(session.UserName, 0);
            session.UTCTimeZone = 15;
            // The session header time is two hours after the first log; the log entries below
            // carry their own UTC times.
            session.UTCDateAndTime = UnixTime.convertToUnix(utcStart.AddHours(2));
            session.SessionDateAndTime = UnixTime.convertToUnix(utcStart);
            session.CalibrationDue = UnixTime.convertToUnix(utcStart.AddYears(1));
            // The length matches the number of log entries written below.
            session.FileLength = (uint)modes.Length;

            List<LogEntry> entries = new List<LogEntry>();
            for (int i = 0; i < modes.Length; i++)
            {
                entries.Add(new LogEntry()
                {
                    UTCDateAndTime = UnixTime.convertToUnix(utcStart.AddSeconds(i)),
                    BatteryPercentage = 90,
                    FaultCode = "E00".ToCharArray(),
                    DetectionMode = modes[i],
                    DetectionFrequency = (DetectionFrequency)(modes[i] == DetectionMode.SONDE ? 4 : modes[i] == DetectionMode.PASSIVE_AUTO ? 1 : 6),
                    Unit = DefaultUnits.METRIC,
                    GPSStatus = i < gpsFixes ? GPSStatus.AVAILABLE : GPSStatus.NOT_AVAILABLE,
                    GPSLatitude = i < gpsFixes ? 51.5 + i * 0.001 : 0,
                    GPSLongitude = i < gpsFixes ? -0.25 : 0,
                    PointOfInterest = -1,
                    BluetoothCommunicationMode = BluetoothCommunicationMode.BT_STANDARD
                });
            }
            string name = Path.Combine(folder, "dd" + serial + "_" + index + ".CSV");
            // Writing goes through the CSV tests' helper, so these files share the layout that the
            // import tests check.
            Tests.Csv.ImportedActivities.WriteDDCsv(name, session, entries, Culture);
            return name;
        }

        /// <summary>
        /// These thresholds must stay in step with the values that AssertCriteriaRowPerMode
        /// expects: Good 60/50/40/30, Average 30/20/10/5.
        /// </summary>
        private static T WithCriteria<T>(T report) where T : ICriteriaBasedReport
        {
            report.CriteriaPowerGood = 60; report.CriteriaPowerAvg = 30;
            report.CriteriaRadioGood = 50; report.CriteriaRadioAvg = 20;
            report.CriteriaAutoGood = 40; report.CriteriaAutoAvg = 10;
            report.CriteriaTransmitterGood = 30; report.CriteriaTransmitterAvg = 5;
            return report;
        }

        /// <summary>
        /// Shows the file in the dalnera form of the report type, checks that the viewer gets
        /// every row of each table, and returns the tables as the form's data set reads them.
        /// </summary>
        private static DataSet ShowInDalnera(string reportType, string file)
        {
            // Any report type without "incident" in its name, summaries included, is read as a
            // locator-analysis data set.
            DataSet read = reportType.Contains("incident") ? (DataSet)new IncidentReportDataSet() : new LocatorAnalysisDataSet();
            // The XML must be read before the form opens, because the final assertion shows the
            // file is gone once the form closes.
            read.ReadXml(file);
            using (Form form = dalnera.Program.OpenReport(new[] { reportType, file }))
            {
                form.Show();
                ReportViewer viewer = form.Controls.OfType<ReportViewer>().Single();
                // Each data source named X binds to table "tableX". A row count that differs means
                // the viewer lost or gained rows.
                foreach (ReportDataSource source in viewer.LocalReport.DataSources)
                    Assert.AreEqual(read.Tables["table" + source.Name].Rows.Count, ((BindingSource)source.Value).Count, source.Name);
                form.Close();
            }
            Assert.IsFalse(File.Exists(file));
            return read;
        }

        private static string CreateReport(Func<string, ResultCode> createReport)
        {
            // A fresh GUID name per report keeps earlier output from being read by mistake.
            string file = Path.Combine(folder, Guid.NewGuid() + ".xml");
            // Anything other than Ok fails here, so callers get a path to a file that exists.
            Assert.AreEqual(ResultCode.Ok, createReport(file));
            return file;
        }

        /// <summary>One criteria row for each rated mode, Power to Transmitter, with its own thresholds.</summary>
        private static void AssertCriteriaRowPerMode(DataSet report)
        {
            // An empty filter with sort "Mode" returns every criteria row in ascending Mode order,
            // which the index checks below depend on.
            DataRow[] rows = report.Tables["tableCriteria"].Select("", "Mode");
            CollectionAssert.AreEqual(new[] { 1, 2, 3, 4 }, rows.Select(r => (int)r["Mode"]).ToArray());
            CollectionAssert.AreEqual(new[] { "Power", "Radio", "Auto" }, rows.Take(3).Select(r => (string)r["Name"]).ToArray());
            // Only the start of the transmitter row's name is fixed.
            StringAssert.StartsWith((string)rows[3]["Name"], "Transmitter");
            CollectionAssert.AreEqual(new[] { 60, 50, 40, 30 }, rows.Select(r => (int)r["Good"]).ToArray());
            CollectionAssert.AreEqual(new[] { 30, 20, 10, 5 }, rows.Select(r => (int)r["Average"]).ToArray());
        }

        private static string LocatorInfo(DataSet report, string name)
        {
            // Single fails if the name is missing or appears twice.
            return (string)report.Tables["tableLocatorInfo"].Select("Name = '" + name + "'").Single()["Value"];
        }

        [TestMethod]
        public void AnalysisReportsOpenInTheirDalneraForms()
        {
            LatReport iseries = WithCriteria(new LatReport { SerialNumber = "000777", ReportFor = "Site", TimeFrom = Day, TimeTo = Day });
            DataSet report = ShowInDalnera("iseries_locator_analysis_report", CreateReport(iseries.CreateReport));
            // Analysis reports carry seven document rows, while incident reports carry eight.
            Assert.AreEqual(7, report.Tables["tableDocumentInfo"].Rows.Count);
            // The range covers only Day, where 000777 has one file, so one scan.
            Assert.AreEqual("1", LocatorInfo(report, selmedex.StringTables.UiStrings.NumScans));
            AssertCriteriaRowPerMode(report);

            LatReportI2 i2 = WithCriteria(new LatReportI2 { SerialNumber = "100200", ReportFor = "Site", TimeFrom = Day, TimeTo = Day });
            report = ShowInDalnera("i2_locator_analysis_report", CreateReport(i2.CreateReport));
            Assert.AreEqual(7, report.Tables["tableDocumentInfo"].Rows.Count);
            // Six DD logs a second apart on Day are reported as six seconds of use.
            Assert.AreEqual("00:00:06", LocatorInfo(report, selmedex.StringTables.UiStrings.TotalUsage));
            AssertCriteriaRowPerMode(report);
        }

        [TestMethod]
        public void IncidentReportsOpenInTheDalneraIncidentForm()
        {
            IncidentReport iseries = WithCriteria(new IncidentReport { SerialNumber = "000777", ReportFor = "Site",
                IncidentTime = Day.AddHours(8).AddSeconds(2), IncidentMinutes = 1 });
            DataSet report = ShowInDalnera("iseries_incident_report", CreateReport(iseries.CreateReport));
            Assert.AreEqual(8, report.Tables["tableDocumentInfo"].Rows.Count);
            // Both locators give the same 121 timeline rows for a one-minute incident.
            Assert.AreEqual(121, report.Tables["tableTimeline"].Rows.Count);
            AssertCriteriaRowPerMode(report);

            IncidentReportI2 i2 = WithCriteria(new IncidentReportI2 { SerialNumber = "100200", ReportFor = "Site",
                IncidentTime = Day.AddHours(8).AddSeconds(2), IncidentMinutes = 1 });
            report = ShowInDalnera("i2_incident_report", CreateReport(i2.CreateReport));
            Assert.AreEqual(8, report.Tables["tableDocumentInfo"].Rows.Count);
            Assert.AreEqual(121, report.Tables["tableTimeline"].Rows.Count);
            AssertCriteriaRowPerMode(report);
            // The incident period is counted in the locator's local time, as the timeline is:
            // both power logs (07:00 UTC, 08:00 local) fall within a minute of 08:00:02.
            Assert.AreEqual(TimeSpan.FromSeconds(2), report.Tables["tablePie02"].Select("Name = 'Power'").Single()["Period"]);
            // Mode 1 is Power, as the criteria rows show. The two Power logs at 08:00:00 and
            // 08:00:01 local fall before the incident time.
            Assert.AreEqual(2, report.Tables["tableTimeline"].Select("Mode = 1 AND Time < 0").Length);
            // A second report from the same instance counts the day afresh.
            DataSet again = new IncidentReportDataSet();
            // This reuses the same instance; equal durations show nothing from the first run was
            // added into the second.
            again.ReadXml(CreateReport(i2.CreateReport));
            CollectionAssert.AreEqual(report.Tables["tableModeStatistics"].Rows.Cast<DataRow>().Select(r => r["Duration"]).ToArray(),
                again.Tables["tableModeStatistics"].Rows.Cast<DataRow>().Select(r => r["Duration"]).ToArray());
        }

        [TestMethod]
        public void SummariesAnalyseEveryDateOfTheLocator()
        {
            DataSet report = ShowInDalnera("iseries_summary_report",
                CreateReport(new SummaryReport { SerialNumber = "000777", ReportFor = "Site" }.CreateReport));
            // No dates are set, and 000777 has files on Day and LaterDay, so two scans.
            Assert.AreEqual("2", LocatorInfo(report, selmedex.StringTables.UiStrings.NumScans));
            Assert.AreEqual(7, report.Tables["tableDocumentInfo"].Rows.Count);

            // The DD summary is shown in the I-series summary form.
            report = ShowInDalnera("iseries_summary_report",
                CreateReport(new SummaryReportI2 { SerialNumber = "100200", ReportFor = "Site" }.CreateReport));
            Assert.AreEqual("2", LocatorInfo(report, selmedex.StringTables.UiStrings.NumScans));
            Assert.AreEqual(7, report.Tables["tableDocumentInfo"].Rows.Count);
        }

        [TestMethod]
        public void ASerialWithoutLogsInTheRangeGivesNoLogs()
        {
            // One file name serves every call, since a NoLogs result is expected throughout.
            string file = Path.Combine(folder, "none.xml");
            DateTime june = new DateTime(2024, 6, 1);
            // June has no imported logs for either locator.
            Assert.AreEqual(ResultCode.NoLogs, new LatReport { SerialNumber = "000777", TimeFrom = june, TimeTo = june }.CreateReport(file));
            Assert.AreEqual(ResultCode.NoLogs, new LatReportI2 { SerialNumber = "100200", TimeFrom = june, TimeTo = june }.CreateReport(file));
            Assert.AreEqual(ResultCode.NoLogs, new IncidentReport { SerialNumber = "000777", IncidentTime = june }.CreateReport(file));
            Assert.AreEqual(ResultCode.NoLogs, new IncidentReportI2 { SerialNumber = "100200", IncidentTime = june }.CreateReport(file));
            // 000999 was never imported, so it has no logs on any date.
            Assert.AreEqual(ResultCode.NoLogs, new SummaryReport { SerialNumber = "000999" }.CreateReport(file));
            // Map reports use their own result codes and take the output file through FileName.
            Assert.AreEqual(MapReportResultCode.NoLogs, new MapReport { SerialNumber = "000777", TimeFrom = june, TimeTo = june,
                FileName = file }.CreateReport(QueryType.SerialNumberDateRange));
            Assert.AreEqual(MapReportResultCode.NoLogs, new MapReportI2 { SerialNumber = "100200", TimeFrom = june, TimeTo = june,
                FileName = file }.CreateReport(QueryType.SerialNumberDateRange));
        }

        private static string CreateMap(MapReport map, MapReportType type)
        {
            // Each map gets a unique name, whatever the format.
            map.FileName = Path.Combine(folder, Guid.NewGuid() + ".map");
            map.MapType = type;
            Assert.AreEqual(MapReportResultCode.Ok, map.CreateReport(QueryType.SerialNumberDateRange));
            return File.ReadAllText(map.FileName);
        }

        [TestMethod]
        public void MapsHoldEachGpsFixOfTheRange()
        {
            string kml = CreateMap(new MapReport { SerialNumber = "000777", TimeFrom = Day, TimeTo = Day }, MapReportType.Kml);
            // Only Day's three fixes; the LaterDay fix is outside the range.
            Assert.AreEqual(3, Regex.Matches(kml, "<Placemark>").Count);
            StringAssert.Contains(kml, "<coordinates>-0.2500000000,51.5020000000</coordinates>");

            // With SelectAllDates the single LaterDay fix is added, giving four markers.
            string html = CreateMap(new MapReport { SerialNumber = "000777", SelectAllDates = true }, MapReportType.GoogleHtml);
            Assert.AreEqual(4, Regex.Matches(html, "new google.maps.Marker").Count);

            string gpx = CreateMap(new MapReportI2 { SerialNumber = "100200", TimeFrom = Day, TimeTo = Day }, MapReportType.Gpx);
            Assert.AreEqual(3, Regex.Matches(gpx, "<trkpt ").Count);
            // Times are the locator's local ones, as on the Data tab.
            StringAssert.Contains(gpx, "<time>2024-05-02 08:00:02Z</time>");

            kml = CreateMap(new MapReportI2 { SerialNumber = "100200", SelectAllDates = true }, MapReportType.Kml);
            Assert.AreEqual(4, Regex.Matches(kml, "<Placemark>").Count);
        }

        [TestMethod]
        public void LogsWithoutGpsGiveNoGpsData()
        {
            // The assertion below checks that a map with no fixes leaves no file behind.
            string file = Path.Combine(folder, "nogps.kml");
            Assert.AreEqual(MapReportResultCode.NoGpsData, new MapReport { SerialNumber = "000888", SelectAllDates = true,
                FileName = file, MapType = MapReportType.Kml }.CreateReport(QueryType.SerialNumberDateRange));
            Assert.AreEqual(MapReportResultCode.NoGpsData, new MapReportI2 { SerialNumber = "100300", SelectAllDates = true,
                FileName = file, MapType = MapReportType.Kml }.CreateReport(QueryType.SerialNumberDateRange));
            Assert.IsFalse(File.Exists(file));
        }
    }
}
