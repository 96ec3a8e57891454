using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using CalbeRel.Locators;
using CalbeRel.Locators.I2.Csv;
using CalbeRel.Locators.I2.Csv.Enumerations;

namespace Selmedex
{
    /// <summary>
    /// The locator log database: one SQLite file holding an Activity table (one row per imported
    /// file or downloaded session) and the log rows of I-series and DD/I2 locators in two separate
    /// tables. DD times are stored in UTC with the session's UTCTimeZone index; I-series times are
    /// stored as the locator wrote them.
    /// </summary>
    public static class DataInterface
    {
        private const string APPNAME = "selmedex";
        private const string DATABASEFILE = "selmedex.db";

        /// <summary>
        /// The folder of the database file; by default the local application data folder of the
        /// program, beside its dbqueue folder.
        /// </summary>
        private static string databaseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APPNAME);

        /// <summary>
        /// The database file the tables were last created in; they are created once per file.
        /// </summary>
        private static string createdDatabase = string.Empty;

        /// <summary>
        /// The download worker and the user interface call in on different threads, so each call
        /// takes the database in turn.
        /// </summary>
        private static readonly object databaseLock = new object();

        private const string CreateTablesSql =
            "CREATE TABLE IF NOT EXISTS Activity (" +
            "ActivityId INTEGER PRIMARY KEY AUTOINCREMENT, ActivityName TEXT NOT NULL, " +
            "SerialNumber TEXT NOT NULL, Model TEXT NOT NULL, FirmwareVer TEXT NOT NULL, " +
            "UserId TEXT NOT NULL, TransferredBy TEXT NOT NULL, " +
            "ActivityDate DATETIME, LocatorDateTime DATETIME, TransferDateTime DATETIME, " +
            "FileLength INT, FileIndex INT, FileStartAddr INT, " +
            "SessionDateTime DATETIME, CalibrationDue DATETIME, UTCTimeZone INT, MaintenanceScheduler INT, SchemaVersion INT, " +
            "CompanyName TEXT, CompanyTelephone TEXT, EmailAddress TEXT, WebAddress TEXT, UserTelephone TEXT, Notes TEXT);" +
            "CREATE TABLE IF NOT EXISTS IseriesLog (" +
            "ActivityId INTEGER NOT NULL, LogDate DATETIME, CalDue INT, Est TEXT, Battery INT, Mode TEXT, " +
            "Signal INT, Hazard BOOLEAN, Unit TEXT, LineSonde TEXT, Depth DOUBLE, Latitude DOUBLE, Longitude DOUBLE);" +
            "CREATE TABLE IF NOT EXISTS I2Log (" +
            "ActivityId INTEGER NOT NULL, LogDate DATETIME, HealthCheck INT, Battery INT, FaultCode TEXT, " +
            "Hazard INT, SwingAlert INT, DetectionMode INT, DetectionFrequency INT, LocatorScale INT, " +
            "NumericScale INT, OverloadProtection INT, \"Current\" REAL, Depth REAL, DepthStatus INT, Unit INT, " +
            "DepthDetectionTypeMode INT, Status INT, Latitude DOUBLE, Longitude DOUBLE, NumberOfSatellites INT, " +
            "PointOfInterest INT, TriggerRelease INT, CalibrationTest INT, BluetoothCommunicationsMode INT);" +
            "CREATE INDEX IF NOT EXISTS IseriesLogActivity ON IseriesLog (ActivityId);" +
            "CREATE INDEX IF NOT EXISTS I2LogActivity ON I2Log (ActivityId);";

        /// <summary>
        /// Log columns without ActivityId, so that a join with the activity row names each column
        /// once.
        /// </summary>
        private const string IseriesLogColumns =
            "l.LogDate, l.CalDue, l.Est, l.Battery, l.Mode, l.Signal, l.Hazard, l.Unit, l.LineSonde, l.Depth, l.Latitude, l.Longitude";

