/*
 * Holds a session header and moves it to and from a fixed 488-byte binary record carried as
 * Base64, and can also print a readable dump. The text fields are fixed-width ASCII char arrays
 * sized in the constructor. ConvertToBase64 writes them, together with five uint values, at fixed
 * offsets. ConvertFromBase64 reads the same offsets back through RetrieveSessionfromByteArray and
 * three private copy helpers. The time zone is held as an int key into the UTCTimeZones table:
 * SetTimeZone looks the key up by its display string, and GetHeader turns it back into that
 * string.
 */
using CalbeRel.Locators.I2.Csv.Enumerations;
using System;
using System.Collections.Generic;
using System.Text;
namespace CalbeRel.Locators.I2.Csv
{
    public class SessionID
    {
        public string TransferredBy { get; set; }
        public uint TransferDateAndTime { get; set; }            //uint32, unix timestamp info(seconds since epoch)
        public uint SchemaVersion { get; set; }                  //unsigned int 
        public uint UTCDateAndTime { get; set; }                 //uint32, unix timestamp info(seconds since epoch)

        /// <summary>
        /// Each instance gets its own copy of the 39 entries, keys 0 to 38.
        /// </summary>
        public Dictionary<int, string> UTCTimeZones { get; set; } // A key value pair table of the different timezones.
        /// <summary>
        /// Written as a single byte, so only 0-255 survive packing. GetHeader needs the value to be
        /// a key of UTCTimeZones.
        /// </summary>
        public int UTCTimeZone { get; set; }                 // stored as 1 byte
        public uint SessionDateAndTime { get; set; }             //uint32, unix timestamp info(seconds since epoch)
        public uint FileLength { get; set; }                    //uint32
        public char[] Model { get; set; }                      //20bytes string(ascii)
        public char[] SerialNumber { get; set; }               //6bytes string(ascii)
        public char[] FirmwareVersion { get; set; }             //19bytes string(ascii)
        public uint CalibrationDue { get; set; }                   //uint32, unix timestamp info(seconds since epoch)
        public MaintenanceScheduler MaintenanceScheduler { get; set; } //OFF, ON
        public char[] CompanyName { get; set; }                // 100byte ascii text
        public char[] CompanyTelephone { get; set; }            // 20 byte ascii text
        public char[] Email { get; set; }                      // 100 byte ascii text
        public char[] CompanyWebAddress { get; set; }           // 100 byte ascii text
        public char[] UserTelephone { get; set; }               // 20 byte ascii text
        public char[] Notes { get; set; }                      // 50 byte ascii text
        public char[] UserName { get; set; }                    //30bytes string(ascii)

