/*
 * Builds the complete CSV field layout for locator files, so callers get every known header and
 * body field. Each call returns a new CustomCsvFormat with a comma separator and a fixed list of
 * fields. In each field, the first string is a name with no spaces and the second is the readable
 * caption.
 */
using System;

namespace CalbeRel.Locators
{
	public class LocatorFileFieldList
	{			
		/// <summary>
		/// The result is new on every call, so callers can trim or reorder its lists without
		/// affecting other callers.
		/// </summary>
		public static CustomCsvFormat getFullFieldList()
		{
			CustomCsvFormat format = new CustomCsvFormat();
        	format.separator = ",";
			
			// Ten file-level header fields follow, covering file position, device identity and
			// transfer details.
			format.headerFields.Add(new CustomField("FileIndex","File Index"));
			format.headerFields.Add(new CustomField("FileLength","File Length"));
			format.headerFields.Add(new CustomField("FileStartAddress","File Start Address"));
			format.headerFields.Add(new CustomField("FirmwareVersion","Firmware Version"));
			format.headerFields.Add(new CustomField("Model","Model"));
			format.headerFields.Add(new CustomField("LocatorDateTime","Locator Date/Time"));
			format.headerFields.Add(new CustomField("SerialNumber","Serial Number"));
			format.headerFields.Add(new CustomField("TransferredBy","Transferred By"));
			format.headerFields.Add(new CustomField("TransferDateTime","Transfer Date/Time"));
			format.headerFields.Add(new CustomField("User","User"));
		
			// Twelve per-record body fields follow. They are in alphabetical order, from Battery
			// through Unit.
			format.bodyFields.Add(new CustomField("Battery","Battery"));
			format.bodyFields.Add(new CustomField("CalDue","Cal Due"));
			format.bodyFields.Add(new CustomField("DateTime","Date/Time"));
			format.bodyFields.Add(new CustomField("Depth","Depth"));
			format.bodyFields.Add(new CustomField("EST","EST"));
			format.bodyFields.Add(new CustomField("Hazard","Hazard"));
			format.bodyFields.Add(new CustomField("Latitude","Latitude"));
			format.bodyFields.Add(new CustomField("LineSonde","Line/Sonde"));
			format.bodyFields.Add(new CustomField("Longitude","Longitude"));
			format.bodyFields.Add(new CustomField("Mode","Mode"));
			format.bodyFields.Add(new CustomField("Signal","Signal"));
			format.bodyFields.Add(new CustomField("Unit","Unit"));

			return format;
		}

	}
}
