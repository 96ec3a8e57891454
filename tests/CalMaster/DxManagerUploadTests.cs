using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using CalbeRel.Locators.I2.Csv;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Selmedex;
using selmedex.DXManagerShield;
using Tests.Csv;

namespace Tests.CalMaster
{
    [TestClass]
    public class DxManagerUploadTests
    {
        string folder;

        [TestInitialize]
        public void CreateFolder()
        {
            folder = Path.Combine(Path.GetTempPath(), "dxmanager-" + Guid.NewGuid().ToString("N"));
            // DxApi.Folder is static, so it is set again for every test to keep each test's
            // accounts and uploads apart.
            DxApi.Folder = Path.Combine(folder, "service");
            Directory.CreateDirectory(DxApi.Folder);
        }

        [TestCleanup]
        public void RemoveFolder()
        {
            // Errors while deleting are swallowed, so a file still held open cannot fail a test
            // that already passed.
            try { Directory.Delete(folder, true); } catch { }
        }

        /// <summary>
        /// Builds the file of one log as ManagerWindowViewModel.UploadToManager does and uploads it.
        /// </summary>
        static string Upload(DxApi webApi, long activityID, Guid? employee)
        {
            string activityFilename = $"{DataInterface.GetActivityName(activityID)}.csv";
            string fileContent = string.Empty;
            // The model name alone picks the path. A name containing "DD", such as "DD Locator",
            // gets the CSV built from session and log entries; any other model gets the I-series
            // file text.
            if (DataInterface.GetModelName(activityID).Contains("DD"))
            {
                SessionID session = new SessionID();
                List<LogEntry> logEntries = new List<LogEntry>();
                DataInterface.CreateDDFileFromDb(activityID, ref session, ref logEntries);
                fileContent = new CsvManager().CreateCsvString(session, logEntries);
            }
            else
            {
                string dummy = string.Empty;
                // The second output of the I-series builder is not needed for the upload and is
                // dropped.
                DataInterface.CreateIseriesFileContentFromDb(activityID, ref fileContent, ref dummy);
            }
            // ASCII encoding turns any character outside ASCII into '?', so the uploaded text is
            // only faithful for ASCII content.
            webApi.ImportSafetyLog(activityFilename, Encoding.ASCII.GetBytes(fileContent), employee);
            return activityFilename;
        }

        [TestMethod]
        public void UploadedLogsHoldTheirHeaderAndLogLines()
        {
            Guid eve = Guid.NewGuid();
            // One account line, user name and password separated by a semicolon, matching the
            // Authenticate call below.
            File.WriteAllText(Path.Combine(DxApi.Folder, "accounts.txt"), "safety;manager1");
            // One employee line: id, first name and last name separated by semicolons. Index 0
            // below is therefore Eve.
            File.WriteAllText(Path.Combine(DxApi.Folder, "employees.txt"), eve + ";Eve;Jones");
            DxApi webApi = new DxApi() { CookieContainer = new CookieContainer(), Url = "http://127.0.0.1/DxApi.asmx" };
            Assert.IsTrue(webApi.Authenticate("safety", "manager1"));
            Guid? employee = webApi.GetEmployees()[0].ObjectId;

            string iseries = Upload(webApi, ImportedActivities.Iseries(folder), employee);
            string dd = Upload(webApi, ImportedActivities.DD(folder), employee);

            // Uploads are filed under the id of the employee they were sent for.
            string uploads = Path.Combine(DxApi.Folder, "logs", eve.ToString());
            string iseriesLog = File.ReadAllText(Path.Combine(uploads, iseries));
            string ddLog = File.ReadAllText(Path.Combine(uploads, dd));
            StringAssert.Contains(iseriesLog, "SerialNo,000123");
            // A whole I-series log line, checked field by field as it was imported, including its
            // two empty trailing fields.
            StringAssert.Contains(iseriesLog, "08:00:00,02/05/24,06,No,9,Power,50,Yes,M,L,1.5,,");
            StringAssert.Contains(iseriesLog, "08:00:01,02/05/24,06,No,8,Radio,03,No,M,S,0.5,,");
            StringAssert.Contains(ddLog, "Serial No,100200");
            // The DD header keeps the UTC offset text as imported.
            StringAssert.Contains(ddLog, "UTC Time Offset,+5hr 30min");
            // DD log lines carry a four-digit year, unlike the two-digit year of the I-series
            // lines.
            StringAssert.Contains(ddLog, "13:30:00,01/05/2024,");
            StringAssert.Contains(ddLog, "13:30:01,01/05/2024,");
        }
    }
}
