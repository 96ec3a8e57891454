/*
 * Exports the logged records of one activity to a delimited text file laid out by a user-chosen
 * format of header fields and body fields. WriteCustomCsvFile picks one of two writers by the
 * model name. Each writer opens the file and writes a "sep=" line with the culture's list
 * separator, then header lines taken from the first data row, then one heading row, then one line
 * per log record. The header and body writers switch on each field's Name, read the matching
 * database column, and format dates with the culture's patterns. Any exception is swallowed and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

using CalbeRel.Locators.I2.Csv;
using Selmedex.Csv;
using CalbeRel.Locators.I2.Csv.Enumerations;
using CalbeRel.LocatorUtils;

namespace Selmedex.CsvExporting
{
    /// <summary>
    /// This class handles exporting CSV files with custom layouts
    /// </summary>
    public class CsvExport
    {
        public CsvExport()
        {
          // Starts empty so callers can add offsets without first checking for null.
          UTCTimeZoneOffsetsInSeconds = new List<int>();
        }

      #region Properties

         public List<int> UTCTimeZoneOffsetsInSeconds { get; set; }
      
        #endregion
        /// <summary>
        /// This function gets the information needed from the databse and writes the custom CSV file in the desired format
        /// </summary>
        /// <param name="fileName">The full file name to save the custom CSV file to</param>
        /// <param name="activityId">The activity ID to extract data from in the database</param>
        /// <param name="format">The custom format to use</param>
        /// <param name="culture">The culture to localize the CSV file to</param>
        public static bool WriteCustomCsvFile(string fileName, long activityId, CustomCsvFormat format, CultureInfo culture)
        {
            // A missing activity, an empty log table, a parse or cast failure on any cell, or an
            // IO error all end here and return false; a file already created stays on disk with
            // whatever was written before the failure.
            try
            {
                // If the model name came back null, Contains would throw and the method would
                // return false.
                string modelName = DataInterface.GetModelName(activityId);

                // determine locator type
                if (modelName.Contains("DD"))
                {
                    WriteDDCustomCsvFile(fileName, activityId, format, culture);
                }
                else
                {
                    // Every model name without "DD" takes this path, including unknown models.
                    WriteIseriesCustomCsvFile(fileName, activityId, format, culture);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private static void WriteDDCustomCsvFile(string fileName, long activityId, CustomCsvFormat format, CultureInfo culture)
        {
          // StreamWriter(string) creates the file or overwrites an existing one.
          using (StreamWriter sw = new StreamWriter(fileName))
          {
          // For example, this is "," for en-US and ";" for de-DE; the same separator is used for
          // every cell in the file.
          string listSeparator = culture.TextInfo.ListSeparator;

          // tell excel what the delimiter is
          sw.WriteLine("sep=" + listSeparator);

          // Extract data needed
          DataTable logs = DataInterface.GetExportLogs(activityId);
          // Throws when the activity has no log rows, which fails the whole export; all header
          // values are read only from this row.
          DataRow firstRow = logs.Rows[0];

          // Write Csv File Header
          WriteDDFileHeader(format, sw, firstRow, culture);

          // write out the Log Entry headings
          WriteLogEntryHeadings(format, sw, culture);

          // Write out log entries
          WriteDDLogEntries(format, sw, logs, culture);

          // Close the file
          sw.Flush();
          sw.Close();
          }

        }

        /// <summary>
        /// Writes one line per log row and one cell per body field. Enum-valued columns hold
        /// integer text that is parsed and cast, then turned into display text by CsvManager. Each
        /// field is followed by the list separator, or by a line break after the last field.
        /// </summary>
        private static void WriteDDLogEntries(CustomCsvFormat format, StreamWriter sw, DataTable logs, CultureInfo culture)
        {
          // Supplies the display text for each status value and the table of time zone offsets
          // used below.
          CsvManager lcm = new CsvManager();
          // Once set to true, this flag stays true for every later row, because nothing resets it.
          bool printUpdate = false;
          // Baseline for the change check below. It is taken from the first row and never updated,
          // so each row is compared against the first row's status.
          HealthCheckStatus prevHealthCheckStatus = (HealthCheckStatus)int.Parse(logs.Rows[0]["HealthCheck"].ToString());
          bool printCalUpdate = false;
          CalibrationTestStatus prevCalibrationTestStatus = (CalibrationTestStatus)int.Parse((logs.Rows[0]["CalibrationTest"].ToString()));
          DateTime lTime;


          foreach (DataRow record in logs.Rows)
          {

            for (int i = 0; i < format.BodyFields.Count; i++)
            {
              // This is recomputed for every field of the same record, and gives the same value
              // each time.
              lTime = Convert.ToDateTime(record["LogDate"]);
              //set datetime kind as utc so PST/EST is not added
              lTime = DateTime.SpecifyKind(lTime, DateTimeKind.Utc);
              // UTCTimeZone is an index into CsvManager's offset list; an index outside the list
              // throws and fails the export. For example, if the entry at that index were -18000,
              // a LogDate of 10:00:00 would be written as 05:00:00.
              int offsetIndex = int.Parse(record["UTCTimeZone"].ToString());
              lTime = lTime.AddSeconds(lcm.UTCTimeZoneOffsetsInSeconds[offsetIndex]);
              
              
              // Names not listed here fall to default and write an empty cell, so each body field
              // still gets exactly one cell.
              switch (format.BodyFields[i].Name)
              {
                case "OffsetTime": 
                  // LongTimePattern includes seconds, for example "h:mm:ss tt" in en-US.
                  sw.Write(lTime.ToString(culture.DateTimeFormat.LongTimePattern));
                  break;
                case "Date":
                  sw.Write(lTime.ToString(culture.DateTimeFormat.ShortDatePattern));
                  break;
                case "HealthCheck":
                  {

                    // The row's status is compared with the first row's status; the result, and
                    // the flag left over from earlier rows, decide what
                    // GetHealthCheckStringForSession is told.
                    HealthCheckStatus updatedHCStatus = (HealthCheckStatus)int.Parse(record["HealthCheck"].ToString());
                    if (updatedHCStatus != prevHealthCheckStatus)
                      printUpdate=true;
    
                    sw.Write(lcm.GetHealthCheckStringForSession((HealthCheckStatus)int.Parse(record["HealthCheck"].ToString()), printUpdate));
                    break;
                  }
                case "Battery":
                  // Parsing through int means a non-integer or empty cell throws and aborts the
                  // export.
                  sw.Write(int.Parse(record["Battery"].ToString()));
                  break;
                case "FaultCode":
                  // The fault code text is passed in as its characters.
                  sw.Write(lcm.GetFaultCodeString(record["FaultCode"].ToString().ToCharArray()));
                  break;
                case "Hazard":
                  sw.Write(lcm.GetHazardString((HazardStatus)int.Parse(record["Hazard"].ToString())));
                  break;
                case "SwingAlert":
                  sw.Write(lcm.GetSwingAlertString((SwingAlertStatus)int.Parse(record["SwingAlert"].ToString())));
                  break;
                case "DetectionMode":
                  // Two columns, mode and frequency, are combined into one cell.
                  sw.Write(lcm.GetDetectionMode((DetectionMode)int.Parse(record["DetectionMode"].ToString()), (DetectionFrequency)int.Parse(record["DetectionFrequency"].ToString())));
                  break;
                case "LocatorScale":
                  sw.Write(int.Parse(record["LocatorScale"].ToString()));
                  break;
                case "NumericScale":
                  sw.Write(int.Parse(record["NumericScale"].ToString()));
                  break;
                case "OverloadProtection":
                  sw.Write(lcm.GetOverloadProtectionString( (OverloadProtectionStatus)int.Parse(record["OverloadProtection"].ToString())));
                  break;
                case "Depth":
                  // float.Parse uses the thread's current culture, while the output text is
                  // formatted with the culture argument.
                  sw.Write(lcm.GetDepthString((DepthStatus)int.Parse(record["DepthStatus"].ToString()), float.Parse(record["Depth"].ToString()), culture)); 
                  break;
                case "Current":
                  // The current text also depends on the detection type and the depth status, not
                  // only on the value.
                  sw.Write(lcm.GetCurrentString((DepthDetectionTypeMode)int.Parse(record["DepthDetectionTypeMode"].ToString()), (DepthStatus)int.Parse(record["DepthStatus"].ToString()), float.Parse(record["Current"].ToString()), culture));
                  break;
                case "Unit":
                  sw.Write(lcm.GetUnitString((DepthStatus)int.Parse(record["DepthStatus"].ToString()), (DefaultUnits)int.Parse(record["Unit"].ToString())));
                  break;
                case "LineSonde":
                  sw.Write(lcm.GetDepthDetectionTypeString((DepthStatus)int.Parse(record["DepthStatus"].ToString()), (DepthDetectionTypeMode)int.Parse(record["DepthDetectionTypeMode"].ToString())));
                  break;
                case "Latitude":
                  // The GPS state comes from the Status column, and the same state is applied to
                  // both latitude and longitude.
                  sw.Write(lcm.GetPositionString(double.Parse(record["Latitude"].ToString()), (GPSStatus)int.Parse(record["Status"].ToString()), culture));

                  break;
                case "Longitude":
                  sw.Write(lcm.GetPositionString(double.Parse(record["Longitude"].ToString()), (GPSStatus)int.Parse(record["Status"].ToString()), culture));
                  break;
                case "NumberOfSatellites":
                  sw.Write(int.Parse(record["NumberOfSatellites"].ToString()));
                  break;
                case "PointOfInterest":
                  // sbyte.Parse accepts only -128 to 127; anything outside that range throws
                  // OverflowException.
                  sw.Write(lcm.GetPointOfInterestString(sbyte.Parse(record["PointOfInterest"].ToString())));
                  break;
                case "TriggerRelease":
                  sw.Write(lcm.GetTriggerReleaseString((TriggerReleaseStatus)int.Parse(record["TriggerRelease"].ToString())));
                  break;
                case "CalibrationTest":
                {

                    // Works the same way as the HealthCheck case, with its own baseline and its
                    // own flag, which never resets.
                    CalibrationTestStatus updatedCalTestStatus = (CalibrationTestStatus)int.Parse(record["CalibrationTest"].ToString());
                    if (updatedCalTestStatus != prevCalibrationTestStatus)
                      printCalUpdate = true;

                    sw.Write(lcm.GetCalibrationTestStringForSession((CalibrationTestStatus)int.Parse(record["CalibrationTest"].ToString()), printCalUpdate));
                    break;
                  }
                case "BluetoothCommunicationMode":
                  // The column read is BluetoothCommunicationsMode, which is spelled differently
                  // from the field name.
                  sw.Write(lcm.GetBluetoothCommsString((BluetoothCommunicationMode)int.Parse(record["BluetoothCommunicationsMode"].ToString())));
                  break;

                default:
                  sw.Write(string.Empty);
                  break;
              }

              // With three fields a, b and c in en-US this gives "a,b,c" and a line break; with no
              // body fields, nothing at all is written for any row.
              if (i == (format.BodyFields.Count - 1))
              {
                sw.WriteLine(string.Empty);
              }
              else
              {
                sw.Write(culture.TextInfo.ListSeparator);
              }
            }

          }
        }

      /// <summary>
      /// This function writes the Log entry headings for a custom CSV file
      /// </summary>
      /// <param name="format">The custom CSV format being used</param>
      /// <param name="culture">The culture of the CSV file</param>
        private static void WriteLogEntryHeadings(CustomCsvFormat format, StreamWriter sw, CultureInfo culture)
        {
            // Writes the heading row. Labels are written unquoted, so a label containing the list
            // separator spreads over extra columns.
            for (int i = 0; i < format.BodyFields.Count; i++)
            {
                // DateTime is expanded into two headings, matching the two cells that the I-series
                // body writer emits for this field.
                if (format.BodyFields[i].Name == "DateTime")
                {
                  sw.Write("Time" + culture.TextInfo.ListSeparator + "Date");
                
                }
                else
                {
                  sw.Write(format.BodyFields[i].Label);

                }
                if (i == (format.BodyFields.Count - 1))
                {
                    sw.WriteLine(string.Empty);
                }
                else
                {
                    sw.Write(culture.TextInfo.ListSeparator);
                }
            }
        }

      /// <summary>
      /// This function writes the file header of a custom CSV file
      /// </summary>
      /// <param name="format">The custom format being utilized</param>
      /// <param name="sw">The stream writer object being utilized</param>
      /// <param name="firstRow">The first row of data in the logs data</param>
      /// <param name="culture">The localization of the CSV file</param>
        private static void WriteDDFileHeader(CustomCsvFormat format, StreamWriter sw, DataRow firstRow, CultureInfo culture)
        {
            // Each header field becomes its own line in the form "Label<separator>value". Names
            // with no case write no line at all.
            string separator = culture.TextInfo.ListSeparator;
            
            foreach (CustomField field in format.HeaderFields)
            {
                switch (field.Name)
                {
                    case "TransferredBy":
                        // A DBNull value concatenates as an empty string, so a missing value
                        // leaves the value cell blank.
                        sw.WriteLine(field.Label + separator + firstRow["TransferredBy"]);
                        break;
                    case "TransferDate":
                        // Convert.ToDateTime throws on DBNull, so a missing date fails the whole
                        // export.
                        sw.WriteLine(field.Label + separator + Convert.ToDateTime(firstRow["TransferDateTime"]).ToString(culture.DateTimeFormat.ShortDatePattern));
                        break;
                    case "TransferTime":
                        sw.WriteLine(field.Label + separator + Convert.ToDateTime(firstRow["TransferDateTime"]).ToString(culture.DateTimeFormat.ShortTimePattern));
                        break;
                    case "UTCDate":
                        sw.WriteLine(field.Label + separator + Convert.ToDateTime(firstRow["LocatorDateTime"]).ToString(culture.DateTimeFormat.ShortDatePattern));
                        break;
                    case "UTCTime":
                        sw.WriteLine(field.Label + separator + Convert.ToDateTime(firstRow["LocatorDateTime"]).ToString(culture.DateTimeFormat.ShortTimePattern));
                        break;
                    case "UTCTimeOffset":
                      // SessionID's UTCTimeZones maps the stored zone index to display text; an
                      // index it lacks is written as "Unknown".
                      SessionID session = new SessionID();
                      string offset = "Unknown";
                      if (session.UTCTimeZones.ContainsKey(int.Parse(firstRow["UTCTimeZone"].ToString())))
                      {
                        offset = session.UTCTimeZones[int.Parse(firstRow["UTCTimeZone"].ToString())];
                      }
                        sw.WriteLine(field.Label + separator + offset);
                        break;
                    case "SessionDate":
                        sw.WriteLine(field.Label + separator + Convert.ToDateTime(firstRow["SessionDateTime"]).ToString(culture.DateTimeFormat.ShortDatePattern));
                        break;
                    case "SessionTime":
                        sw.WriteLine(field.Label + separator + Convert.ToDateTime(firstRow["SessionDateTime"]).ToString(culture.DateTimeFormat.ShortTimePattern));
                        break;
                    case "FileLength":
                        sw.WriteLine(field.Label + separator + firstRow["FileLength"]);
                        break;
                    case "Model":
                        sw.WriteLine(field.Label + separator + firstRow["Model"]);
                        break;
                    case "SerialNumber":
                        sw.WriteLine(field.Label + separator + firstRow["SerialNumber"]);
                        break;
                    case "FirmwareVersion":
                        sw.WriteLine(field.Label + separator + firstRow["FirmwareVer"]);
                        break;
                    case "CalibrationDueDate":
                        sw.WriteLine(field.Label + separator + Convert.ToDateTime(firstRow["CalibrationDue"]).ToString(culture.DateTimeFormat.ShortDatePattern));
                        break;
                    case "MaintenanceScheduler":
                        // Only the value 1 prints "On"; any other integer prints "Off".
                        sw.WriteLine(field.Label + separator + (int.Parse(firstRow["MaintenanceScheduler"].ToString()) == 1 ? "On" : "Off"));
                        break;
                    case "CompanyName":
                        sw.WriteLine(field.Label + separator + firstRow["CompanyName"]);
                        break;
                    case "CompanyTelephone":
                        sw.WriteLine(field.Label + separator + firstRow["CompanyTelephone"]);
                        break;
                    case "EmailAddress":
                        sw.WriteLine(field.Label + separator + firstRow["EmailAddress"]);
                        break;
                    case "WebAddress":
                        sw.WriteLine(field.Label + separator + firstRow["WebAddress"]);
                        break;
                    case "UserId":
                        sw.WriteLine(field.Label + separator + firstRow["UserID"]);
                        break;
                    case "UserTelephone":
                        sw.WriteLine(field.Label + separator + firstRow["UserTelephone"]);
                        break;
                    case "Notes":
                        sw.WriteLine(field.Label + separator + firstRow["Notes"]);
                        break;
                }
            }
        }

      /// <summary>
      /// writes an I series file using the custom csv format
      /// </summary>
        private static void WriteIseriesCustomCsvFile(string fileName, long activityId, CustomCsvFormat format, CultureInfo culture)
        {
          // Opens the file the same way as the DD writer, creating it or overwriting an existing
          // one.
          using (StreamWriter sw = new StreamWriter(fileName))
          {

          sw.WriteLine("sep=" + culture.TextInfo.ListSeparator);

          // Extract data needed
          DataTable logs = DataInterface.GetExportLogs(activityId);
          // Throws when there are no rows, which the caller reports as false.
          DataRow firstRow = logs.Rows[0];

          // Write Csv File Header
          WriteISeriesHeader(format, sw, firstRow, culture);

          // write out the Log Entry headings
          WriteLogEntryHeadings(format, sw, culture);

          // Write out log entries
          WriteISeriesLogEntries(format, sw, logs, culture);

          // Close the file
          sw.Flush();
          sw.Close();
          }
        }

        /// <summary>
        /// writes out the I series logs for a custom csv format
        /// </summary>
        private static void WriteISeriesLogEntries(CustomCsvFormat format, StreamWriter sw, DataTable logs, CultureInfo culture)
        {
            // This cached value is the same as the culture.TextInfo.ListSeparator read again
            // below.
            string listSeparator = culture.TextInfo.ListSeparator;
            foreach (DataRow record in logs.Rows)
            {
                for (int i = 0; i < format.BodyFields.Count; i++)
                {
                    switch (format.BodyFields[i].Name)
                    {
                        // Emits two cells, time and then date, to line up with the two headings
                        // written for DateTime; unlike the DD writer, no time zone offset is
                        // applied.
                        case "DateTime":
                            DateTime logTime = Convert.ToDateTime(record["LogDate"]);
                            // "T" is the culture's long time pattern and "d" its short date
                            // pattern.
                            sw.Write(logTime.ToString("T", culture) + listSeparator + logTime.ToString("d", culture));
                            break;
                        case "CalDue":
                            // Pads to at least two digits: 5 becomes "05", while 123 stays "123".
                            sw.Write(int.Parse(record["CalDue"].ToString()).ToString("D2"));
                            break;
                        case "EST":
                            // Raw column values are written as their default text, and DBNull as
                            // empty.
                            sw.Write(record["Est"]);
                            break;
                        case "Battery":
                            sw.Write(record["Battery"]);
                            break;
                        case "Mode":
                            sw.Write(record["Mode"]);
                            break;
                        case "Signal":
                            sw.Write(record["Signal"]);
                            break;
                        case "Hazard":
                            // The column must hold a boolean; DBNull or any other type throws
                            // InvalidCastException here.
                            if ((bool)record["Hazard"])
                            {
                                sw.Write("Yes");
                            }
                            else
                            {
                                sw.Write("No");
                            }
                            break;
                        case "Unit":
                            sw.Write(record["Unit"]);
                            break;
                        case "LineSonde":
                            sw.Write(record["LineSonde"]);
                            break;
                        case "Depth":
                            {
                                // DBNull converts to an empty string, so a missing depth is shown
                                // as "---".
                                string depthString = record["Depth"].ToString();
                                if (depthString == null || depthString == string.Empty)
                                {
                                    depthString = "---";
                                }

                                sw.Write(depthString);
                            }
                            break;

                        case "Latitude":
                            {
                                string lat = record["Latitude"].ToString();
                                double latVal = 0.0;

                                // An empty latitude is written as 0 rather than left blank.
                                if (lat != null && lat != string.Empty)
                                {
                                    double val = double.Parse(record["Latitude"].ToString());
                                    latVal = LocatorFunctions.degreesToNmea(val);
                                }

                                // Formatted with the export culture, so the decimal mark follows
                                // it, for example "," in de-DE.
                                sw.Write(latVal.ToString(culture));
                            }
                            break;

                        case "Longitude":
                            {
                                string lng = record["Longitude"].ToString();
                                double lngVal = 0.0;

                                if (lng != null && lng != string.Empty)
                                {
                                    double val = double.Parse(record["Longitude"].ToString());
                                    lngVal = LocatorFunctions.degreesToNmea(val);
                                }

                                sw.Write(lngVal.ToString(culture));
                            }
                            break;

                        default:
                            sw.Write(string.Empty);
                            break;
                    }

                    // As in the DD body, the last field ends the line and each other field is
                    // followed by the separator.
                    if (i == (format.BodyFields.Count - 1))
                    {
                        sw.WriteLine(string.Empty);
                    }
                    else
                    {
                        sw.Write(culture.TextInfo.ListSeparator);
                    }
                }

            }
        }

        /// <summary>
        /// writes the I series csv file header for a custom csv format
        /// </summary>
        private static void WriteISeriesHeader(CustomCsvFormat format, StreamWriter sw, DataRow firstRow, CultureInfo culture)
        {
            // Works like the DD header, but the two date-time fields each write four cells on one
            // line with fixed English labels and ignore field.Label. Names with no case write no
            // line.
            string separator = culture.TextInfo.ListSeparator;


            foreach (CustomField field in format.HeaderFields)
            {
                switch (field.Name)
                {
                    case "TransferredBy":
                        sw.WriteLine(field.Label + separator + firstRow["TransferredBy"]);
                        break;
                    case "TransferDateTime":
                        DateTime dt = Convert.ToDateTime(firstRow["TransferDateTime"]);
                        sw.WriteLine("Transfer Date" + separator + dt.ToString("d", culture) + separator + "Transfer Time" + separator + dt.ToString("T", culture));
                        break;
                    case "LocatorDateTime":
                        DateTime ldt = Convert.ToDateTime(firstRow["LocatorDateTime"]);
                        // "HH:mm" is a 24-hour time without seconds, for example 14:05.
                        sw.WriteLine("RTC Date" + separator + ldt.ToString("d", culture) + separator + "RTC Time" + separator + ldt.ToString("HH:mm", culture));
                        break;
                    case "FileIndex":
                        sw.WriteLine(field.Label + separator + firstRow["FileIndex"]);
                        break;
                    case "FileStartAddress":
                        sw.WriteLine(field.Label + separator + firstRow["FileStartAddr"]);
                        break;
                    case "FileLength":
                        sw.WriteLine(field.Label + separator + firstRow["FileLength"]);
                        break;
                    case "SerialNumber":
                        sw.WriteLine(field.Label + separator + firstRow["SerialNumber"]);
                        break;
                    case "User":
                        sw.WriteLine(field.Label + separator + firstRow["UserID"]);
                        break;
                    case "FirmwareVersion":
                        sw.WriteLine(field.Label + separator + firstRow["FirmwareVer"]);
                        break;
                    case "Model":
                        sw.WriteLine(field.Label + separator + firstRow["Model"]);
                        break;
                }
            }
        }
    }
}
