/*
 * Converts a locator session and its log entries to and from a comma-separated text layout: a
 * block of labelled header lines, one column title line, then one row per log entry. CreateCsvFile
 * and CreateCsvString share CreateHeader and CreateLogEntries and differ only in the stream they
 * write to. ReadCSVFile splits a file into lines and hands them to ExtractLogFileData, which fills
 * the SessionID and list passed by reference. Most columns have a writer method that turns a value
 * into a short marker such as "---" or "-X-", and a reader method that maps the marker back. The
 * offset table built by the constructor serves both directions: rows are written shifted into
 * session-local time and shifted back to UTC on reading.
 */
using CalbeRel.Locators.I2.Csv.Enumerations;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace CalbeRel.Locators.I2.Csv
{      
    /// <summary>
    /// The reader fills a SessionID and a list that the caller must already have created. It
    /// appends to the list without clearing it, so reusing a list keeps its earlier entries.
    /// </summary>
    public class CsvManager
    {
        /// <summary>
        /// Keyed by SessionID.UTCTimeZone. The writer and the reader both index it directly, so a
        /// zone index missing from the table throws KeyNotFoundException instead of falling back to
        /// a zero offset.
        /// </summary>
        public Dictionary<int, int> UTCTimeZoneOffsetsInSeconds { get; private set; }

        public CsvManager()
        {
            // Maps the session's time-zone index to its UTC offset in seconds, in the order of the
            // labels in SessionID.UTCTimeZones. For example, index 10 is -(10800 + 1800) = -12600,
            // which is -3:30. Indexes run 0..38, and the reader uses them to undo the offset on
            // row times.
            UTCTimeZoneOffsetsInSeconds = new Dictionary<int, int>
                                       {
                                           {0, -(12*60*60)},
                                           { 1, -(11*60*60)},
                                           { 2, -(10*60*60)},
                                           { 3, -((9*60*60)+(30*60))},
                                           { 4, -(9*60*60)},
                                           { 5, -(8*60*60)},
                                           { 6, -(7*60*60)},
                                           { 7, -(6*60*60)},
                                           { 8, -(5*60*60)},
                                           { 9, -(4*60*60)},
                                           { 10, -((3*60*60)+(30*60))},
                                           { 11, -(3*60*60)},
                                           { 12, -(2*60*60)},
                                           { 13, -(1*60*60)},
                                           { 14, 0},
                                           { 15, 1*60*60},
                                           { 16, 2*60*60},
                                           { 17, 3*60*60},
                                           { 18, (3*60*60)+(30*60)},
                                           { 19, 4*60*60},
                                           { 20, (4*60*60)+(30*60)},
                                           { 21, 5*60*60},
                                           { 22, (5*60*60)+(30*60)},
                                           { 23, (5*60*60)+(45*60)},
                                           { 24, 6*60*60},
                                           { 25, (6*60*60)+(30*60)},
                                           { 26, (7*60*60)+(0)},
                                           { 27, 8*60*60},
                                           { 28, (8*60*60)+(30*60)},
                                           { 29, (8*60*60)+(45*60)},
                                           { 30, 9*60*60},
                                           { 31, (9*60*60)+(30*60)},
                                           { 32, 10*60*60},
                                           { 33, (10*60*60)+(30*60)},
                                           { 34, 11*60*60},
                                           { 35, 12*60*60},
                                           { 36, (12*60*60)+(45*60)},
                                           { 37, (13*60*60)+(0*60)},
                                           { 38, (14*60*60)+(0*60)},
                                       };
        }

        /// <summary>
        /// Writes the header block and then every log entry to the named file, formatting the
        /// culture-dependent fields with the thread's current culture. Closing the StreamWriter
        /// also closes the FileStream it wraps, so the FileStream needs no separate disposal.
        /// </summary>
        public void CreateCsvFile(String fileName, SessionID session, List<LogEntry> logEntries)
        {
            System.IO.StreamWriter fileWriter;
            // Captured once and passed down, so that depth, current, coordinates and Cal Due are
            // all formatted with the same culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;

            FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write);
            fileWriter = new System.IO.StreamWriter(fileStream);

            // The header has to come first, because the reader expects fixed labels at fixed line
            // positions before the column title line and the rows.
            CreateHeader(session, fileWriter, culture);
            CreateLogEntries(logEntries, session.UTCTimeZone, fileWriter, culture);

            fileWriter.Flush();
            fileWriter.Close();
        }

        /// <summary>
        /// Produces the same text as CreateCsvFile, but builds it in memory and returns it instead
        /// of writing a file.
        /// </summary>
        public string CreateCsvString(SessionID session, List<LogEntry> logEntries)
        {
            System.IO.StreamWriter fileWriter;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string csvString = string.Empty;

            MemoryStream stringStream = new MemoryStream();
            fileWriter = new System.IO.StreamWriter(stringStream);

            CreateHeader(session, fileWriter, culture);
            CreateLogEntries(logEntries, session.UTCTimeZone, fileWriter, culture);

            // Flush moves the buffered text into the MemoryStream before its bytes are read.
            // MemoryStream.ToArray still returns the bytes after Close has closed the stream.
            fileWriter.Flush();
            fileWriter.Close();

            // Decoding as ASCII turns every byte above 127 into '?', so a non-ASCII character in a
            // session text field comes back as several '?' characters.
            csvString = System.Text.Encoding.ASCII.GetString(stringStream.ToArray());

            return csvString;
        }
        
        /// <summary>
        /// Reads the whole file at once and splits it on CRLF or LF, so files with either line
        /// ending parse the same way. Any open or read error, including a missing file, returns
        /// false instead of throwing. Parse errors are reported the same way by ExtractLogFileData.
        /// The culture argument decides the field separator and the date and time patterns.
        /// </summary>
        public bool ReadCSVFile(String fileName, ref SessionID session, ref List<LogEntry> logEntries, CultureInfo culture)
        {
            string[] csvLines;
            try
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    string data = sr.ReadToEnd();

                    // StringSplitOptions.None keeps empty lines in the array, so every line keeps
                    // its position for the fixed-order header checks.
                    csvLines = data.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return ExtractLogFileData(csvLines, ref session, ref logEntries, culture);
        }

        /// <summary>
        /// Walks the lines in a fixed order: an optional sep= line, twenty-one labelled header
        /// lines, one column title line, then data rows. Each header label is compared
        /// case-sensitively with the first field. A wrong label returns false at that point and
        /// leaves the session partly filled. Any exception inside either try block also returns
        /// false, and entries already appended to logEntries stay in the list.
        /// </summary>
        private bool ExtractLogFileData(string[] csvLines, ref SessionID session, ref List<LogEntry> logEntries, CultureInfo culture)
        {
            DateTime aDateTime = DateTime.Now;
            int logEntryIndex;
            string[] splitString;
            int currentLineIndex = 0;
            // Only the first character of the culture's list separator is used for splitting.
            // Example: with a ";" separator, "Model;X1" splits into "Model" and "X1", while
            // "Model,X1" stays one field and fails the two-field check.
            string listSeperator = culture.TextInfo.ListSeparator;
            char seps = listSeperator[0];


            // This is only a lower bound. A file with 10 to 21 lines passes here but runs past the
            // end of the array during header parsing, where the IndexOutOfRangeException is caught
            // and turned into false.
            if (csvLines.Length < 10)
            {
                //file is too short to be valid
                return false;
            }

            try
            {

                //check for seperator line
                if (csvLines[currentLineIndex].Substring(0, 4) == "sep=")
                {
                    string separator = csvLines[currentLineIndex].Substring(4, 1);
                    // The declared separator must equal the culture's list separator exactly. For
                    // example, "sep=;" read with a culture whose separator is "," returns false
                    // before any header is read.
                    if (listSeperator != separator)
                    {
                        return false;
                    }
                    // Only when the sep= line is present do the header labels start on the next
                    // line. Otherwise the first line itself must be Transferred By.
                    currentLineIndex++;
                }

                //Transferred By
                splitString = csvLines[currentLineIndex++].Split(seps);
                // Every header line needs at least two fields, and only field [1] is kept. A value
                // that contains the separator is cut off there: "Transferred By,x,y" stores just
                // "x".
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Transferred By")
                    return false;
                // An empty value falls back to "Unknown", the same text the writer always emits
                // for this line.
                if (splitString[1] == string.Empty)
                    session.TransferredBy = "Unknown";
                else
                    session.TransferredBy = splitString[1];

                //Transfer Date
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Transfer Date")
                    return false;

                // Parsed with the culture's short date pattern "d". The result only supplies the
                // date part for the combined date-and-time parse of the next line.
                DateTime aTempDate = DateTime.ParseExact(splitString[1], "d", culture);

                //Transfer Time
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Transfer Time")
                    return false;

                // The date is rebuilt with the long date pattern "D" so that "F" (long date plus
                // long time) can parse date and time together, as the writer's HH:mm:ss and the log
                // lines are read.
                string dateString = aTempDate.ToString("D", culture) + " " + splitString[1];
                aTempDate = DateTime.ParseExact(dateString, "F", culture);

                session.TransferDateAndTime = UnixTime.convertToUnix(aTempDate);

                //UTC Date
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "UTC Date")
                    return false;

                aTempDate = DateTime.ParseExact(splitString[1], "d", culture);

                //UTC Time
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "UTC Time")
                    return false;

                dateString = aTempDate.ToString("D", culture) + " " + splitString[1];
                aTempDate = DateTime.ParseExact(dateString, "F", culture);

                // This is the header's own UTC stamp. It plays no part in converting the rows,
                // which use only the zone read from the next line.
                session.UTCDateAndTime = UnixTime.convertToUnix(aTempDate);

                //UTC Time Offset
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "UTC Time Offset")
                    return false;

                // The row loop below reads session.UTCTimeZone as its key into
                // UTCTimeZoneOffsetsInSeconds, so this call, the only handling of the offset line,
                // has to run before any row is converted.
                session.SetTimeZone(splitString[1]);

                dateString = string.Empty;

                //Session Date
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Session Date")
                    return false;

                DateTime aSessionDate = DateTime.ParseExact(splitString[1], "d", culture);

                //Session Time   
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Session Time")
                    return false;

                dateString = aSessionDate.ToString("D", culture) + " " + splitString[1];
                aSessionDate = DateTime.ParseExact(dateString, "F", culture);

                session.SessionDateAndTime = UnixTime.convertToUnix(aSessionDate);

                //File length
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "File Length")
                    return false;

                // UInt32.Parse throws on negative numbers, on text and on values above 4294967295,
                // and the catch turns that into false.
                session.FileLength = UInt32.Parse(splitString[1]);

                //model
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Model")
                    return false;

                // CopyTo writes into the session's existing char array starting at index 0. A
                // value longer than the array throws ArgumentException and fails the read. A
                // shorter value leaves the rest of the array as it was. The text fields below
                // follow the same rule.
                splitString[1].ToCharArray().CopyTo(session.Model, 0);

                //serial number
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Serial No")
                    return false;

                splitString[1].ToCharArray().CopyTo(session.SerialNumber, 0);

                //firmware version
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Firmware Ver")
                    return false;

                splitString[1].ToCharArray().CopyTo(session.FirmwareVersion, 0);

                //calibration due
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Cal Due")
                    return false;

                // Cal Due holds only a date. ParseExact with "d" gives a DateTime whose time of
                // day is zero, and that value goes to UnixTime.convertToUnix.
                session.CalibrationDue = UnixTime.convertToUnix(DateTime.ParseExact(splitString[1], "d", culture));

                //maintenance scheduler
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Maintenance scheduler")
                    return false;

                // Only the exact text "On" turns the scheduler on. "Off", "on" and any other value
                // are read as off.
                if (splitString[1] == "On")
                {
                    session.MaintenanceScheduler = Csv.Enumerations.MaintenanceScheduler.ON;
                }
                else
                {
                    session.MaintenanceScheduler = Csv.Enumerations.MaintenanceScheduler.OFF;
                }

                //company name
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Company Name")
                    return false;

                splitString[1].ToCharArray().CopyTo(session.CompanyName, 0);

                //company telephone
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Company Telephone")
                    return false;

                splitString[1].ToCharArray().CopyTo(session.CompanyTelephone, 0);

                //email
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "email")
                    return false;

                splitString[1].ToCharArray().CopyTo(session.Email, 0);

                //web
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Web")
                    return false;

                splitString[1].ToCharArray().CopyTo(session.CompanyWebAddress, 0);

                //user ID
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "User ID")
                    return false;

                splitString[1].ToCharArray().CopyTo(session.UserName, 0);

                //user telephone
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "User Tel")
                    return false;

                splitString[1].ToCharArray().CopyTo(session.UserTelephone, 0);

                //notes
                splitString = csvLines[currentLineIndex++].Split(seps);
                if (splitString.Length < 2)
                    return false;

                if (splitString[0] != "Notes")
                    return false;

                // After the Notes line is read, currentLineIndex points at the column title line.
                splitString[1].ToCharArray().CopyTo(session.Notes, 0);
            }
            catch (Exception)
            {
                return false;
            }

            if (csvLines.Length < (10 + 2))
            {
                //file does not contain any log data
                return false;
            }

            try
            {  //extract log file data
                // The + 1 skips the column title line. Its text is never checked, so whatever line
                // sits in that position is ignored.
                logEntryIndex = currentLineIndex + 1;

                while (logEntryIndex < csvLines.Length)
                {
                    splitString = csvLines[logEntryIndex].Split(seps);
                    // Rows with fewer than 22 fields are skipped without error, for example the
                    // empty string after the file's final newline. Fields beyond index 21 are
                    // ignored.
                    if (splitString.Length >= 22)
                    {
                        LogEntry logEntry = new LogEntry();

                        //first column holds the time, second column the date
                        DateTime logEntryDate = DateTime.ParseExact(splitString[1], "d", culture);
                        string logEntryDateTime = logEntryDate.ToString("D", culture) + " " + splitString[0];
                        logEntryDate = DateTime.ParseExact(logEntryDateTime, "F", culture);

                        // The zone offset is subtracted to get back to UTC. Example: zone index 10
                        // has offset -12600, so secondsToUtc is +12600 and a row stamped 08:30:00
                        // becomes 12:00:00, the same time the writer started from.
                        int secondsToUtc = -UTCTimeZoneOffsetsInSeconds[session.UTCTimeZone];
                        logEntryDate = logEntryDate.AddSeconds(secondsToUtc);

                        logEntry.UTCDateAndTime = UnixTime.convertToUnix(logEntryDate);


                        // Health check text that is not recognised falls back to
                        // TEST_NOT_PERFORMED; the row is still accepted.
                        logEntry.HealthCheck = GetHealthCheckStatus(splitString[2]);

                        // Byte.Parse throws on values outside 0 to 255 and on non-numeric text.
                        // That ends the loop and returns false, with the rows read before it still
                        // in the list.
                        logEntry.BatteryPercentage = Byte.Parse(splitString[3]);

                        logEntry.FaultCode = GetFaultCodeStatus(splitString[4]);

                        logEntry.Hazard = GetHazardStatus(splitString[5]);

                        logEntry.SwingAlert = GetSwingAlertStatus(splitString[6]);


                        // These starting values matter. GetDetectionModeAndFrequency leaves both
                        // unchanged for unknown text, and "Power" or "Radio" set only the mode, so
                        // such rows keep NO_DETECTION as their frequency.
                        DetectionMode mode = DetectionMode.POWER;
                        DetectionFrequency frequency = DetectionFrequency.NO_DETECTION;
                        GetDetectionModeAndFrequency(ref mode, ref frequency, splitString[7]);
                        logEntry.DetectionMode = mode;
                        logEntry.DetectionFrequency = frequency;

                        logEntry.LocatorScale = Byte.Parse(splitString[8]);

                        // UInt16.Parse accepts 0 to 65535. Anything else throws and fails the read
                        // the same way as the battery field.
                        logEntry.NumericScale = UInt16.Parse(splitString[9]);

                        logEntry.OverloadProtection = GetOverloadProtectionStatus(splitString[10]);


                        float depth = 0.0f;
                        DepthStatus status = DepthStatus.OK;
                        // Marker text leaves depth at 0 and records the matching status. A plain
                        // number sets the status to OK.
                        GetDepthFromString(splitString[11], ref depth, ref status);
                        logEntry.Depth = depth;
                        logEntry.DepthStatus = status;


                        float current = 0.0f;
                        GetCurrentFromString(splitString[12], ref current);
                        logEntry.Current = current;


                        // Only "M" means metric, so the "---" the writer emits when the depth
                        // status is not OK reads back as IMPERIAL.
                        logEntry.Unit = (splitString[13] == "M") ? DefaultUnits.METRIC : DefaultUnits.IMPERIAL;

                        // Only "L" means line mode, so "---" and any other text read back as
                        // SONDE.
                        logEntry.DepthDetectionTypeMode = (splitString[14] == "L") ? DepthDetectionTypeMode.LINE : DepthDetectionTypeMode.SONDE;


                        double latitude = 0.0;
                        GPSStatus gpsStatus = GPSStatus.NOT_AVAILABLE;
                        GetGPSCoordinateFromString(splitString[15], ref latitude, ref gpsStatus);
                        logEntry.GPSLatitude = latitude;


                        double longitude = 0.0;
                        // The status variable is reused here, so the longitude field's
                        // status replaces the latitude's. That one value becomes the entry's
                        // GPSStatus.
                        GetGPSCoordinateFromString(splitString[16], ref longitude, ref gpsStatus);
                        logEntry.GPSLongitude = longitude;

                        logEntry.GPSStatus = gpsStatus;

                        // Read as a plain number. Text that does not parse, or a value above 255,
                        // throws and fails the read.
                        logEntry.NumberOfGPSSatellites = Byte.Parse(splitString[17]);

                        logEntry.PointOfInterest = GetPointOfInterestFomString(splitString[18]);

                        // Only "---" reads as OFF. The writer's "-X-" and any other text read as
                        // ON.
                        logEntry.TriggerRelease = (splitString[19] == "---") ? Csv.Enumerations.TriggerReleaseStatus.OFF : Csv.Enumerations.TriggerReleaseStatus.ON;

                        logEntry.CalibrationTest = GetCalibrationTestFromString(splitString[20]);

                        logEntry.BluetoothCommunicationMode = GetBluetoothCommunicationModeFromString(splitString[21]);

                        // Appended to the caller's list, which was not cleared beforehand.
                        logEntries.Add(logEntry);
                    }

                    logEntryIndex++;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Returns field [1] of a separator-split line when field [0] equals dataName, and an empty
        /// string otherwise. Example: "Web,abc" with dataName "Web" gives "abc"; the same line with
        /// "Notes" gives "".
        /// </summary>
        private string RetrieveData(string inputString, string dataName, char seps)
        {
            string data = string.Empty;

            string[] strings = inputString.Split(seps);
            if ((strings.Length > 1) && (strings[0] == dataName))
            {
                data = strings[1];
            };

            return data;
        }

        /// <summary>
        /// Writes one line per entry with 22 comma-separated fields, in the order of the column
        /// title line. The list must hold at least one entry, because the first entry's health
        /// check and calibration test statuses are read up front as baselines. An empty list throws
        /// ArgumentOutOfRangeException there.
        /// </summary>
        private void CreateLogEntries(List<LogEntry> logEntries, int utcTimeZone, System.IO.StreamWriter fileWriter, CultureInfo culture)
        {
            HealthCheckStatus firstHealthCheckStatus = logEntries[0].HealthCheck;
            Csv.Enumerations.CalibrationTestStatus firstCalibrationTestStatus = logEntries[0].CalibrationTest;
            Boolean healthCheckHasStarted = false;
            Boolean calibrationTestHasStarted = false;

            foreach (LogEntry logEntry in logEntries)
            {
                string line = string.Empty;

                // Rows carry the session's local ("Offset") time, which the reader turns back into UTC.
                DateTime logEntryDateTime = UnixTime.convertFromUnix(logEntry.UTCDateAndTime).AddSeconds(UTCTimeZoneOffsetsInSeconds[utcTimeZone]);

                // Time comes first and then the date, matching the reader, which takes field [0]
                // as the time and field [1] as the date. HH writes a 24-hour clock.
                line += string.Format("{0},{1},", logEntryDateTime.ToString("HH:mm:ss"), logEntryDateTime.Date.ToString("dd/MM/yyyy"));

                string healthCheck = "---";
                // Until some entry's status differs from the first entry's, the column shows
                // "---". From the first differing entry onward it shows the real status, and the
                // flag never resets. Example: PASSED, PASSED, IN_PROGRESS, PASSED writes "---",
                // "---", "Yes/", "Yes/Pass".
                if (!healthCheckHasStarted)
                {
                    if (logEntry.HealthCheck != firstHealthCheckStatus)
                    {
                        healthCheckHasStarted = true;
                    }
                }

                healthCheck = GetHealthCheckStringForSession(logEntry.HealthCheck, healthCheckHasStarted);

                string faultCode = GetFaultCodeString(logEntry.FaultCode);

                string hazard = GetHazardString(logEntry.Hazard);

                string swingAlert = GetSwingAlertString(logEntry.SwingAlert);

                line += string.Format("{0},{1},{2},{3},{4},", healthCheck, logEntry.BatteryPercentage, faultCode, hazard, swingAlert);

                // A mode and frequency pair that GetDetectionMode does not list, such as TX_MANUAL
                // with NO_DETECTION, produces an empty field.
                string mode = GetDetectionMode(logEntry.DetectionMode, logEntry.DetectionFrequency);

                line += string.Format("{0},{1},{2},", mode, logEntry.LocatorScale, logEntry.NumericScale);

                string overload = GetOverloadProtectionString(logEntry.OverloadProtection);

                line += string.Format("{0},", overload);

                string depth = GetDepthString(logEntry.DepthStatus, logEntry.Depth, culture);

                line += string.Format("{0},", depth);

                // Current, unit and line/sonde are each written as "---" unless the depth status
                // is OK, so a failed depth reading blanks all four depth-related columns together.
                string current = GetCurrentString(logEntry.DepthDetectionTypeMode, logEntry.DepthStatus, logEntry.Current, culture);

                line += string.Format("{0},", current);

                string unit = GetUnitString(logEntry.DepthStatus, logEntry.Unit);

                line += string.Format("{0},", unit);

                string lineOrSonde = GetDepthDetectionTypeString(logEntry.DepthStatus, logEntry.DepthDetectionTypeMode);

                line += string.Format("{0},", lineOrSonde);

                // Both coordinates use the entry's single GPSStatus, so they come out either as
                // two numbers or as the same marker twice.
                string latitude = GetPositionString(logEntry.GPSLatitude, logEntry.GPSStatus, culture);

                string longitude = GetPositionString(logEntry.GPSLongitude, logEntry.GPSStatus, culture);

                line += string.Format("{0},{1},{2},", latitude, longitude, logEntry.NumberOfGPSSatellites);

                string pointOfInterest = GetPointOfInterestString(logEntry.PointOfInterest);

                line += string.Format("{0},", pointOfInterest);

                object triggerRelease = GetTriggerReleaseString(logEntry.TriggerRelease);

                string calibrationTest = "---";
                // Same baseline rule as the health check column, measured against the first
                // entry's calibration test status.
                if (!calibrationTestHasStarted)
                {
                    if (logEntry.CalibrationTest != firstCalibrationTestStatus)
                    {
                        calibrationTestHasStarted = true;
                    }
                }

                calibrationTest = GetCalibrationTestStringForSession(logEntry.CalibrationTest, calibrationTestHasStarted);

                object comms = GetBluetoothCommsString(logEntry.BluetoothCommunicationMode);

                // The last field has no trailing comma, which gives exactly the 22 fields the
                // reader requires of a row.
                line += string.Format("{0},{1},{2}", triggerRelease, calibrationTest, comms);

                fileWriter.WriteLine(line);
            }
        }

        /// <summary>
        /// Current is written only for line-mode entries whose depth status is OK, formatted with
        /// the given culture. Sonde entries and any non-OK depth give "---".
        /// </summary>
        public string GetCurrentString(DepthDetectionTypeMode mode, DepthStatus depthStatus, float current, CultureInfo culture)
        {
            string aString = "---";
            if ((mode == DepthDetectionTypeMode.LINE) && (depthStatus == DepthStatus.OK))
            {
                aString = current.ToString(culture);
            }
            return aString;
        }

        /// <summary>
        /// Writes the twenty-one labelled lines in exactly the order ExtractLogFileData checks
        /// them, then the column title line, so labels here and in the reader must change together.
        /// No sep= line is written. Transfer date and time come from the local clock at the moment
        /// of writing, not from the session.
        /// </summary>
        private static void CreateHeader(SessionID session, System.IO.StreamWriter fileWriter, CultureInfo culture)
        {
            fileWriter.WriteLine("Transferred By,Unknown");

            fileWriter.WriteLine(string.Format("Transfer Date,{0}", DateTime.Now.ToString("dd/MM/yyyy")));
            fileWriter.WriteLine(string.Format("Transfer Time,{0}", DateTime.Now.ToString("HH:mm:ss")));

            DateTime dateTime = UnixTime.convertFromUnix(session.UTCDateAndTime);
            fileWriter.WriteLine(string.Format("UTC Date,{0}", dateTime.Date.ToString("dd/MM/yyyy")));
            fileWriter.WriteLine(string.Format("UTC Time,{0}", dateTime.ToString("HH:mm:ss")));

            // Writes the zone's label from session.UTCTimeZones, not the index or the offset in
            // seconds.
            fileWriter.WriteLine(string.Format("UTC Time Offset,{0}", session.UTCTimeZones[session.UTCTimeZone]));

            dateTime = UnixTime.convertFromUnix(session.SessionDateAndTime);
            fileWriter.WriteLine(string.Format("Session Date,{0}", dateTime.Date.ToString("dd/MM/yyyy")));
            fileWriter.WriteLine(string.Format("Session Time,{0}", dateTime.ToString("HH:mm:ss")));

            fileWriter.WriteLine(string.Format("File Length,{0}", session.FileLength));

            // The session's char arrays become strings with their trailing '\0' characters
            // removed, so unused space in an array does not reach the file.
            fileWriter.WriteLine(string.Format("Model,{0}", new string(session.Model).TrimEnd('\0')));
            fileWriter.WriteLine(string.Format("Serial No,{0}", new string(session.SerialNumber).TrimEnd('\0')));
            fileWriter.WriteLine(string.Format("Firmware Ver,{0}", new string(session.FirmwareVersion).TrimEnd('\0')));

            dateTime = UnixTime.convertFromUnix(session.CalibrationDue);
            // Cal Due is the only header date written with the culture's short date pattern. The
            // other header dates use a day/month/year pattern.
            fileWriter.WriteLine(string.Format("Cal Due,{0}", dateTime.Date.ToString("d", culture)));
            var maintScheduler = (session.MaintenanceScheduler == Csv.Enumerations.MaintenanceScheduler.ON) ? "On" : "Off";
            fileWriter.WriteLine(string.Format("Maintenance scheduler,{0}", maintScheduler));

            fileWriter.WriteLine(string.Format("Company Name,{0}", new string(session.CompanyName).TrimEnd('\0')));
            fileWriter.WriteLine(string.Format("Company Telephone,{0}", new string(session.CompanyTelephone).TrimEnd('\0')));
            fileWriter.WriteLine(string.Format("email,{0}", new string(session.Email).TrimEnd('\0')));
            fileWriter.WriteLine(string.Format("Web,{0}", new string(session.CompanyWebAddress).TrimEnd('\0')));
            fileWriter.WriteLine(string.Format("User ID,{0}", new string(session.UserName).TrimEnd('\0')));
            fileWriter.WriteLine(string.Format("User Tel,{0}", new string(session.UserTelephone).TrimEnd('\0')));
            fileWriter.WriteLine(string.Format("Notes,{0}", new string(session.Notes).TrimEnd('\0')));

            // The reader skips this line without checking it. The 22 titles follow the field order
            // that CreateLogEntries writes.
            fileWriter.WriteLine("Offset Time,Date,Health Check,Battery(%),Fault Code,Hazard,Swing,Mode,Locate Scale,Numeric signal,Overload Protetcion,Depth,Current,Unit,Line/Sonde,Latitude,Longitude,GPS Satellites,Point of Interest,Trigger release,Cal test,Comm");
        }

        /// <summary>
        /// Returns the marker as an object holding a string. An enum value outside the five cases
        /// gives an empty string.
        /// </summary>
        public object GetBluetoothCommsString(Csv.Enumerations.BluetoothCommunicationMode bluetoothCommunicationMode)
        {
            string description = string.Empty;

            switch (bluetoothCommunicationMode)
            {
                case Csv.Enumerations.BluetoothCommunicationMode.BT_STREAM_OFF:
                    description = "-X-";
                    break;
                case Csv.Enumerations.BluetoothCommunicationMode.BT_STANDARD:
                    description = "DD";
                    break;
                case Csv.Enumerations.BluetoothCommunicationMode.BT_STREAM_BT1:
                    description = "BT1";
                    break;
                case Csv.Enumerations.BluetoothCommunicationMode.BT_STREAM_BT2:
                    description = "BT2";
                    break;
                case Csv.Enumerations.BluetoothCommunicationMode.BT_CUSTOM:
                    description = "User";
                    break;
            }

            return description;
        }

        /// <summary>
        /// Reverses GetBluetoothCommsString. "-X-" and any unrecognised text both give
        /// BT_STREAM_OFF.
        /// </summary>
        private Csv.Enumerations.BluetoothCommunicationMode GetBluetoothCommunicationModeFromString(string bluetoothCommunicationModeString)
        {
            var bluetoothCommunicationMode = Csv.Enumerations.BluetoothCommunicationMode.BT_STREAM_OFF;
            switch (bluetoothCommunicationModeString)
            {
                case "DD":
                    bluetoothCommunicationMode = Csv.Enumerations.BluetoothCommunicationMode.BT_STANDARD;
                    break;
                case "BT1":
                    bluetoothCommunicationMode = Csv.Enumerations.BluetoothCommunicationMode.BT_STREAM_BT1;
                    break;
                case "BT2":
                    bluetoothCommunicationMode = Csv.Enumerations.BluetoothCommunicationMode.BT_STREAM_BT2;
                    break;
                case "User":
                    bluetoothCommunicationMode = Csv.Enumerations.BluetoothCommunicationMode.BT_CUSTOM;
                    break;
                case "-X-":
                    break;
            }

            return bluetoothCommunicationMode;
        }

        /// <summary>
        /// Shows "---" until the caller's flag reports that the status has differed from the first
        /// entry's; after that it shows the real status text.
        /// </summary>
        public string GetCalibrationTestStringForSession(Csv.Enumerations.CalibrationTestStatus status, Boolean statusHasChanged)
        {
            string description = "---";

            if (statusHasChanged)
            {
                description = GetCalibrationTestString(status);
            }

            return description;
        }

        /// <summary>
        /// TEST_NOT_PERFORMED and an enum value outside the listed cases differ: the first writes
        /// "---", the second an empty string.
        /// </summary>
        public string GetCalibrationTestString(Csv.Enumerations.CalibrationTestStatus calibrationTest)
        {
            string description = string.Empty;

            switch (calibrationTest)
            {
                case Csv.Enumerations.CalibrationTestStatus.TEST_NOT_PERFORMED:
                    description = "---";
                    break;
                case Csv.Enumerations.CalibrationTestStatus.TEST_IN_PROGRESS:
                    description = "Yes/";
                    break;
                case Csv.Enumerations.CalibrationTestStatus.TEST_PASSED:
                    description = "Yes/Pass";
                    break;
                case Csv.Enumerations.CalibrationTestStatus.TEST_FAILED:
                    description = "Yes/ERR";
                    break;
                case Csv.Enumerations.CalibrationTestStatus.TEST_CANNOT_CONTINUE:
                    description = "Yes/Halt";
                    break;
            }

            return description;
        }

        /// <summary>
        /// Unknown text gives TEST_NOT_PERFORMED, just like "---". The markers are the same ones
        /// the health check reader uses.
        /// </summary>
        private Csv.Enumerations.CalibrationTestStatus GetCalibrationTestFromString(string calibrationTestString)
        {
            var calibrationTest = Csv.Enumerations.CalibrationTestStatus.TEST_NOT_PERFORMED;
            switch (calibrationTestString)
            {
                case "Yes/":
                    calibrationTest = Csv.Enumerations.CalibrationTestStatus.TEST_IN_PROGRESS;
                    break;
                case "Yes/Pass":
                    calibrationTest = Csv.Enumerations.CalibrationTestStatus.TEST_PASSED;
                    break;
                case "Yes/ERR":
                    calibrationTest = Csv.Enumerations.CalibrationTestStatus.TEST_FAILED;
                    break;
                case "Yes/Halt":
                    calibrationTest = Csv.Enumerations.CalibrationTestStatus.TEST_CANNOT_CONTINUE;
                    break;
                case "---":
                    break;
            }

            return calibrationTest;
        }

        /// <summary>
        /// OFF writes "---" and ON writes "-X-". The reader maps everything except "---" back to
        /// ON.
        /// </summary>
        public object GetTriggerReleaseString(Csv.Enumerations.TriggerReleaseStatus triggerRelease)
        {
            string description = string.Empty;

            switch (triggerRelease)
            {
                case Csv.Enumerations.TriggerReleaseStatus.OFF:
                    description = "---";
                    break;
                case Csv.Enumerations.TriggerReleaseStatus.ON:
                    description = "-X-";
                    break;
            }

            return description;
        }

        /// <summary>
        /// Negative values write "-X-", zero writes "---", and positive values write the number.
        /// Example: -3 gives "-X-", 0 gives "---", 7 gives "7".
        /// </summary>
        public string GetPointOfInterestString(SByte pointOfInterest)
        {
            string aString = string.Empty;

            if (pointOfInterest < 0)
            {
                aString = "-X-";
            }
            else if (pointOfInterest == 0)
            {
                aString = "---";
            }
            else
            {
                aString = pointOfInterest.ToString();
            }
            return aString;
        }

        /// <summary>
        /// Text that is neither marker and does not parse as SByte becomes -1, which writes back as
        /// "-X-". For example "200" is above 127 and fails.
        /// </summary>
        private SByte GetPointOfInterestFomString(string pointOfInterestString)
        {
            SByte pointOfInterest = 0;
            switch (pointOfInterestString)
            {
                case "-X-":
                    pointOfInterest = -1;
                    break;
                case "---":
                    pointOfInterest = 0;
                    break;
                default:
                    if (!SByte.TryParse(pointOfInterestString, out pointOfInterest))
                    {
                        pointOfInterest = -1;
                    }
                    break;
            }

            return pointOfInterest;
        }

        /// <summary>
        /// The status decides the output, and the coordinate appears only when it is AVAILABLE,
        /// formatted with the given culture. A status outside the three cases gives an empty
        /// string.
        /// </summary>
        public string GetPositionString(double position, GPSStatus gpsStatus, CultureInfo culture)
        {
            string description = string.Empty;

            switch (gpsStatus)
            {
                case GPSStatus.NOT_AVAILABLE:
                    description = "---";
                    break;
                case GPSStatus.FAULT_DETECTED:
                    description = "-X-";
                    break;
                case GPSStatus.AVAILABLE:
                    description = position.ToString(culture);
                    break;
            }

            return description;
        }

        /// <summary>
        /// Writes "L" or "S" only when the depth status is OK. Otherwise it writes "---", which the
        /// reader turns into SONDE.
        /// </summary>
        public string GetDepthDetectionTypeString(DepthStatus depthStatus, DepthDetectionTypeMode depthDetectionTypeMode)
        {
            string aString = "---";
            if (depthStatus == DepthStatus.OK)
            {
                switch (depthDetectionTypeMode)
                {
                    case DepthDetectionTypeMode.LINE:
                        aString = "L";
                        break;
                    case DepthDetectionTypeMode.SONDE:
                        aString = "S";
                        break;
                }
            }

            return aString;
        }

        /// <summary>
        /// Writes "I" or "M" only when the depth status is OK. Otherwise it writes "---", which the
        /// reader turns into IMPERIAL.
        /// </summary>
        public string GetUnitString(DepthStatus depthStatus, DefaultUnits unit)
        {
            string aString = "---";
            if (depthStatus == DepthStatus.OK)
            {
                switch (unit)
                {
                    case DefaultUnits.IMPERIAL:
                        aString = "I";
                        break;
                    case DefaultUnits.METRIC:
                        aString = "M";
                        break;
                }
            }

            return aString;
        }

        /// <summary>
        /// Each non-OK status writes a fixed marker that GetDepthFromString recognises. A status
        /// outside these cases writes an empty field, which then fails float.Parse on reading.
        /// </summary>
        public string GetDepthString(DepthStatus depthStatus, float depth, CultureInfo culture)
        {
            string aString = string.Empty;

            switch (depthStatus)
            {
                case DepthStatus.OK:
                    aString = depth.ToString(culture);
                    break;
                case DepthStatus.NOT_RECORDED:
                    aString = "---";
                    break;
                case DepthStatus.LESS_THAN_MINIMUM_DEPTH:
                    aString = "< depth";
                    break;
                case DepthStatus.GREATER_THAN_MAXIMUM_DEPTH:
                    aString = "> depth";
                    break;
                case DepthStatus.SIGNAL_TOO_LOW:
                    aString = "low";
                    break;
                case DepthStatus.SIGNAL_TOO_HIGH:
                    aString = "high";
                    break;
            }

            return aString;
        }

        /// <summary>
        /// Depth is reset to 0 first, so every marker ends with a depth of 0. Any other text must
        /// pass float.Parse, which uses the thread's current culture. A FormatException propagates
        /// to the row loop and fails the whole read.
        /// </summary>
        private void GetDepthFromString(string depthString, ref float depth, ref DepthStatus status)
        {
            depth = 0.0f;
            switch (depthString)
            {
                case "---":
                    status = DepthStatus.NOT_RECORDED;
                    break;
                case "< depth":
                    status = DepthStatus.LESS_THAN_MINIMUM_DEPTH;
                    break;
                case "> depth":
                    status = DepthStatus.GREATER_THAN_MAXIMUM_DEPTH;
                    break;
                case "low":
                    status = DepthStatus.SIGNAL_TOO_LOW;
                    break;
                case "high":
                    status = DepthStatus.SIGNAL_TOO_HIGH;
                    break;
                default:
                    depth = float.Parse(depthString);
                    status = DepthStatus.OK;
                    break;
            }

        }

        /// <summary>
        /// Accepts the same markers as the depth field and leaves current at 0 for them. The writer
        /// emits only "---" or a number in this column.
        /// </summary>
        private void GetCurrentFromString(string currentString, ref float current)
        {
            current = 0.0f;
            switch (currentString)
            {
                case "---":
                case "< depth":
                case "> depth":
                case "low":
                case "high":
                    break;
                default:
                    current = float.Parse(currentString);
                    break;
            }
        }

        /// <summary>
        /// OFF writes "---" and ON writes "Yes". A value outside these two writes an empty field.
        /// </summary>
        public string GetOverloadProtectionString(OverloadProtectionStatus overloadProtection)
        {
            string description = string.Empty;

            switch (overloadProtection)
            {
                case OverloadProtectionStatus.OFF:
                    description = "---";
                    break;
                case OverloadProtectionStatus.ON:
                    description = "Yes";
                    break;
            }

            return description;
        }

        /// <summary>
        /// Only the exact text "Yes" means ON. "---" and anything else read as OFF.
        /// </summary>
        private OverloadProtectionStatus GetOverloadProtectionStatus(string overloadProtectionString)
        {
            var overloadProtection = OverloadProtectionStatus.OFF;
            if (overloadProtectionString == "Yes")
            {
                overloadProtection = OverloadProtectionStatus.ON;
            }

            return overloadProtection;
        }

        //Determine Mode & Frequency
        public string GetDetectionMode(DetectionMode detectionMode, DetectionFrequency detectionFrequency)
        {
            // The mode chooses the prefix and the frequency the suffix. POWER and RADIO ignore the
            // frequency. A pair not listed below, such as SONDE with ONE_THREE_ONE_KILOHERTZ,
            // yields an empty string.
            string description = string.Empty;

            if (detectionMode == DetectionMode.POWER)
            {
                description = "Power";
            }
            else if (detectionMode == DetectionMode.RADIO)
            {
                description = "Radio";
            }
            else if (detectionMode == DetectionMode.PASSIVE_AUTO)
            {
                switch (detectionFrequency)
                {
                    case DetectionFrequency.NO_DETECTION:
                        description = "A0";
                        break;
                    case DetectionFrequency.POWER:
                        description = "AP";
                        break;
                    case DetectionFrequency.RADIO:
                        description = "AR";
                        break;
                }
            }
            else if (detectionMode == DetectionMode.TX_AUTO)
            {
                switch (detectionFrequency)
                {
                    case DetectionFrequency.NO_DETECTION:
                        description = "TX0";
                        break;
                    case DetectionFrequency.FIVE_ONE_TWO_HERTZ:
                        description = "a512Hz";
                        break;
                    case DetectionFrequency.SIX_FOUR_ZERO_HERTZ:
                        description = "a640Hz";
                        break;
                    case DetectionFrequency.EIGHT_KILOHERTZ:
                        description = "a8kHz";
                        break;
                    case DetectionFrequency.THIRTY_THREE_KILOHERTZ:
                        description = "a33kHz";
                        break;
                    case DetectionFrequency.ONE_THREE_ONE_KILOHERTZ:
                        description = "a131kHz";
                        break;
                    case DetectionFrequency.COMBINED_THIRTY_THREE_KILOHERTZ_STRONGEST:
                        description = "a33kHz-131kHz";
                        break;
                    case DetectionFrequency.COMBINED_ONE_THREE_ONE_KILOHERTZ_STRONGEST:
                        description = "a131kHz-33kHz";
                        break;
                }
            }
            else if (detectionMode == DetectionMode.TX_MANUAL)
            {
                switch (detectionFrequency)
                {
                    case DetectionFrequency.FIVE_ONE_TWO_HERTZ:
                        description = "TX512Hz";
                        break;
                    case DetectionFrequency.SIX_FOUR_ZERO_HERTZ:
                        description = "TX640Hz";
                        break;
                    case DetectionFrequency.EIGHT_KILOHERTZ:
                        description = "TX8kHz";
                        break;
                    case DetectionFrequency.THIRTY_THREE_KILOHERTZ:
                        description = "TX33kHz";
                        break;
                    case DetectionFrequency.ONE_THREE_ONE_KILOHERTZ:
                        description = "TX131kHz";
                        break;
                }
            }
            else if (detectionMode == DetectionMode.SONDE)
            {
                switch (detectionFrequency)
                {
                    case DetectionFrequency.FIVE_ONE_TWO_HERTZ:
                        description = "S512";
                        break;
                    case DetectionFrequency.SIX_FOUR_ZERO_HERTZ:
                        description = "S640";
                        break;
                    case DetectionFrequency.EIGHT_KILOHERTZ:
                        description = "S8k";
                        break;
                    case DetectionFrequency.THIRTY_THREE_KILOHERTZ:
                        description = "S33k";
                        break;
                }
            }

            return description;
        }

        /// <summary>
        /// Reverses GetDetectionMode for every non-empty string that method can produce. Unknown
        /// text leaves both ref values as passed in, and "Power" or "Radio" change only the mode.
        /// </summary>
        private void GetDetectionModeAndFrequency(ref DetectionMode mode, ref DetectionFrequency frequency, string detectionString)
        {
            switch (detectionString)
            {
                case "Power":
                    mode = DetectionMode.POWER;
                    break;
                case "Radio":
                    mode = DetectionMode.RADIO;
                    break;
                case "A0":
                    mode = DetectionMode.PASSIVE_AUTO;
                    frequency = DetectionFrequency.NO_DETECTION;
                    break;
                case "AP":
                    mode = DetectionMode.PASSIVE_AUTO;
                    frequency = DetectionFrequency.POWER;
                    break;
                case "AR":
                    mode = DetectionMode.PASSIVE_AUTO;
                    frequency = DetectionFrequency.RADIO;
                    break;
                case "TX0":
                    mode = DetectionMode.TX_AUTO;
                    frequency = DetectionFrequency.NO_DETECTION;
                    break;
                case "a512Hz":
                    mode = DetectionMode.TX_AUTO;
                    frequency = DetectionFrequency.FIVE_ONE_TWO_HERTZ;
                    break;
                case "a640Hz":
                    mode = DetectionMode.TX_AUTO;
                    frequency = DetectionFrequency.SIX_FOUR_ZERO_HERTZ;
                    break;
                case "a8kHz":
                    mode = DetectionMode.TX_AUTO;
                    frequency = DetectionFrequency.EIGHT_KILOHERTZ;
                    break;
                case "a33kHz":
                    mode = DetectionMode.TX_AUTO;
                    frequency = DetectionFrequency.THIRTY_THREE_KILOHERTZ;
                    break;
                case "a131kHz":
                    mode = DetectionMode.TX_AUTO;
                    frequency = DetectionFrequency.ONE_THREE_ONE_KILOHERTZ;
                    break;
                case "a33kHz-131kHz":
                    mode = DetectionMode.TX_AUTO;
                    frequency = DetectionFrequency.COMBINED_THIRTY_THREE_KILOHERTZ_STRONGEST;
                    break;
                case "a131kHz-33kHz":
                    mode = DetectionMode.TX_AUTO;
                    frequency = DetectionFrequency.COMBINED_ONE_THREE_ONE_KILOHERTZ_STRONGEST;
                    break;
                case "TX512Hz":
                    mode = DetectionMode.TX_MANUAL;
                    frequency = DetectionFrequency.FIVE_ONE_TWO_HERTZ;
                    break;
                case "TX640Hz":
                    mode = DetectionMode.TX_MANUAL;
                    frequency = DetectionFrequency.SIX_FOUR_ZERO_HERTZ;
                    break;
                case "TX8kHz":
                    mode = DetectionMode.TX_MANUAL;
                    frequency = DetectionFrequency.EIGHT_KILOHERTZ;
                    break;
                case "TX33kHz":
                    mode = DetectionMode.TX_MANUAL;
                    frequency = DetectionFrequency.THIRTY_THREE_KILOHERTZ;
                    break;
                case "TX131kHz":
                    mode = DetectionMode.TX_MANUAL;
                    frequency = DetectionFrequency.ONE_THREE_ONE_KILOHERTZ;
                    break;
                case "S512":
                    mode = DetectionMode.SONDE;
                    frequency = DetectionFrequency.FIVE_ONE_TWO_HERTZ;
                    break;
                case "S640":
                    mode = DetectionMode.SONDE;
                    frequency = DetectionFrequency.SIX_FOUR_ZERO_HERTZ;
                    break;
                case "S8k":
                    mode = DetectionMode.SONDE;
                    frequency = DetectionFrequency.EIGHT_KILOHERTZ;
                    break;
                case "S33k":
                    mode = DetectionMode.SONDE;
                    frequency = DetectionFrequency.THIRTY_THREE_KILOHERTZ;
                    break;
            }
        }

        /// <summary>
        /// SWING_ALERT_OFF and any value not listed both write "-X-".
        /// </summary>
        public string GetSwingAlertString(SwingAlertStatus swingAlert)
        {
            string description = string.Empty;

            switch (swingAlert)
            {
                case SwingAlertStatus.SWING_ALERT_ON_ALARM_OFF:
                    description = "---";
                    break;
                case SwingAlertStatus.SWING_ALERT_ON_ALARM_ON:
                    description = "Yes";
                    break;
                case SwingAlertStatus.SWING_ALERT_OFF:
                default:
                    description = "-X-";
                    break;
            }

            return description;
        }

        /// <summary>
        /// Unknown text gives SWING_ALERT_ON_ALARM_OFF, the same as "---".
        /// </summary>
        private SwingAlertStatus GetSwingAlertStatus(string swingAlertString)
        {
            var swingAlert = SwingAlertStatus.SWING_ALERT_ON_ALARM_OFF;

            switch (swingAlertString)
            {
                case "Yes":
                    swingAlert = SwingAlertStatus.SWING_ALERT_ON_ALARM_ON;
                    break;
                case "-X-":
                    swingAlert = SwingAlertStatus.SWING_ALERT_OFF;
                    break;
                case "---":
                    break;
            }

            return swingAlert;
        }

        /// <summary>
        /// The two alarm levels write "&lt;0.3" and "&lt;0.5". A value outside the four cases
        /// writes an empty field.
        /// </summary>
        public string GetHazardString(HazardStatus hazard)
        {
            string description = string.Empty;

            switch (hazard)
            {
                case HazardStatus.HAZARD_ZONE_OFF:
                    description = "-X-";
                    break;
                case HazardStatus.HAZARD_ZONE_ON_ALARM_OFF:
                    description = "---";
                    break;
                case HazardStatus.HAZARD_ZONE_ZERO_POINT_THREE_ALARM_ON:
                    description = "<0.3";
                    break;
                case HazardStatus.HAZARD_ZONE_ZERO_POINT_FIVE_ALARM_ON:
                    description = "<0.5";
                    break;
            }

            return description;
        }

        /// <summary>
        /// Unknown text, including an empty field, gives HAZARD_ZONE_ON_ALARM_OFF, the same as
        /// "---".
        /// </summary>
        private HazardStatus GetHazardStatus(string hazardString)
        {
            var hazard = HazardStatus.HAZARD_ZONE_ON_ALARM_OFF;
            switch (hazardString)
            {
                case "-X-":
                    hazard = HazardStatus.HAZARD_ZONE_OFF;
                    break;
                case "<0.3":
                    hazard = HazardStatus.HAZARD_ZONE_ZERO_POINT_THREE_ALARM_ON;
                    break;
                case "<0.5":
                    hazard = HazardStatus.HAZARD_ZONE_ZERO_POINT_FIVE_ALARM_ON;
                    break;
                case "---":
                    break;
            }

            return hazard;
        }


        /// <summary>
        /// Writes the three characters only when the array has exactly three and none of them is
        /// the null character; otherwise it writes "---". Example: {'0','4','2'} gives "042", while
        /// an array with '\0' in any slot gives "---".
        /// </summary>
        public string GetFaultCodeString(char[] faultCode)
        {
            string aString = "---";

            if (faultCode.Length == 3)
            {
                if ((faultCode[0] != 0) && (faultCode[1] != 0) && (faultCode[2] != 0))
                {
                    aString = new string(faultCode);
                }
            }

            return aString;
        }

        /// <summary>
        /// Starts from '-','-','-' and replaces it only with a three-character string that
        /// int.TryParse accepts. "042" is kept, while "E42" or "42" leave "---", which
        /// GetFaultCodeString writes back unchanged.
        /// </summary>
        private char[] GetFaultCodeStatus(String faultCodeString)
        {
            char[] faultCode = new char[3];

            "---".ToCharArray().CopyTo(faultCode, 0);

            int code = 0;

            if ((faultCodeString.Length == 3) && (int.TryParse(faultCodeString, out code)))
            {
                faultCodeString.ToCharArray().CopyTo(faultCode, 0);
            }

            return faultCode;
        }

        /// <summary>
        /// Shows "---" until the caller's flag reports that the health check status has differed
        /// from the first entry's.
        /// </summary>
        public string GetHealthCheckStringForSession(HealthCheckStatus healthCheck, Boolean statusHasChanged)
        {
            string description = "---";

            if (statusHasChanged)
            {
                description = GetHealthCheckString(healthCheck);
            }

            return description;
        }

        /// <summary>
        /// TEST_NOT_PERFORMED and any value not listed both write "---". The other markers match
        /// the calibration test column.
        /// </summary>
        public string GetHealthCheckString(HealthCheckStatus healthCheck)
        {
            string description = string.Empty;

            switch (healthCheck)
            {
                case HealthCheckStatus.TEST_CANNOT_CONTINUE:
                    description = "Yes/Halt";
                    break;
                case HealthCheckStatus.TEST_FAILED:
                    description = "Yes/ERR";
                    break;
                case HealthCheckStatus.TEST_IN_PROGRESS:
                    description = "Yes/";
                    break;
                case HealthCheckStatus.TEST_PASSED:
                    description = "Yes/Pass";
                    break;
                case HealthCheckStatus.TEST_NOT_PERFORMED:
                default:
                    description = "---";
                    break;
            }

            return description;
        }

        /// <summary>
        /// Unknown text gives TEST_NOT_PERFORMED, so a row with an unexpected health check marker
        /// is still read.
        /// </summary>
        private HealthCheckStatus GetHealthCheckStatus(string healthCheckString)
        {
            var healthCheck = HealthCheckStatus.TEST_NOT_PERFORMED;
            switch (healthCheckString)
            {
                case "Yes/Halt":
                    healthCheck = HealthCheckStatus.TEST_CANNOT_CONTINUE;
                    break;
                case "Yes/ERR":
                    healthCheck = HealthCheckStatus.TEST_FAILED;
                    break;
                case "Yes/":
                    healthCheck = HealthCheckStatus.TEST_IN_PROGRESS;
                    break;
                case "Yes/Pass":
                    healthCheck = HealthCheckStatus.TEST_PASSED;
                    break;
                case "---":
                    break;
            }

            return healthCheck;
        }

        /// <summary>
        /// Parses with the thread's current culture and returns 0.0 for text that does not parse.
        /// </summary>
        private double GetGPSLatitudeFromString(string latitudeString)
        {
            double latitude;
            if (!double.TryParse(latitudeString, out latitude))
            {
                latitude = 0.0;
            }

            return latitude;
        }

        /// <summary>
        /// Sets the status as well as the coordinate, and also returns the coordinate. Any text
        /// other than the two markers counts as AVAILABLE even when double.TryParse fails, which
        /// leaves the coordinate at 0.0. The parse uses the thread's current culture.
        /// </summary>
        private double GetGPSCoordinateFromString(string coordinateString, ref double gpsCoordinate, ref GPSStatus status)
        {
            gpsCoordinate = 0.0;

            switch (coordinateString)
            {
                case "---":
                    status = GPSStatus.NOT_AVAILABLE;
                    break;
                case "-X-":
                    status = GPSStatus.FAULT_DETECTED;
                    break;
                default:
                    status = GPSStatus.AVAILABLE;
                    if (!double.TryParse(coordinateString, out gpsCoordinate))
                    {
                        gpsCoordinate = 0.0;
                    }
                    break;
            }

            return gpsCoordinate;
        }

    }
}
