/*
 * Exercises DataInterface against a fresh database in its own temporary folder for each test. The
 * tests cover importing I-series and DD CSV files, storing a downloaded DD session, rebuilding
 * files from stored data, report queries over local periods, and refusing files that are not
 * locator logs. TestInitialize creates the folder and calls SetPath before any test body runs, and
 * TestCleanup removes the folder. Inputs come from the helpers Session, Entries, WriteIseriesCsv
 * and WriteDDCsv. Several tests import the same file twice and check that only one activity
 * results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using CalbeRel.Locators;
using CalbeRel.Locators.I2.Csv;
using CalbeRel.Locators.I2.Csv.Enumerations;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Selmedex;

namespace Tests.Db
{
    [TestClass]
    public class DataInterfaceTests
    {
        /// <summary>
        /// This matches the culture of ImportedActivities, whose DD writer is reused below, so
        /// written and parsed formats agree.
        /// </summary>
        private static readonly CultureInfo Culture = new CultureInfo("en-GB");

        private string folder;

        [TestInitialize]
        public void CreateFolder()
        {
            // A new GUID per test keeps each test's database apart from every other test's.
            folder = Path.Combine(Path.GetTempPath(), "dbtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DataInterface.SetPath(folder);
        }

        [TestCleanup]
        public void DeleteFolder()
        {
            // Any failure to delete, such as a file still held open, is ignored so that cleanup
            // never fails the test; the folder is then left behind.
            try { Directory.Delete(folder, true); } catch { }
        }

        /// <summary>
        /// Text is copied into the session's fixed char arrays from index 0; the serial and zone
        /// vary so that tests can tell locators and zones apart.
        /// </summary>
        private static SessionID Session(string serial, int zone)
        {
            SessionID session = new SessionID();
            "DD Locator".ToCharArray().CopyTo(session.Model, 0);
            serial.ToCharArray().CopyTo(session.SerialNumber, 0);
            "1.08".ToCharArray().CopyTo(session.FirmwareVersion, 0);
            "ann".ToCharArray().CopyTo(session.UserName, 0);
            "ACME".ToCharArray().CopyTo(session.CompanyName, 0);
            // Zone 22 is read later as +5:30; zone 14 is only stored and read back.
            session.UTCTimeZone = zone;
            session.UTCDateAndTime = UnixTime.convertToUnix(new DateTime(2024, 5, 1, 9, 0, 0));
            session.SessionDateAndTime = UnixTime.convertToUnix(new DateTime(2024, 5, 1, 8, 0, 0));
            session.CalibrationDue = UnixTime.convertToUnix(new DateTime(2025, 5, 1));
            // FileLength 2 matches the two entries that Entries returns.
            session.FileLength = 2;
            session.MaintenanceScheduler = MaintenanceScheduler.ON;
            return session;
        }

        /// <summary>
        /// The two entries differ in second (08:00:00 and 08:00:01), battery (90 and 89) and health
        /// check, and only the second passes it, which is what the health check count expects.
        /// </summary>
        private static List<LogEntry> Entries()
        {
            List<LogEntry> entries = new List<LogEntry>();
            for (int i = 0; i < 2; i++)
            {
                entries.Add(new LogEntry()
                {
                    UTCDateAndTime = UnixTime.convertToUnix(new DateTime(2024, 5, 1, 8, 0, i)),
                    HealthCheck = i == 0 ? HealthCheckStatus.TEST_NOT_PERFORMED : HealthCheckStatus.TEST_PASSED,
                    BatteryPercentage = (byte)(90 - i),
                    FaultCode = "042".ToCharArray(),
                    Hazard = HazardStatus.HAZARD_ZONE_ON_ALARM_OFF,
                    DetectionMode = DetectionMode.TX_MANUAL,
                    DetectionFrequency = (DetectionFrequency)4,
                    LocatorScale = 7,
                    NumericScale = 1234,
                    Depth = 1.25f,
                    Current = 0.5f,
                    Unit = DefaultUnits.METRIC,
                    DepthDetectionTypeMode = DepthDetectionTypeMode.LINE,
                    GPSStatus = GPSStatus.AVAILABLE,
                    GPSLatitude = 51.5,
                    GPSLongitude = -0.25,
                    NumberOfGPSSatellites = 8,
                    PointOfInterest = -1,
                    CalibrationTest = (CalibrationTestStatus)0,
                    BluetoothCommunicationMode = BluetoothCommunicationMode.BT_STANDARD
                });
            }
            return entries;
        }

        private string WriteIseriesCsv()
        {
            IseriesFile file = new IseriesFile()
            {
                transferredBy = "bob",
                transferDateTime = new DateTime(2024, 5, 2, 10, 0, 0),
                rtcDateTime = new DateTime(2024, 5, 2, 9, 59, 0),
                fileIndex = 3,
                fileStartAddress = 4096,
                fileLength = 2,
                serialNumber = "000123",
                userID = "ann",
                firmwareVersion = "2.1",
                model = "750xf"
            };
            // Only the first line has a depth and a position; the second line checks how missing
            // values are stored and written back.
            file.lines.Add(new IseriesFileLine() { logDateTime = new DateTime(2024, 5, 2, 8, 0, 0), calDueMonths = 6, estPerformed = "Yes/PAS",
                batteryLevel = 9, mode = "Power", signal = 50, hazard = true, unit = "U1", lineOrSonde = "L1", depth = 1.5, latitude = 51.5, longitude = -0.25 });
            file.lines.Add(new IseriesFileLine() { logDateTime = new DateTime(2024, 5, 2, 8, 0, 1), calDueMonths = 6, estPerformed = "No",
                batteryLevel = 9, mode = "Radio", signal = 3, hazard = false, unit = "U1", lineOrSonde = "L1" });
            // The file name without its extension becomes the activity's name.
            string name = Path.Combine(folder, "sn000123_f003_020524.CSV");
            file.writeCsvFileUsingCulture(name, Culture);
            return name;
        }

        private string WriteDDCsv()
        {
            string name = Path.Combine(folder, "dd.CSV");
            Tests.Csv.ImportedActivities.WriteDDCsv(name, Session("100200", 14), Entries(), Culture);
            return name;
        }

        [TestMethod]
        public void ImportedIseriesCsvFillsTheDataTabOnce()
        {
            string iseries = WriteIseriesCsv();

            Assert.IsTrue(DataInterface.ImportCsvFileToDatabase(iseries, Culture));
            CollectionAssert.AreEqual(new[] { "000123" }, DataInterface.GetFleetLocatorList());
            Assert.AreEqual("750xf", DataInterface.GetModelName("000123"));

            DataTable activities = DataInterface.GetLocatorActivityList("000123");
            Assert.AreEqual(1, activities.Rows.Count);
            DataRow activity = activities.Rows[0];
            Assert.AreEqual(2, (int)activity["FileLength"]);
            Assert.AreEqual("bob", (string)activity["TransferredBy"]);
            Assert.AreEqual("ann", (string)activity["UserId"]);
            Assert.AreEqual("2.1", (string)activity["FirmwareVer"]);
            // The activity date is the first log's time, 08:00, not the transfer time of 10:00.
            Assert.AreEqual(new DateTime(2024, 5, 2, 8, 0, 0), (DateTime)activity["ActivityDate"]);
            long id = (long)activity["ActivityId"];
            Assert.AreEqual("sn000123_f003_020524", DataInterface.GetActivityName(id));

            DataTable logs = DataInterface.GetLocatorActivityContentList(id);
            Assert.AreEqual(2, logs.Rows.Count);
            Assert.IsTrue((bool)logs.Rows[0]["Hazard"]);
            Assert.AreEqual("Power", logs.Rows[0]["Mode"].ToString());
            Assert.AreEqual("Yes/PAS", logs.Rows[0]["Est"].ToString());
            Assert.AreEqual(51.5, Convert.ToDouble(logs.Rows[0]["Latitude"]), 1e-6);
            // The second line had no depth, so its stored depth reads back as empty.
            Assert.AreEqual(string.Empty, logs.Rows[1]["Depth"].ToString());
            string content = string.Empty, name = string.Empty;
            // The CSV text and a file name are returned through the ref arguments.
            DataInterface.CreateIseriesFileContentFromDb(id, ref content, ref name);
            StringAssert.Contains(content, "SerialNo,000123");
            // The second line comes back with the date as dd/MM/yy, zero-padded month count and
            // signal, and the missing depth written as "---" followed by empty fields.
            StringAssert.Contains(content, "08:00:01,02/05/24,06,No,9,Radio,03,No,U1,L1,---,,");

            // A second import of the same file (null culture: the current one) adds nothing.
            CultureInfo current = Thread.CurrentThread.CurrentCulture;
            // A null culture makes the import use the thread's culture, so the thread is set to
            // en-GB for that call.
            Thread.CurrentThread.CurrentCulture = Culture;
            try
            {
                Assert.IsTrue(DataInterface.ImportCsvFileToDatabase(iseries, null));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = current;
            }
            // The activity and its two logs are unchanged after the repeated import.
            Assert.AreEqual(1, DataInterface.GetLocatorActivityList("000123").Rows.Count);
            Assert.AreEqual(2, DataInterface.GetLocatorActivityContentList(id).Rows.Count);
        }

        [TestMethod]
        public void ImportedDDCsvFillsTheDataTabOnce()
        {
            string dd = WriteDDCsv();

            Assert.IsTrue(DataInterface.ImportCsvFileToDatabase(dd, Culture));
            // The same file is imported twice in a row, and a single activity must still result.
            Assert.IsTrue(DataInterface.ImportCsvFileToDatabase(dd, Culture));
            CollectionAssert.AreEqual(new[] { "100200" }, DataInterface.GetFleetLocatorList());
            Assert.IsTrue(DataInterface.GetModelName("100200").Contains("DD"));

            DataTable activities = DataInterface.GetLocatorActivityList("100200");
            Assert.AreEqual(1, activities.Rows.Count);
            long id = (long)activities.Rows[0]["ActivityId"];
            // The calibration due date comes from the session header.
            Assert.AreEqual(new DateTime(2025, 5, 1), Convert.ToDateTime(DataInterface.GetI2CalibrationDueDate(id)));

            DataTable logs = DataInterface.GetLocatorActivityContentList(id);
            Assert.AreEqual(2, logs.Rows.Count);
            // LogDate is the entry's own stored time, 08:00:01, with no zone offset added.
            Assert.AreEqual(new DateTime(2024, 5, 1, 8, 0, 1), (DateTime)logs.Rows[1]["LogDate"]);
            // The session's zone is stored on every log row.
            Assert.AreEqual(14, int.Parse(logs.Rows[1]["UTCTimeZone"].ToString()));
            Assert.AreEqual((int)DetectionMode.TX_MANUAL, int.Parse(logs.Rows[1]["DetectionMode"].ToString()));
            Assert.AreEqual(1.25f, float.Parse(logs.Rows[1]["Depth"].ToString()));
            Assert.AreEqual("042", logs.Rows[1]["FaultCode"].ToString());
        }

        [TestMethod]
        public void DownloadedSessionIsRebuiltWithTheSameEntries()
        {
            List<LogEntry> entries = Entries();
            // The session name passed here becomes the activity name.
            DataInterface.ImportI2DataToDatabase(Session("100300", 22), entries, "S0001");
            long id = (long)DataInterface.GetLocatorActivityList("100300").Rows[0]["ActivityId"];
            Assert.AreEqual("S0001", DataInterface.GetActivityName(id));

            SessionID session = new SessionID();
            List<LogEntry> rebuilt = new List<LogEntry>();
            // CreateDDFileFromDb fills the session and list given by ref.
            DataInterface.CreateDDFileFromDb(id, ref session, ref rebuilt);

            // A second Session call builds the expected header, since nothing else keeps a copy of
            // the one that was stored.
            Assert.AreEqual(Session("100300", 22).GetHeader(), session.GetHeader());
            Assert.AreEqual(entries.Count, rebuilt.Count);
            for (int i = 0; i < entries.Count; i++)
            {
                // Comparing the Base64 forms makes any field that differs after the round trip
                // fail the test.
                Assert.AreEqual(entries[i].ConvertToBase64(), rebuilt[i].ConvertToBase64());
            }
        }

        [TestMethod]
        public void ReportsSelectTheLocalPeriodAndCountChecks()
        {
            DataInterface.ImportCsvFileToDatabase(WriteIseriesCsv(), Culture);
            // Zone 22 is +5:30: the DD logs at 08:00 UTC are 13:30 local.
            DataInterface.ImportI2DataToDatabase(Session("100300", 22), Entries(), "S0001");

            // The range starts at 08:00:01, so the 08:00:00 log is left out and only the Radio log
            // is returned.
            DataTable logs = DataInterface.GetReportLogs("000123", new DateTime(2024, 5, 2, 8, 0, 1), new DateTime(2024, 5, 2, 9, 0, 0), false);
            Assert.AreEqual(1, logs.Rows.Count);
            Assert.AreEqual("Radio", logs.Rows[0]["Mode"].ToString());
            // With the flag true and both dates set to MinValue, both logs come back.
            Assert.AreEqual(2, DataInterface.GetReportLogs("000123", DateTime.MinValue, DateTime.MinValue, true).Rows.Count);
            // The file counts once for the day that holds its EST line, and not for the day after.
            Assert.AreEqual(1, DataInterface.GetReportESTFileCount("000123", new DateTime(2024, 5, 2), new DateTime(2024, 5, 3), false));
            Assert.AreEqual(0, DataInterface.GetReportESTFileCount("000123", new DateTime(2024, 5, 3), new DateTime(2024, 5, 4), false));
            // One row comes back for a start at 07:59 with the argument 1.
            Assert.AreEqual(1, DataInterface.GetIncidentReportTimeline("000123", new DateTime(2024, 5, 2, 7, 59, 0), 1).Rows.Count);

            // The DD logs are at 08:00 UTC, which is 13:30 local in zone 22, so 08:00 to 09:00
            // finds none and 13:00 to 14:00 finds both.
            Assert.AreEqual(0, DataInterface.GetReportLogsI2("100300", new DateTime(2024, 5, 1, 8, 0, 0), new DateTime(2024, 5, 1, 9, 0, 0), false).Rows.Count);
            DataTable ddLogs = DataInterface.GetReportLogsI2("100300", new DateTime(2024, 5, 1, 13, 0, 0), new DateTime(2024, 5, 1, 14, 0, 0), false);
            Assert.AreEqual(2, ddLogs.Rows.Count);
            // Only the second entry passed its health check, so the count is 1.
            Assert.AreEqual(1, DataInterface.GetReportHealthCheckFileCount("100300", DateTime.MinValue, DateTime.MinValue, true));

            DataTable activities = DataInterface.GetI2Activities("100300");
            Assert.AreEqual(1, activities.Rows.Count);
            // The I-series activity is not listed among the I2 activities.
            Assert.AreEqual(0, DataInterface.GetI2Activities("000123").Rows.Count);
            // The id is passed as a string here.
            Assert.AreEqual(2, DataInterface.GetI2LogEntries(activities.Rows[0]["ActivityId"].ToString()).Rows.Count);
        }

        [TestMethod]
        public void FileThatIsNoLocatorCsvIsRefused()
        {
            // A valid file is imported first so the test can check that refused files leave it
            // untouched.
            DataInterface.ImportCsvFileToDatabase(WriteIseriesCsv(), Culture);
            string other = Path.Combine(folder, "other.CSV");
            // The first lines resemble an I-series header, but the file is not a locator log.
            File.WriteAllText(other, "Transferred By,someone\r\nRTC Date,never\r\nName,Value\r\n1,2\r\n");

            Assert.IsFalse(DataInterface.ImportCsvFileToDatabase(other, Culture));
            // A missing file gives false rather than throwing.
            Assert.IsFalse(DataInterface.ImportCsvFileToDatabase(Path.Combine(folder, "missing.CSV"), Culture));
            CollectionAssert.AreEqual(new[] { "000123" }, DataInterface.GetFleetLocatorList());
            Assert.AreEqual(1, DataInterface.GetLocatorActivityList("000123").Rows.Count);
        }
    }
}
