/*
 * Builds a list of synthetic log entries for the logging simulation. Every entry carries the same
 * fixed readings and statuses, and only UTCDateAndTime changes, stepping by timeIncrement from
 * startDate. The caller chooses the count, the start and the spacing, with times in the same units
 * as the UnixTime values used elsewhere.
 */
using System.Collections.Generic;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging.Simulations;
using CalbeRel.Locators.I2.Csv.Enumerations;
using CalbeRel.Locators.I2.Csv;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging.Simulations
{
    public class LogEntryGenerator
    {
        /// <summary>
        /// Example: numberOfEntries 3, startDate 1000 and timeIncrement 5 give times 1000, 1005 and
        /// 1010; a count of 0 returns an empty list.
        /// </summary>
        public List<LogEntry> CreateLogEntries(uint numberOfEntries, uint startDate, uint timeIncrement)
        {
            var logEntries = new List<LogEntry>();
            uint date = startDate;

            for (int i = 0; i < numberOfEntries; i++)
            {
                var logEntry = new LogEntry();

                logEntry.BatteryPercentage = 9;
                logEntry.BluetoothCommunicationMode = BluetoothCommunicationMode.BT_STREAM_OFF;
                logEntry.CalibrationTest = CalibrationTestStatus.TEST_FAILED;
                logEntry.Current = 0.02f;
                logEntry.Depth = 5.1f;
                logEntry.DepthDetectionTypeMode = DepthDetectionTypeMode.LINE;
                logEntry.DetectionFrequency = DetectionFrequency.POWER;
                logEntry.DetectionMode = DetectionMode.POWER;
                "040".ToCharArray().CopyTo(logEntry.FaultCode, 0);
                logEntry.GPSLatitude = 54.637245;
                logEntry.GPSLongitude = 0.1234567;
                logEntry.Hazard = HazardStatus.HAZARD_ZONE_ON_ALARM_OFF;
                logEntry.HealthCheck = HealthCheckStatus.TEST_PASSED;
                logEntry.UTCDateAndTime = date;
                logEntry.LocatorScale = 75;
                logEntry.NumberOfGPSSatellites = 10;
                logEntry.NumericScale = 100;
                logEntry.OverloadProtection = OverloadProtectionStatus.OFF;
                logEntry.PointOfInterest = 0;
                logEntry.SwingAlert = SwingAlertStatus.SWING_ALERT_ON_ALARM_OFF;
                logEntry.TriggerRelease = TriggerReleaseStatus.OFF;
                logEntry.Unit = DefaultUnits.IMPERIAL;

                logEntries.Add(logEntry);

                // The date advances only after the add, so the first entry carries startDate
                // itself.
                date += timeIncrement;
            }

            return logEntries;
        }
    }
}