        /// <summary>
        /// Each char array length equals its slot width in the binary layout, and the arrays start
        /// filled with NULs. The zone defaults to key 0, shown as "-12hr 00min".
        /// </summary>
        public SessionID()
        {
            TransferredBy = string.Empty;
            Model = new char[20];
            SerialNumber = new char[6];
            FirmwareVersion = new char[19];
            CompanyName = new char[100];
            CompanyTelephone = new char[20];
            Email = new char[100];
            CompanyWebAddress = new char[100];
            UserTelephone = new char[20];
            Notes = new char[50];
            UserName = new char[30];
            // Key 14 is "0hr 00min". Keys are sequential but the offsets they name are not evenly
            // spaced, because of the half-hour and 45-minute zones; for example, key 23 is "+5hr
            // 45min".
            UTCTimeZones = new Dictionary<int, string>() {  //This key/value pair contains the x number code
                {0, "-12hr 00min" },                        //and their identifer as a displayable string.
                {1, "-11hr 00min" },
	            {2, "-10hr 00min" },
	            {3, "-9hr 30min" },
	            {4, "-9hr 00min" },
	            {5, "-8hr 00min" },
	            {6, "-7hr 00min" },
	            {7, "-6hr 00min" },
	            {8, "-5hr 00min" },
	            {9, "-4hr 00min" },
	            {10, "-3hr 30min" },
	            {11, "-3hr 00min" },
	            {12, "-2hr 00min" },
	            {13, "-1hr 00min" },
	            {14, "0hr 00min" },
	            {15, "+1hr 00min" },
	            {16, "+2hr 00min" },
	            {17, "+3hr 00min" },
	            {18, "+3hr 30min" },
	            {19, "+4hr 00min" },
	            {20, "+4hr 30min" },
	            {21, "+5hr 00min" },
	            {22, "+5hr 30min" },
	            {23, "+5hr 45min" },
	            {24, "+6hr 00min" },
	            {25, "+6hr 30min" },
	            {26, "+7hr 00min" },
	            {27, "+8hr 00min" },
	            {28, "+8hr 30min" },
	            {29, "+8hr 45min" },
	            {30, "+9hr 00min" },
	            {31, "+9hr 30min" },
	            {32, "+10hr 00min" },
	            {33, "+10hr 30min" },
	            {34, "+11hr 00min" },
	            {35, "+12hr 00min" },
	            {36, "+12hr 45min" },
	            {37, "+13hr 00min" },
	            {38, "+14hr 00min" },
            };
            UTCTimeZone = 0;
        }

        public string ConvertToBase64()
        {
            // Layout: bytes 0-19 hold five uints, 20-484 the text slots, 485 the zone and 486 the
            // maintenance flag, and 487 is left zero. The 488 bytes encode to 652 Base64 chars
            // ending in one "=", because 488 is 162 full 3-byte groups plus two bytes.
            var ReturnArray = new byte[488];

            //4byte Values
            //(0)
            BitConverter.GetBytes(SchemaVersion).CopyTo(ReturnArray, 0);
            //(4)
            BitConverter.GetBytes(UTCDateAndTime).CopyTo(ReturnArray, 4);
            //(8)
            BitConverter.GetBytes(SessionDateAndTime).CopyTo(ReturnArray, 8);
            //(12)
            BitConverter.GetBytes(FileLength).CopyTo(ReturnArray, 12);
            //(16)
            BitConverter.GetBytes(CalibrationDue).CopyTo(ReturnArray, 16);

            //100byte Values
            //(20)		
            CopyCharArrayToByteArray(Email, ref ReturnArray, 20, 100);
            //(120)
            CopyCharArrayToByteArray(CompanyWebAddress, ref ReturnArray, 120, 100);
            //(220)
            CopyCharArrayToByteArray(CompanyName, ref ReturnArray, 220, 100);

            //50byte Values
            //(320)	
            CopyCharArrayToByteArray(Notes, ref ReturnArray, 320, 50);

            //30byte Values
            //(370)
            CopyCharArrayToByteArray(UserName, ref ReturnArray, 370, 30);

            //20byte Values
            //(400)				
            CopyCharArrayToByteArray(Model, ref ReturnArray, 400, 20);
            //(420)
            CopyCharArrayToByteArray(CompanyTelephone, ref ReturnArray, 420, 20);
            //(440)		
            CopyCharArrayToByteArray(UserTelephone, ref ReturnArray, 440, 20);

            //6byte Values
            //(460)
            CopyCharArrayToByteArray(SerialNumber, ref ReturnArray, 460, 6);

            //19byte Values
            //(466)
            CopyCharArrayToByteArray(FirmwareVersion, ref ReturnArray, 466, 19);

            //1byte Values
            //(485)
            ReturnArray[485] = (byte)UTCTimeZone;
            // Byte 487 is never written, so it stays zero.
            ReturnArray[486] = (byte)MaintenanceScheduler;

            return Convert.ToBase64String(ReturnArray);
        }

