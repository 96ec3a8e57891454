using System.Collections.Generic;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging.Simulations;
using CalbeRel.Locators.I2.Csv.Enumerations;
using CalbeRel.Locators.I2.Csv;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging.Simulations
{
    public class LogEntryGenerator
    {
        /// <summary>
        /// Builds numberOfEntries entries whose fields are all fixed except the timestamp. Entry i
        /// is stamped startDate + i * timeIncrement; a uint sum wraps silently past its range. Zero
        /// entries gives an empty list.
        /// </summary>
        public List<LogEntry> CreateLogEntries(uint numberOfEntries, uint startDate, uint timeIncrement)
        {
            var logEntries = new List<LogEntry>();
            uint date = startDate;

            for (int i = 0; i < numberOfEntries; i++)
            {
                var logEntry = new LogEntry();

                // The same readings go into every entry, so only UTCDateAndTime tells entries
                // apart.
                logEntry.BatteryPercentage = 9;
                logEntry.BluetoothCommunicationMode = BluetoothCommunicationMode.UNINITIALISED;
                logEntry.CalibrationTest = CalibrationTestStatus.FAILED;
                logEntry.Current = 0.02f;
                logEntry.Depth = 5.1f;
                logEntry.DepthDetectionTypeMode = DepthDetectionTypeMode.NOT_DETECTED;
                logEntry.DetectionFrequency = DetectionFrequency.FREQ_440;
                logEntry.DetectionMode = DetectionMode.SIGNAL_STRENGTH;
                "040".ToCharArray().CopyTo(logEntry.FaultCode, 0);
                logEntry.GPSLatitude = 54.637245;
                logEntry.GPSLongitude = 0.1234567;
                logEntry.Hazard = HazardStatus.MINOR;
                logEntry.HealthCheck = HealthCheckStatus.PASS;
                logEntry.UTCDateAndTime = date;
                logEntry.LocatorScale = 75;
                logEntry.NumberOfGPSSatellites = 10;
                logEntry.NumericScale = 100;
                logEntry.OverloadProtection = OverloadProtectionStatus.NOT_PROTECTED;
                logEntry.PointOfInterest = 0;
                logEntry.SwingAlert = SwingAlertStatus.NO_ALERT;
                logEntry.TriggerRelease = TriggerReleaseStatus.TRIGGER_RELEASE_NOT_PERFORMED_LOW_DEPTH;
                logEntry.Unit = DefaultUnits.UnitsInFeet;

                logEntries.Add(logEntry);

                // Advanced after the add, so the first entry carries startDate itself.
                date += timeIncrement;
            }

            return logEntries;
        }
    }
}
