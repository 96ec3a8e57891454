/*
 * Builds the complete set of CSV export fields for DD locator files as a CustomCsvFormat.
 * HeaderFields gets values describing the transfer, session, device, company and user, and
 * BodyFields gets the values for the logged readings, such as battery, depth, position and test
 * results. Each CustomField pairs an internal name with its heading text, and the fields are added
 * in a fixed order. The method keeps no state and builds a new format on each call.
 */
using Selmedex.CsvExporting;

namespace Selmedex.Csv
{
    /// <summary>
    /// Only the static GetFullFieldList is declared, so the class is used without creating an
    /// instance.
    /// </summary>
    public class LocatorFileFieldListDD
    {
        /// <summary>
        /// Gets the full field list.
        /// </summary>
        /// <returns></returns>
        public static CustomCsvFormat GetFullFieldList()
        {
            // A new format is created on every call, so adding or removing fields on the returned
            // object does not affect a later call.
            CustomCsvFormat format = new CustomCsvFormat();
            format.HeaderFields.Add(new CustomField("TransferredBy", "Transferred By"));
            format.HeaderFields.Add(new CustomField("TransferDate", "Transfer Date"));
            format.HeaderFields.Add(new CustomField("TransferTime", "Transfer Time"));
            // UTC date, time and offset are separate header fields alongside the local transfer
            // date and time, whereas the ISeries list has a single TransferDateTime field.
            format.HeaderFields.Add(new CustomField("UTCDate", "UTC Date"));
            format.HeaderFields.Add(new CustomField("UTCTime", "UTC Time"));
            format.HeaderFields.Add(new CustomField("UTCTimeOffset", "UTC Time Offset"));
            format.HeaderFields.Add(new CustomField("SessionDate", "Session Date"));
            format.HeaderFields.Add(new CustomField("SessionTime", "Session Time"));
            format.HeaderFields.Add(new CustomField("FileLength", "File Length"));
            format.HeaderFields.Add(new CustomField("Model", "Model"));
            // SerialNumber, Model and FirmwareVersion also appear in the ISeries list, but the
            // heading labels can differ, as with Serial No here and SerialNo there.
            format.HeaderFields.Add(new CustomField("SerialNumber", "Serial No"));
            format.HeaderFields.Add(new CustomField("FirmwareVersion", "Firmware Ver"));
            format.HeaderFields.Add(new CustomField("CalibrationDueDate", "Cal Due"));
            format.HeaderFields.Add(new CustomField("MaintenanceScheduler", "Maintenance scheduler"));
            format.HeaderFields.Add(new CustomField("CompanyName", "Company Name"));
            format.HeaderFields.Add(new CustomField("CompanyTelephone", "Company Telephone"));
            format.HeaderFields.Add(new CustomField("EmailAddress", "email"));
            format.HeaderFields.Add(new CustomField("WebAddress", "Web"));
            format.HeaderFields.Add(new CustomField("UserId", "User ID"));
            format.HeaderFields.Add(new CustomField("UserTelephone", "User Tel"));
            format.HeaderFields.Add(new CustomField("Notes", "Notes"));

            // body fields
            format.BodyFields.Add(new CustomField("OffsetTime", "Offset Time"));
            format.BodyFields.Add(new CustomField("Date", "Date"));
            format.BodyFields.Add(new CustomField("HealthCheck", "Health Check"));
            // The heading shows a percentage, while the ISeries list uses the same Battery name
            // with a 0-9 heading.
            format.BodyFields.Add(new CustomField("Battery", "Battery (%)"));
            format.BodyFields.Add(new CustomField("FaultCode", "Fault Code"));
            format.BodyFields.Add(new CustomField("Hazard", "Hazard"));
            format.BodyFields.Add(new CustomField("SwingAlert", "Swing"));
            format.BodyFields.Add(new CustomField("DetectionMode", "Mode"));
            format.BodyFields.Add(new CustomField("LocatorScale", "Locator Scale"));
            format.BodyFields.Add(new CustomField("NumericScale", "Numeric Scale"));
            format.BodyFields.Add(new CustomField("OverloadProtection", "Overload Protection"));
            format.BodyFields.Add(new CustomField("Depth", "Depth"));
            format.BodyFields.Add(new CustomField("Current", "Current"));
            format.BodyFields.Add(new CustomField("Unit", "Unit"));
            // The same field name and Line/Sonde heading as in the ISeries list.
            format.BodyFields.Add(new CustomField("LineSonde", "Line/Sonde"));
            format.BodyFields.Add(new CustomField("Latitude", "Latitude"));
            format.BodyFields.Add(new CustomField("Longitude", "Longitude"));
            format.BodyFields.Add(new CustomField("NumberOfSatellites", "GPS Satellites"));
            format.BodyFields.Add(new CustomField("PointOfInterest", "Point Of Interest"));
            format.BodyFields.Add(new CustomField("TriggerRelease", "Trigger Release"));
            format.BodyFields.Add(new CustomField("CalibrationTest", "Cal Test"));
            format.BodyFields.Add(new CustomField("BluetoothCommunicationMode", "Comm"));
            return format;
        }
    }
}