        /// <summary>
        /// Convert.FromBase64String throws FormatException on text that isn't valid Base64;
        /// otherwise every packed field is replaced from the decoded bytes.
        /// </summary>
        public void ConvertFromBase64(string base64String)
        {
            byte[] returnVals = Convert.FromBase64String(base64String);
            RetrieveSessionfromByteArray(returnVals);
        }

        /// <summary>
        /// Needs at least 487 bytes, or a copy throws partway through and leaves earlier fields
        /// already replaced. Each text field becomes a new array exactly as wide as its slot. The
        /// zone byte is taken as is, so a value outside 0-38 makes GetHeader's table lookup throw.
        /// </summary>
        public void RetrieveSessionfromByteArray(byte[] sessionIDByteArray)
        {
            // Each uint is read in the machine's byte order, the same way ConvertToBase64 writes
            // it.
            SchemaVersion = CopyByteArrayToUnsignedInteger(ref sessionIDByteArray, 0);
            UTCDateAndTime = CopyByteArrayToUnsignedInteger(ref sessionIDByteArray, 4);
            SessionDateAndTime = CopyByteArrayToUnsignedInteger(ref sessionIDByteArray, 8);
            FileLength = CopyByteArrayToUnsignedInteger(ref sessionIDByteArray, 12);
            CalibrationDue = CopyByteArrayToUnsignedInteger(ref sessionIDByteArray, 16);
            Email = CopyByteArrayToCharArray(ref sessionIDByteArray, 20, 100);
            CompanyWebAddress = CopyByteArrayToCharArray(ref sessionIDByteArray, 120, 100);
            CompanyName = CopyByteArrayToCharArray(ref sessionIDByteArray, 220, 100);
            Notes = CopyByteArrayToCharArray(ref sessionIDByteArray, 320, 50);
            UserName = CopyByteArrayToCharArray(ref sessionIDByteArray, 370, 30);
            Model = CopyByteArrayToCharArray(ref sessionIDByteArray, 400, 20);
            CompanyTelephone = CopyByteArrayToCharArray(ref sessionIDByteArray, 420, 20);
            UserTelephone = CopyByteArrayToCharArray(ref sessionIDByteArray, 440, 20);
            SerialNumber = CopyByteArrayToCharArray(ref sessionIDByteArray, 460, 6);
            FirmwareVersion = CopyByteArrayToCharArray(ref sessionIDByteArray, 466, 19);
            UTCTimeZone = sessionIDByteArray[485];
            MaintenanceScheduler = (MaintenanceScheduler)sessionIDByteArray[486];
        }

        /// <summary>
        /// ASCII decoding gives one char per byte and turns any byte above 127 into '?', so the
        /// returned array always has length chars.
        /// </summary>
        private char[] CopyByteArrayToCharArray(ref byte[] byteArray, int startIndex, int length)
        {
            byte[] tempArray = new byte[length];
            Array.Copy(byteArray, startIndex, tempArray, 0, length);
            return System.Text.Encoding.ASCII.GetChars(tempArray);
        }

        /// <summary>
        /// Every encoded byte of charArray is written from startIndex on, and length does not limit
        /// the copy. The slot width therefore depends on the array's own size: a longer array runs
        /// into the next field or throws at the end of byteArray, and a shorter one leaves the rest
        /// of the slot as it was.
        /// </summary>
        private void CopyCharArrayToByteArray(char[] charArray, ref byte[] byteArray, int startIndex, int length)
        {
            byte[] tempArray = System.Text.Encoding.ASCII.GetBytes(charArray);
            tempArray.CopyTo(byteArray, startIndex);
        }
        /// <summary>
        /// Copies four bytes starting at startIndex and reads them as one uint in the machine's
        /// byte order.
        /// </summary>
        private uint CopyByteArrayToUnsignedInteger(ref byte[] byteArray, int startIndex)
        {
            byte[] tempArray = new byte[4];
            Array.Copy(byteArray, startIndex, tempArray, 0, 4);
            return BitConverter.ToUInt32(tempArray, 0);
        }

