using CalbeRel.Locators;
using CalbeRel.Locators.I2.Csv;
using CalbeRel.Locators.I2.Csv.Enumerations;
using System;
using System.Data;

namespace Selmedex.Reporting
{
    /// <summary>
    /// The map report for I2 logs. Detection mode and frequency are given the I-series mode names
    /// so that the IseriesFile writers colour the KML pins by mode; times are shown in the
    /// locator's zone, as on the Data tab.
    /// </summary>
    public class MapReportI2 : MapReport
    {
        private readonly CsvManager csvManager = new CsvManager();

        protected override DataTable GetLogs(DateTime dateFrom, DateTime dateTo)
        {
            return DataInterface.GetReportLogsI2(SerialNumber, dateFrom, dateTo, SelectAllDates);
        }

        protected override IseriesFileLine CreateLine(DataRow row)
        {
            int utcTimeZone = int.Parse(row["UTCTimeZone"].ToString());
            return new IseriesFileLine
            {
                logDateTime = ((DateTime)row["LogDate"]).AddSeconds(csvManager.UTCTimeZoneOffsetsInSeconds[utcTimeZone]),
                batteryLevel = Convert.ToInt32(row["Battery"]),
                mode = GetModeName(int.Parse(row["DetectionMode"].ToString()), int.Parse(row["DetectionFrequency"].ToString())),
                hazard = row["Hazard"].ToString() != "0",
                unit = row["Unit"].ToString(),
                depth = ToNullableDouble(row["Depth"]),
                latitude = ToNullableDouble(row["Latitude"]),
                longitude = ToNullableDouble(row["Longitude"])
            };
        }

        /// <summary>
        /// Modes 0 to 5 are power, radio, passive auto, transmitter auto, transmitter on a chosen
        /// frequency (codes 3 to 7: 512Hz to 131kHz) and sonde.
        /// </summary>
        private static string GetModeName(int detectionMode, int detectionFrequency)
        {
            string[] modeNames = { "Power", "Radio", "Auto", "Tx Auto", "Tx", "Sonde" };
            string[] frequencyNames = { "", "", "", "512Hz", "640Hz", "8kHz", "33kHz", "131kHz" };

            if (detectionMode == (int)DetectionMode.TX_MANUAL && detectionFrequency >= (int)DetectionFrequency.FIVE_ONE_TWO_HERTZ && detectionFrequency <= (int)DetectionFrequency.ONE_THREE_ONE_KILOHERTZ)
                return frequencyNames[detectionFrequency];
            if (detectionMode >= 0 && detectionMode <= 5)
                return modeNames[detectionMode];
            return string.Empty;
        }
    }
}
