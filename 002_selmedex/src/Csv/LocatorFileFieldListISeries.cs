/*
 * Builds the complete set of CSV export fields for ISeries locator files: ten header fields
 * describing the file, device and transfer, and twelve body fields for the logged readings. Each
 * field is a name and heading label pair. The body names are added in alphabetical order, and each
 * call returns a new CustomCsvFormat.
 */
using Selmedex.CsvExporting;
using System;

namespace Selmedex.Csv
{
    public class LocatorFileFieldListISeries
    {
        /// <summary>
        /// Gets the full field list.
        /// </summary>
        /// <returns></returns>
        public static CustomCsvFormat GetFullFieldList()
        {
            CustomCsvFormat format = new CustomCsvFormat();

            format.HeaderFields.Add(new CustomField("FileIndex", "FileIndex"));
            format.HeaderFields.Add(new CustomField("FileLength", "FileLength"));
            format.HeaderFields.Add(new CustomField("FileStartAddress", "FileStartAddr"));
            format.HeaderFields.Add(new CustomField("FirmwareVersion", "Firmware Ver"));
            format.HeaderFields.Add(new CustomField("Model", "Model"));
            // This combined date-time field, like TransferDateTime and DateTime below, uses the
            // label Not Applicable rather than a readable heading. The DD list splits dates and
            // times into separately labelled fields instead.
            format.HeaderFields.Add(new CustomField("LocatorDateTime", "Not Applicable"));
            format.HeaderFields.Add(new CustomField("SerialNumber", "SerialNo"));
            format.HeaderFields.Add(new CustomField("TransferredBy", "Transferred By"));
            format.HeaderFields.Add(new CustomField("TransferDateTime", "Not Applicable"));
            format.HeaderFields.Add(new CustomField("User", "UserID"));

            // body fields
            format.BodyFields.Add(new CustomField("Battery", "Battery(0-9)"));
            // Calibration due is a body field here, while the DD list has it once in the header as
            // CalibrationDueDate.
            format.BodyFields.Add(new CustomField("CalDue", "Cal Due"));
            format.BodyFields.Add(new CustomField("DateTime", "Not Applicable"));
            format.BodyFields.Add(new CustomField("Depth", "Depth"));
            format.BodyFields.Add(new CustomField("EST", "EST"));
            format.BodyFields.Add(new CustomField("Hazard", "Hazard"));
            format.BodyFields.Add(new CustomField("Latitude", "Latitude"));
            format.BodyFields.Add(new CustomField("LineSonde", "Line/Sonde"));
            format.BodyFields.Add(new CustomField("Longitude", "Longitude"));
            format.BodyFields.Add(new CustomField("Mode", "Mode"));
            format.BodyFields.Add(new CustomField("Signal", "Signal"));
            format.BodyFields.Add(new CustomField("Unit", "Unit"));
            return format;
        }
    }
}