        /// <summary>
        /// Builds one "Label: value" line per field, cutting each text field at its first NUL. The
        /// timestamps go through UnixTime.convertFromUnix, and the zone is shown by its display
        /// string.
        /// </summary>
        public string GetHeader()
        {
            string returnval = String.Empty;

            returnval += String.Format("Schema Version: {0}", SchemaVersion) + Environment.NewLine;

            string fieldText = new string(Email);
            // Each text field other than SerialNumber must contain a NUL, because IndexOf returns
            // -1 when there is none and Remove(-1) throws.
            returnval += String.Format("Email: {0}", fieldText.Remove(fieldText.IndexOf("\0"))) + Environment.NewLine;
            fieldText = new string(CompanyWebAddress);
            returnval += String.Format("Company Web Address: {0}", fieldText.Remove(fieldText.IndexOf("\0"))) + Environment.NewLine;
            fieldText = new string(CompanyName);
            returnval += String.Format("Company Name: {0}", fieldText.Remove(fieldText.IndexOf("\0"))) + Environment.NewLine;
            fieldText = new string(Notes);
            returnval += String.Format("Notes: {0}", fieldText.Remove(fieldText.IndexOf("\0"))) + Environment.NewLine;
            fieldText = new string(Model);
            returnval += String.Format("Model: {0}", fieldText.Remove(fieldText.IndexOf("\0"))) + Environment.NewLine;
            fieldText = new string(CompanyTelephone);
            returnval += String.Format("Company Telephone: {0}", fieldText.Remove(fieldText.IndexOf("\0"))) + Environment.NewLine;
            fieldText = new string(UserTelephone);
            returnval += String.Format("User Telephone: {0}", fieldText.Remove(fieldText.IndexOf("\0"))) + Environment.NewLine;
            fieldText = new string(UserName);
            returnval += String.Format("User Name: {0}", fieldText.Remove(fieldText.IndexOf("\0"))) + Environment.NewLine;
            fieldText = new string(FirmwareVersion);
            returnval += String.Format("Firmware Version: {0}", fieldText.Remove(fieldText.IndexOf("\0"))) + Environment.NewLine;
            fieldText = new string(SerialNumber);
            // Only the serial number is guarded, so a full six-char serial with no NUL is printed
            // whole.
            if (fieldText.Contains("\0"))
                fieldText = fieldText.Remove(fieldText.IndexOf("\0"));
            returnval += String.Format("Serial Number: {0}", fieldText) + Environment.NewLine;
            // UTCTimeZones[UTCTimeZone] throws KeyNotFoundException unless the key is between 0
            // and 38.
            returnval += String.Format("UTC Date and Time: {0}", UnixTime.convertFromUnix(UTCDateAndTime)) + Environment.NewLine +
                String.Format("Session Date and Time: {0}", UnixTime.convertFromUnix(SessionDateAndTime)) + Environment.NewLine +
                String.Format("File Length: {0}", FileLength.ToString()) + Environment.NewLine +
                String.Format("Calibration Due: {0}", UnixTime.convertFromUnix(CalibrationDue)) + Environment.NewLine +
                String.Format("Maintenance Scheduler: {0}", MaintenanceScheduler.ToString()) + Environment.NewLine +
                String.Format("UTC Time Offset: {0}", UTCTimeZones[UTCTimeZone]) + Environment.NewLine;

            return returnval;
        }

        /// <summary>
        /// Matching is exact and case-sensitive against the display strings, and stops at the first
        /// match. For example, "+5hr 45min" sets 23, while "+05hr 45min" matches nothing and leaves
        /// UTCTimeZone unchanged.
        /// </summary>
        public void SetTimeZone(string csvTimeZone)
        {
            foreach (int key in UTCTimeZones.Keys)
            {
                if (csvTimeZone == UTCTimeZones[key])
                {
                    UTCTimeZone = key;
                    break;
                }
            }
        }


    }
}
