/*
 * Builds two small locator logs in code, writes each to a CSV file with the locators' own writers,
 * imports that file into the database in the caller's folder and returns the id of the new
 * activity. Iseries and DD each fill a header and two log lines, name the file, and pass it to
 * Import. Import points DataInterface at the folder before importing, so the database and the CSV
 * file live side by side. WriteDDCsv is public so other tests can write a DD file without
 * importing it.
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
using Selmedex;

namespace Tests.Csv
{
    /// <summary>
    /// One I-series and one DD log, written by the locators' own CSV writers (en-GB) and imported
    /// into a database in the given folder.
    /// </summary>
    static class ImportedActivities
    {
        /// <summary>
        /// The same culture is used for writing and for importing, so dates and decimals are parsed
        /// in the same format they were written in.
        /// </summary>
        public static readonly CultureInfo Culture = new CultureInfo("en-GB");

        public static long Iseries(string folder)
        {
            // fileLength is 2 to match the two lines added below.
            IseriesFile file = new IseriesFile() { transferredBy = "bob", transferDateTime = new DateTime(2024, 5, 2, 10, 0, 0),
                rtcDateTime = new DateTime(2024, 5, 2, 9, 59, 0), fileIndex = 3, fileStartAddress = 4096, fileLength = 2,
                serialNumber = "000123", userID = "ann", firmwareVersion = "2.1", model = "750xf" };
            file.lines.Add(new IseriesFileLine() { logDateTime = new DateTime(2024, 5, 2, 8, 0, 0), calDueMonths = 6, estPerformed = "No",
                batteryLevel = 9, mode = "Power", signal = 50, hazard = true, unit = "M", lineOrSonde = "L", depth = 1.5 });
            file.lines.Add(new IseriesFileLine() { logDateTime = new DateTime(2024, 5, 2, 8, 0, 1), calDueMonths = 6, estPerformed = "No",
                batteryLevel = 8, mode = "Radio", signal = 3, hazard = false, unit = "M", lineOrSonde = "S", depth = 0.5 });
            string name = Path.Combine(folder, "sn000123.CSV");
            file.writeCsvFileUsingCulture(name, Culture);
            // The serial passed here must equal serialNumber above, or the activity lookup in
            // Import finds no row.
            return Import(folder, name, "000123");
        }

        public static long DD(string folder)
        {
            // FileLength 2 matches the two entries built in the loop; zone 22 is the +5:30 zone,
            // as noted in DataInterfaceTests.
            SessionID session = new SessionID() { UTCTimeZone = 22, FileLength = 2, UTCDateAndTime = UnixTime.convertToUnix(new DateTime(2024, 5, 1, 9, 0, 0)),
                SessionDateAndTime = UnixTime.convertToUnix(new DateTime(2024, 5, 1, 8, 0, 0)), CalibrationDue = UnixTime.convertToUnix(new DateTime(2025, 5, 1)) };
            "DD Locator".ToCharArray().CopyTo(session.Model, 0);
            "100200".ToCharArray().CopyTo(session.SerialNumber, 0);
            "1.08".ToCharArray().CopyTo(session.FirmwareVersion, 0);
            "ann".ToCharArray().CopyTo(session.UserName, 0);
            List<LogEntry> entries = new List<LogEntry>();
            foreach (DepthDetectionTypeMode lineSonde in new[] { DepthDetectionTypeMode.LINE, DepthDetectionTypeMode.SONDE })
            {
                // entries.Count serves as the seconds, so the LINE entry is at 08:00:00 and the
                // SONDE entry at 08:00:01.
                entries.Add(new LogEntry() { UTCDateAndTime = UnixTime.convertToUnix(new DateTime(2024, 5, 1, 8, 0, entries.Count)),
                    BatteryPercentage = 90, FaultCode = "000".ToCharArray(), DetectionMode = DetectionMode.TX_MANUAL, DetectionFrequency = (DetectionFrequency)4,
                    Depth = 1.25f, Unit = DefaultUnits.METRIC, DepthDetectionTypeMode = lineSonde, GPSStatus = GPSStatus.AVAILABLE });
            }
            string name = Path.Combine(folder, "dd.CSV");
            WriteDDCsv(name, session, entries, Culture);
            return Import(folder, name, "100200");
        }

        /// <summary>Writes a DD log with the locator's CSV writer, which takes its formats from the thread's culture.</summary>
        public static void WriteDDCsv(string name, SessionID session, List<LogEntry> entries, CultureInfo culture)
        {
            // The caller's culture is saved so the finally block can put it back even if the
            // writer throws.
            CultureInfo current = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = culture;
            try
            {
                new CsvManager().CreateCsvFile(name, session, entries);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = current;
            }
        }

        static long Import(string folder, string file, string serialNumber)
        {
            // The database path is process-wide state, so any later DataInterface call in the same
            // test also uses this folder.
            DataInterface.SetPath(folder);
            if (!DataInterface.ImportCsvFileToDatabase(file, Culture))
            {
                throw new InvalidDataException("not imported: " + file);
            }
            DataTable activities = DataInterface.GetLocatorActivityList(serialNumber);
            // The first activity of the serial is taken; the cast needs the column to hold a long,
            // and an empty table throws here.
            return (long)activities.Rows[0]["ActivityId"];
        }
    }
}