        private const string I2LogColumns =
            "l.LogDate, l.HealthCheck, l.Battery, l.FaultCode, l.Hazard, l.SwingAlert, l.DetectionMode, l.DetectionFrequency, " +
            "l.LocatorScale, l.NumericScale, l.OverloadProtection, l.\"Current\", l.Depth, l.DepthStatus, l.Unit, " +
            "l.DepthDetectionTypeMode, l.Status, l.Latitude, l.Longitude, l.NumberOfSatellites, l.PointOfInterest, " +
            "l.TriggerRelease, l.CalibrationTest, l.BluetoothCommunicationsMode";

        /// <summary>
        /// Places the database file in another folder (the default is the local application data
        /// folder of the program).
        /// </summary>
        public static void SetPath(string path)
        {
            databaseFolder = path;
        }

        #region Import

        /// <summary>
        /// Imports one locator CSV file: an I-series file (as IseriesFile writes it) or a DD/I2 file
        /// (as CsvManager writes it). A file already in the database is not added again. Returns
        /// false for a file that is no locator CSV or holds no logs.
        /// </summary>
        /// <param name="file">The full file name of the CSV file</param>
        /// <param name="culture">The culture the file was written with; null means the current culture</param>
        public static bool ImportCsvFileToDatabase(string file, CultureInfo culture)
        {
            if (culture == null)
                culture = CultureInfo.CurrentCulture;

            try
            {
                // The third header line tells the two layouts apart: I-series files have
                // "RTC Date" there, DD files "Transfer Time" then "UTC Date".
                string[] header = File.ReadLines(file).Take(6).ToArray();
                if (header.Any(line => line.StartsWith("RTC Date")))
                {
                    IseriesFile iseriesFile = ReadIseriesFile(file, culture);
                    if (iseriesFile == null)
                        return false;
                    return StoreIseriesFile(iseriesFile, Path.GetFileNameWithoutExtension(file));
                }
                if (header.Any(line => line.StartsWith("UTC Date")))
                {
                    SessionID session = new SessionID();
                    List<LogEntry> logEntries = new List<LogEntry>();
                    CsvManager manager = new CsvManager();
                    if (!manager.ReadCSVFile(file, ref session, ref logEntries, culture) || logEntries.Count == 0)
                        return false;
                    return StoreI2Session(session, logEntries, Path.GetFileNameWithoutExtension(file));
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Stores a session downloaded from a DD locator. A session already in the database is not
        /// added again.
        /// </summary>
        /// <param name="header">The session header</param>
        /// <param name="rows">The log entries of the session</param>
        /// <param name="sessionId">The session's name on the locator, kept as the activity name</param>
        public static void ImportI2DataToDatabase(SessionID header, List<LogEntry> rows, string sessionId)
        {
            StoreI2Session(header, rows, sessionId);
        }

        /// <summary>
        /// Reads an I-series file in the culture's layout, else in the fixed legacy layout. Returns
        /// null when neither gives a serial number and at least one log line.
        /// </summary>
        private static IseriesFile ReadIseriesFile(string file, CultureInfo culture)
        {
            IseriesFile iseriesFile = new IseriesFile();
            try
            {
                iseriesFile.readCsvFileUsingCulture(file, culture);
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(iseriesFile.serialNumber) || iseriesFile.lines.Count == 0)
            {
                iseriesFile = new IseriesFile();
                try
                {
                    iseriesFile.readCsvFile(file);
                }
                catch (Exception)
                {
                }
            }

            if (string.IsNullOrEmpty(iseriesFile.serialNumber) || iseriesFile.lines.Count == 0)
                return null;
            return iseriesFile;
        }

        private static bool StoreIseriesFile(IseriesFile iseriesFile, string activityName)
        {
            Dictionary<string, object> activity = new Dictionary<string, object>()
            {
                { "ActivityName", activityName },
                { "SerialNumber", iseriesFile.serialNumber },
                { "Model", iseriesFile.model ?? string.Empty },
                { "FirmwareVer", iseriesFile.firmwareVersion ?? string.Empty },
                { "UserId", iseriesFile.userID ?? string.Empty },
                { "TransferredBy", iseriesFile.transferredBy ?? string.Empty },
                { "ActivityDate", iseriesFile.lines[0].logDateTime },
                { "LocatorDateTime", iseriesFile.rtcDateTime },
                { "TransferDateTime", iseriesFile.transferDateTime },
                { "FileLength", iseriesFile.fileLength },
                { "FileIndex", iseriesFile.fileIndex },
                { "FileStartAddr", iseriesFile.fileStartAddress }
            };

            List<Dictionary<string, object>> logs = new List<Dictionary<string, object>>();
            foreach (IseriesFileLine line in iseriesFile.lines)
            {
                logs.Add(new Dictionary<string, object>()
                {
                    { "LogDate", line.logDateTime },
                    { "CalDue", line.calDueMonths },
                    { "Est", line.estPerformed },
                    { "Battery", line.batteryLevel },
                    { "Mode", line.mode },
                    { "Signal", line.signal },
                    { "Hazard", line.hazard },
                    { "Unit", line.unit },
                    { "LineSonde", line.lineOrSonde },
                    { "Depth", line.depth },
                    { "Latitude", line.latitude },
                    { "Longitude", line.longitude }
                });
            }

            return StoreActivity(activity, "IseriesLog", logs);
        }

        private static bool StoreI2Session(SessionID session, List<LogEntry> rows, string activityName)
        {
            string serialNumber = CharsToString(session.SerialNumber);
            if (serialNumber == string.Empty || rows == null || rows.Count == 0)
                return false;

            DateTime sessionDate = UnixTime.convertFromUnix(session.SessionDateAndTime);
            if (string.IsNullOrEmpty(activityName))
                activityName = string.Format("sn{0}_{1:yyyyMMdd_HHmmss}", serialNumber, sessionDate);

            Dictionary<string, object> activity = new Dictionary<string, object>()
            {
                { "ActivityName", activityName },
                { "SerialNumber", serialNumber },
                { "Model", CharsToString(session.Model) },
                { "FirmwareVer", CharsToString(session.FirmwareVersion) },
                { "UserId", CharsToString(session.UserName) },
                { "TransferredBy", session.TransferredBy ?? string.Empty },
                { "ActivityDate", sessionDate },
                { "LocatorDateTime", UnixTime.convertFromUnix(session.UTCDateAndTime) },
                { "TransferDateTime", UnixTime.convertFromUnix(session.TransferDateAndTime) },
                { "FileLength", (int)session.FileLength },
                { "SessionDateTime", sessionDate },
                { "CalibrationDue", UnixTime.convertFromUnix(session.CalibrationDue) },
                { "UTCTimeZone", session.UTCTimeZone },
                { "MaintenanceScheduler", (int)session.MaintenanceScheduler },
                { "SchemaVersion", (int)session.SchemaVersion },
                { "CompanyName", CharsToString(session.CompanyName) },
                { "CompanyTelephone", CharsToString(session.CompanyTelephone) },
                { "EmailAddress", CharsToString(session.Email) },
                { "WebAddress", CharsToString(session.CompanyWebAddress) },
                { "UserTelephone", CharsToString(session.UserTelephone) },
                { "Notes", CharsToString(session.Notes) }
            };

            List<Dictionary<string, object>> logs = new List<Dictionary<string, object>>();
            foreach (LogEntry entry in rows)
            {
                logs.Add(new Dictionary<string, object>()
                {
                    { "LogDate", UnixTime.convertFromUnix(entry.UTCDateAndTime) },
                    { "HealthCheck", (int)entry.HealthCheck },
                    { "Battery", (int)entry.BatteryPercentage },
                    { "FaultCode", new string(entry.FaultCode) },
                    { "Hazard", (int)entry.Hazard },
                    { "SwingAlert", (int)entry.SwingAlert },
                    { "DetectionMode", (int)entry.DetectionMode },
                    { "DetectionFrequency", (int)entry.DetectionFrequency },
                    { "LocatorScale", (int)entry.LocatorScale },
                    { "NumericScale", (int)entry.NumericScale },
                    { "OverloadProtection", (int)entry.OverloadProtection },
                    { "\"Current\"", entry.Current },
                    { "Depth", entry.Depth },
                    { "DepthStatus", (int)entry.DepthStatus },
                    { "Unit", (int)entry.Unit },
                    { "DepthDetectionTypeMode", (int)entry.DepthDetectionTypeMode },
                    { "Status", (int)entry.GPSStatus },
                    { "Latitude", entry.GPSLatitude },
                    { "Longitude", entry.GPSLongitude },
                    { "NumberOfSatellites", (int)entry.NumberOfGPSSatellites },
                    { "PointOfInterest", (int)entry.PointOfInterest },
                    { "TriggerRelease", (int)entry.TriggerRelease },
                    { "CalibrationTest", (int)entry.CalibrationTest },
                    { "BluetoothCommunicationsMode", (int)entry.BluetoothCommunicationMode }
                });
            }

            return StoreActivity(activity, "I2Log", logs);
        }

        /// <summary>
        /// Adds the activity and its logs in one transaction, unless an activity of the same
        /// serial number, model, start and length is already stored (the same file or session
        /// imported again). Returns true in both cases.
        /// </summary>
        private static bool StoreActivity(Dictionary<string, object> activity, string logTable, List<Dictionary<string, object>> logs)
        {
            lock (databaseLock)
            {
                using (SQLiteConnection connection = OpenConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand(
                        "SELECT COUNT(*) FROM Activity WHERE SerialNumber = @SerialNumber AND Model = @Model " +
                        "AND ActivityDate = @ActivityDate AND FileLength = @FileLength", connection, transaction))
                    {
                        foreach (string name in new string[] { "SerialNumber", "Model", "ActivityDate", "FileLength" })
                            AddParameter(command, "@" + name, activity[name]);
                        if (Convert.ToInt64(command.ExecuteScalar()) > 0)
                            return true;
                    }

                    Insert(connection, transaction, "Activity", activity);
                    long activityId = connection.LastInsertRowId;
                    foreach (Dictionary<string, object> log in logs)
                    {
                        log["ActivityId"] = activityId;
                        Insert(connection, transaction, logTable, log);
                    }
                    transaction.Commit();
                }
            }
            return true;
        }

        private static void Insert(SQLiteConnection connection, SQLiteTransaction transaction, string table, Dictionary<string, object> values)
        {
            List<string> names = values.Keys.ToList();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table,
                string.Join(", ", names),
                string.Join(", ", names.Select((name, i) => "@p" + i)));
            using (SQLiteCommand command = new SQLiteCommand(sql, connection, transaction))
            {
                for (int i = 0; i < names.Count; i++)
                    AddParameter(command, "@p" + i, values[names[i]]);
                command.ExecuteNonQuery();
            }
        }

        #endregion

        #region Data tab and export

        /// <summary>
        /// The serial numbers of all locators in the database, sorted.
        /// </summary>
        public static string[] GetFleetLocatorList()
        {
            DataTable table = Query("SELECT DISTINCT SerialNumber FROM Activity ORDER BY SerialNumber");
            return table.Rows.Cast<DataRow>().Select(row => (string)row["SerialNumber"]).ToArray();
        }

        /// <summary>
        /// The model of the locator's latest activity; empty if the serial number is not stored.
        /// </summary>
        public static string GetModelName(string serialNumber)
        {
            object model = Scalar("SELECT Model FROM Activity WHERE SerialNumber = @serial ORDER BY ActivityId DESC LIMIT 1",
                "@serial", serialNumber);
            return model == null ? string.Empty : model.ToString();
        }

        /// <summary>
        /// The model of the locator an activity came from; empty for an unknown activity.
        /// </summary>
        public static string GetModelName(long activityId)
        {
            object model = Scalar("SELECT Model FROM Activity WHERE ActivityId = @id", "@id", activityId);
            return model == null ? string.Empty : model.ToString();
        }

        /// <summary>
        /// The activity's name: the imported file's name without extension, or the session's name.
        /// </summary>
        public static string GetActivityName(long activityId)
        {
            object name = Scalar("SELECT ActivityName FROM Activity WHERE ActivityId = @id", "@id", activityId);
            return name == null ? string.Empty : name.ToString();
        }

        /// <summary>
        /// All activities of a locator, oldest first.
        /// </summary>
        public static DataTable GetLocatorActivityList(string serialNumber)
        {
            return Query("SELECT * FROM Activity WHERE SerialNumber = @serial ORDER BY ActivityDate, ActivityId",
                "@serial", serialNumber);
        }

        /// <summary>
        /// The logs of an activity, each row with its activity's columns.
        /// </summary>
        public static DataTable GetLocatorActivityContentList(long activityId)
        {
            return GetActivityLogs(activityId);
        }

        /// <summary>
        /// The logs of an activity for a CSV export, each row with its activity's columns.
        /// </summary>
        public static DataTable GetExportLogs(long activityId)
        {
            return GetActivityLogs(activityId);
        }

        /// <summary>
        /// The calibration due date of a DD activity (a DateTime), or null.
        /// </summary>
        public static object GetI2CalibrationDueDate(long activityId)
        {
            return Scalar("SELECT CalibrationDue FROM Activity WHERE ActivityId = @id", "@id", activityId);
        }

        /// <summary>
        /// Rebuilds the session header and log entries of a DD activity, as CsvManager writes them.
        /// </summary>
        public static void CreateDDFileFromDb(long activityId, ref SessionID session, ref List<LogEntry> logEntries)
        {
            DataTable table = GetActivityLogs(activityId);
            if (table.Rows.Count == 0)
                return;

            DataRow first = table.Rows[0];
            session.TransferredBy = first["TransferredBy"].ToString();
            session.TransferDateAndTime = UnixTime.convertToUnix(Convert.ToDateTime(first["TransferDateTime"]));
            session.UTCDateAndTime = UnixTime.convertToUnix(Convert.ToDateTime(first["LocatorDateTime"]));
            session.SessionDateAndTime = UnixTime.convertToUnix(Convert.ToDateTime(first["SessionDateTime"]));
            session.CalibrationDue = UnixTime.convertToUnix(Convert.ToDateTime(first["CalibrationDue"]));
            session.FileLength = (uint)Convert.ToInt32(first["FileLength"]);
            session.UTCTimeZone = Convert.ToInt32(first["UTCTimeZone"]);
            session.MaintenanceScheduler = (MaintenanceScheduler)Convert.ToInt32(first["MaintenanceScheduler"]);
            session.SchemaVersion = (uint)Convert.ToInt32(first["SchemaVersion"]);
            session.SerialNumber = StringToChars(first["SerialNumber"], session.SerialNumber.Length);
            session.Model = StringToChars(first["Model"], session.Model.Length);
            session.FirmwareVersion = StringToChars(first["FirmwareVer"], session.FirmwareVersion.Length);
            session.UserName = StringToChars(first["UserId"], session.UserName.Length);
            session.CompanyName = StringToChars(first["CompanyName"], session.CompanyName.Length);
            session.CompanyTelephone = StringToChars(first["CompanyTelephone"], session.CompanyTelephone.Length);
            session.Email = StringToChars(first["EmailAddress"], session.Email.Length);
            session.CompanyWebAddress = StringToChars(first["WebAddress"], session.CompanyWebAddress.Length);
            session.UserTelephone = StringToChars(first["UserTelephone"], session.UserTelephone.Length);
            session.Notes = StringToChars(first["Notes"], session.Notes.Length);

            foreach (DataRow row in table.Rows)
            {
                logEntries.Add(new LogEntry()
                {
                    UTCDateAndTime = UnixTime.convertToUnix(Convert.ToDateTime(row["LogDate"])),
                    HealthCheck = (HealthCheckStatus)Convert.ToInt32(row["HealthCheck"]),
                    BatteryPercentage = Convert.ToByte(row["Battery"]),
                    FaultCode = StringToChars(row["FaultCode"], 3),
                    Hazard = (HazardStatus)Convert.ToInt32(row["Hazard"]),
                    SwingAlert = (SwingAlertStatus)Convert.ToInt32(row["SwingAlert"]),
                    DetectionMode = (DetectionMode)Convert.ToInt32(row["DetectionMode"]),
                    DetectionFrequency = (DetectionFrequency)Convert.ToInt32(row["DetectionFrequency"]),
                    LocatorScale = Convert.ToByte(row["LocatorScale"]),
                    NumericScale = Convert.ToUInt16(row["NumericScale"]),
                    OverloadProtection = (OverloadProtectionStatus)Convert.ToInt32(row["OverloadProtection"]),
                    Current = Convert.ToSingle(row["Current"]),
                    Depth = Convert.ToSingle(row["Depth"]),
                    DepthStatus = (DepthStatus)Convert.ToInt32(row["DepthStatus"]),
                    Unit = (DefaultUnits)Convert.ToInt32(row["Unit"]),
                    DepthDetectionTypeMode = (DepthDetectionTypeMode)Convert.ToInt32(row["DepthDetectionTypeMode"]),
                    GPSStatus = (GPSStatus)Convert.ToInt32(row["Status"]),
                    GPSLatitude = Convert.ToDouble(row["Latitude"]),
                    GPSLongitude = Convert.ToDouble(row["Longitude"]),
                    NumberOfGPSSatellites = Convert.ToByte(row["NumberOfSatellites"]),
                    PointOfInterest = Convert.ToSByte(row["PointOfInterest"]),
                    TriggerRelease = (TriggerReleaseStatus)Convert.ToInt32(row["TriggerRelease"]),
                    CalibrationTest = (CalibrationTestStatus)Convert.ToInt32(row["CalibrationTest"]),
                    BluetoothCommunicationMode = (BluetoothCommunicationMode)Convert.ToInt32(row["BluetoothCommunicationsMode"])
                });
            }
        }

        /// <summary>
        /// Rebuilds an I-series activity as the text of an I-series CSV file (fixed comma layout).
        /// </summary>
        /// <param name="fileContent">Receives the CSV text</param>
        /// <param name="fileName">Receives the activity's name</param>
        public static void CreateIseriesFileContentFromDb(long activityId, ref string fileContent, ref string fileName)
        {
            DataTable table = GetActivityLogs(activityId);
            if (table.Rows.Count == 0)
                return;

            DataRow first = table.Rows[0];
            IseriesFile iseriesFile = new IseriesFile()
            {
                transferredBy = first["TransferredBy"].ToString(),
                transferDateTime = Convert.ToDateTime(first["TransferDateTime"]),
                rtcDateTime = Convert.ToDateTime(first["LocatorDateTime"]),
                fileIndex = Convert.ToInt32(first["FileIndex"]),
                fileStartAddress = Convert.ToInt32(first["FileStartAddr"]),
                fileLength = Convert.ToInt32(first["FileLength"]),
                serialNumber = first["SerialNumber"].ToString(),
                userID = first["UserId"].ToString(),
                firmwareVersion = first["FirmwareVer"].ToString(),
                model = first["Model"].ToString()
            };
            foreach (DataRow row in table.Rows)
            {
                iseriesFile.lines.Add(new IseriesFileLine()
                {
                    logDateTime = Convert.ToDateTime(row["LogDate"]),
                    calDueMonths = Convert.ToInt32(row["CalDue"]),
                    estPerformed = row["Est"].ToString(),
                    batteryLevel = Convert.ToInt32(row["Battery"]),
                    mode = row["Mode"].ToString(),
                    signal = Convert.ToInt32(row["Signal"]),
                    hazard = (bool)row["Hazard"],
                    unit = row["Unit"].ToString(),
                    lineOrSonde = row["LineSonde"].ToString(),
                    depth = NullableDouble(row["Depth"]),
                    latitude = NullableDouble(row["Latitude"]),
                    longitude = NullableDouble(row["Longitude"])
                });
            }

            fileContent = iseriesFile.getCsvFileString();
            fileName = first["ActivityName"].ToString();
        }

        /// <summary>
        /// Deletes a temporary report file; a missing or locked file is left alone.
        /// </summary>
        public static void DeleteTempFile(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                    File.Delete(fileName);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Reports

        /// <summary>
        /// The I-series logs of a locator between two times (or of all dates), each row with its
        /// activity's columns, in time order.
        /// </summary>
        public static DataTable GetReportLogs(string serialNumber, DateTime from, DateTime to, bool allDates)
        {
            return Query("SELECT a.*, " + IseriesLogColumns + " FROM IseriesLog l JOIN Activity a ON a.ActivityId = l.ActivityId " +
                "WHERE a.SerialNumber = @serial AND (@all OR l.LogDate BETWEEN @from AND @to) ORDER BY l.LogDate",
                "@serial", serialNumber, "@all", allDates, "@from", from, "@to", to);
        }

        /// <summary>
        /// The number of I-series activities in the period with at least one log that ran an EST.
        /// </summary>
        public static int GetReportESTFileCount(string serialNumber, DateTime from, DateTime to, bool allDates)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(DISTINCT l.ActivityId) FROM IseriesLog l JOIN Activity a ON a.ActivityId = l.ActivityId " +
                "WHERE a.SerialNumber = @serial AND (@all OR l.LogDate BETWEEN @from AND @to) AND l.Est LIKE 'Yes%'",
                "@serial", serialNumber, "@all", allDates, "@from", from, "@to", to));
        }

        /// <summary>
        /// The I-series logs within the given minutes before and after an incident.
        /// </summary>
        public static DataTable GetIncidentReportTimeline(string serialNumber, DateTime incidentTime, int minutes)
        {
            return Query("SELECT l.LogDate, l.Mode FROM IseriesLog l JOIN Activity a ON a.ActivityId = l.ActivityId " +
                "WHERE a.SerialNumber = @serial AND l.LogDate BETWEEN @from AND @to ORDER BY l.LogDate",
                "@serial", serialNumber, "@from", incidentTime.AddMinutes(-minutes), "@to", incidentTime.AddMinutes(minutes));
        }

        /// <summary>
        /// The DD logs of a locator whose local time (UTC plus the activity's zone offset) lies
        /// between two times, or of all dates; each row with its activity's columns, in time order.
        /// </summary>
        public static DataTable GetReportLogsI2(string serialNumber, DateTime from, DateTime to, bool allDates)
        {
            DataTable table = Query("SELECT a.*, " + I2LogColumns + " FROM I2Log l JOIN Activity a ON a.ActivityId = l.ActivityId " +
                "WHERE a.SerialNumber = @serial ORDER BY l.LogDate", "@serial", serialNumber);
            if (!allDates)
            {
                CsvManager manager = new CsvManager();
                foreach (DataRow row in table.Rows.Cast<DataRow>().ToList())
                {
                    DateTime localTime = Convert.ToDateTime(row["LogDate"]).AddSeconds(manager.UTCTimeZoneOffsetsInSeconds[Convert.ToInt32(row["UTCTimeZone"])]);
                    if (localTime < from || localTime > to)
                        table.Rows.Remove(row);
                }
            }
            return table;
        }

        /// <summary>
        /// The number of DD activities in the period during which a health check ran. Every log
        /// row repeats the last health check status, so a check ran in an activity whose status
        /// changes (as the CSV writers show it).
        /// </summary>
        public static int GetReportHealthCheckFileCount(string serialNumber, DateTime from, DateTime to, bool allDates)
        {
            return GetReportLogsI2(serialNumber, from, to, allDates).AsEnumerable()
                .GroupBy(row => Convert.ToInt64(row["ActivityId"]))
                .Count(activity => activity.Select(row => Convert.ToInt32(row["HealthCheck"])).Distinct().Count() > 1);
        }

        /// <summary>
        /// All DD activities of a locator.
        /// </summary>
        public static DataTable GetI2Activities(string serialNumber)
        {
            return Query("SELECT * FROM Activity a WHERE a.SerialNumber = @serial " +
                "AND EXISTS (SELECT 1 FROM I2Log l WHERE l.ActivityId = a.ActivityId) ORDER BY a.ActivityDate",
                "@serial", serialNumber);
        }

        /// <summary>
        /// The logs of a DD activity, each row with its activity's columns.
        /// </summary>
        public static DataTable GetI2LogEntries(string activityId)
        {
            return Query("SELECT a.*, " + I2LogColumns + " FROM I2Log l JOIN Activity a ON a.ActivityId = l.ActivityId " +
                "WHERE l.ActivityId = @id ORDER BY l.rowid", "@id", long.Parse(activityId));
        }

        #endregion

        #region Database access

        /// <summary>
        /// The logs of one activity from the table that holds them, in the order stored.
        /// </summary>
        private static DataTable GetActivityLogs(long activityId)
        {
            bool isI2 = Convert.ToInt64(Scalar("SELECT COUNT(*) FROM I2Log WHERE ActivityId = @id", "@id", activityId)) > 0;
            return Query("SELECT a.*, " + (isI2 ? I2LogColumns : IseriesLogColumns) + " FROM " + (isI2 ? "I2Log" : "IseriesLog") +
                " l JOIN Activity a ON a.ActivityId = l.ActivityId WHERE l.ActivityId = @id ORDER BY l.rowid", "@id", activityId);
        }

        /// <summary>
        /// Opens the database, creating the folder, the file and the tables when missing.
        /// </summary>
        private static SQLiteConnection OpenConnection()
        {
            Directory.CreateDirectory(databaseFolder);
            string databaseFile = Path.Combine(databaseFolder, DATABASEFILE);
            SQLiteConnection connection = new SQLiteConnection("Data Source=" + databaseFile);
            connection.Open();
            if (createdDatabase != databaseFile)
            {
                using (SQLiteCommand command = new SQLiteCommand(CreateTablesSql, connection))
                {
                    command.ExecuteNonQuery();
                }
                createdDatabase = databaseFile;
            }
            return connection;
        }

        /// <summary>
        /// Runs a query; parameters are given as name, value pairs.
        /// </summary>
        private static DataTable Query(string sql, params object[] parameters)
        {
            DataTable table = new DataTable();
            lock (databaseLock)
            {
                using (SQLiteConnection connection = OpenConnection())
                using (SQLiteCommand command = CreateCommand(sql, connection, parameters))
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                {
                    adapter.Fill(table);
                }
            }
            return table;
        }

        /// <summary>
        /// Runs a query for one value; null when there is no row or the value is NULL.
        /// </summary>
        private static object Scalar(string sql, params object[] parameters)
        {
            object value;
            lock (databaseLock)
            {
                using (SQLiteConnection connection = OpenConnection())
                using (SQLiteCommand command = CreateCommand(sql, connection, parameters))
                {
                    value = command.ExecuteScalar();
                }
            }
            return value is DBNull ? null : value;
        }

        private static SQLiteCommand CreateCommand(string sql, SQLiteConnection connection, object[] parameters)
        {
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            for (int i = 0; i + 1 < parameters.Length; i += 2)
                AddParameter(command, (string)parameters[i], parameters[i + 1]);
            return command;
        }

        /// <summary>
        /// Times are stored without a kind, so that stored and compared times share one text form.
        /// </summary>
        private static void AddParameter(SQLiteCommand command, string name, object value)
        {
            if (value is DateTime)
                value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Unspecified);
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// The text of a fixed-width, NUL-padded character field.
        /// </summary>
        private static string CharsToString(char[] chars)
        {
            string text = new string(chars);
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>
        /// A fixed-width, NUL-padded character field holding the given text.
        /// </summary>
        private static char[] StringToChars(object text, int length)
        {
            char[] chars = new char[length];
            string value = text.ToString();
            value.ToCharArray(0, Math.Min(value.Length, length)).CopyTo(chars, 0);
            return chars;
        }

        private static double? NullableDouble(object value)
        {
            return value is DBNull ? (double?)null : Convert.ToDouble(value);
        }

        #endregion
    }
}
