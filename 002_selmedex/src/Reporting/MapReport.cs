/*
 * Builds a map export from stored locator logs: CreateReport fetches a table of logs, turns each
 * row into an IseriesFileLine through CreateLine, collects them in mapFile, then writes the chosen
 * format. mapFile is shared state between CreateReport and the three Write methods, so those
 * methods export whatever the last CreateReport built, or the empty IseriesFile from the field
 * initializer if none ran. GetLogs and CreateLine are virtual, so a subclass can change the query
 * and the column mapping.
 */
using CalbeRel.Locators;
using Selmedex.Enumerations;
using System;
using System.Data;
using System.Globalization;

namespace Selmedex.Reporting
{
    /// <summary>
    /// Writes the GPS fixes of I-series logs as a Google Maps page, KML or GPX file, through the
    /// writers of IseriesFile. Logs without a usable fix are left out of the file.
    /// </summary>
    public class MapReport : IMapReport
    {
        protected IseriesFile mapFile = new IseriesFile();

        public long ActivityId { get; set; }
        public string FileName { get; set; }
        public GooglePointType GoogleType { get; set; }
        public MapReportType MapType { get; set; }
        public bool SelectAllDates { get; set; }
        public string SerialNumber { get; set; }
        public DateTime TimeFrom { get; set; }
        public DateTime TimeTo { get; set; }

        public MapReportResultCode CreateReport(QueryType qt)
        {
            DataTable logs;
            if (qt == QueryType.ActivityId)
            {
                // The activity query uses only ActivityId; SerialNumber, the dates and
                // SelectAllDates play no part here.
                logs = DataInterface.GetExportLogs(ActivityId);
            }
            else
            {
                // The whole last day is included, as in the analysis report.
                logs = GetLogs(TimeFrom.Date, TimeTo.Date + new TimeSpan(23, 59, 59));
            }

            // This check must come before Rows[0] below, which would throw on an empty table.
            if (logs.Rows.Count <= 0)
                return MapReportResultCode.NoLogs;

            // A fresh IseriesFile stops lines from an earlier call piling up; the serial number
            // comes from the first row only.
            mapFile = new IseriesFile { serialNumber = logs.Rows[0]["SerialNumber"].ToString() };
            foreach (DataRow row in logs.Rows)
            {
                mapFile.lines.Add(CreateLine(row));
            }

            bool written;
            // Any MapType other than Kml or Gpx, including unlisted values, falls through to the
            // Google HTML page.
            switch (MapType)
            {
                case MapReportType.Kml:
                    written = WriteKmlFile(FileName);
                    break;
                case MapReportType.Gpx:
                    written = WriteGpxFile(FileName);
                    break;
                default:
                    written = WriteGoogleHtmlFile(FileName, GoogleType);
                    break;
            }

            // The writers leave the file unwritten when no log holds a position.
            return written ? MapReportResultCode.Ok : MapReportResultCode.NoGpsData;
        }

        public bool WriteGoogleHtmlFile(string filename, GooglePointType pointType)
        {
            // The cast goes by the underlying number, so the two GooglePointType enums must keep
            // matching values.
            return mapFile.writeGoogleHtmlFile(filename, (IseriesFile.GooglePointType)pointType) == ExportResult.Ok;
        }

        public bool WriteGpxFile(string filename)
        {
            return mapFile.writeGpxFile(filename) == ExportResult.Ok;
        }

        public bool WriteKmlFile(string filename)
        {
            return mapFile.writeKmlFile(filename) == ExportResult.Ok;
        }

        protected virtual DataTable GetLogs(DateTime dateFrom, DateTime dateTo)
        {
            return DataInterface.GetReportLogs(SerialNumber, dateFrom, dateTo, SelectAllDates);
        }

        protected virtual IseriesFileLine CreateLine(DataRow row)
        {
            return new IseriesFileLine
            {
                logDateTime = (DateTime)row["LogDate"],
                calDueMonths = Convert.ToInt32(row["CalDue"]),
                estPerformed = row["Est"].ToString(),
                batteryLevel = Convert.ToInt32(row["Battery"]),
                mode = row["Mode"].ToString(),
                signal = Convert.ToInt32(row["Signal"]),
                hazard = Convert.ToBoolean(row["Hazard"]),
                unit = row["Unit"].ToString(),
                lineOrSonde = row["LineSonde"].ToString(),
                depth = ToNullableDouble(row["Depth"]),
                latitude = ToNullableDouble(row["Latitude"]),
                longitude = ToNullableDouble(row["Longitude"])
            };
        }

        /// <summary>
        /// A missing value is stored as null or as an empty string.
        /// </summary>
        protected static double? ToNullableDouble(object value)
        {
            // An empty string is treated like DBNull, so a blank depth or coordinate becomes null
            // instead of failing in Convert.
            if (value == DBNull.Value || value.ToString() == string.Empty)
                return null;
            // InvariantCulture makes a stored "51.5" parse as 51.5 even where the machine uses a
            // comma decimal separator.
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
