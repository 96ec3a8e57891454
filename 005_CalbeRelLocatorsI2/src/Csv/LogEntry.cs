/*
 * Holds one locator log reading and moves it to and from a fixed 52-byte binary record carried as
 * Base64 text. ConvertToBase64 writes each field at a fixed offset with BitConverter, using the
 * machine's byte order. ConvertFromBase64 decodes the text and passes the bytes to
 * ReadLogEntryFromByteArray, which reads the same offsets back, so the writer and reader layouts
 * must always be changed together. GetEntry builds a readable multi-line dump of the current
 * values.
 */
using CalbeRel.Locators.I2.Csv.Enumerations;
using System;

using System.Collections.Generic;

namespace CalbeRel.Locators.I2.Csv
{
    public class LogEntry
    {
        public uint UTCDateAndTime { get; set; }            //uint; unix timestamp info(seconds since epoch)
        public HealthCheckStatus HealthCheck { get; set; }  //enumeration; 1 byte
        public byte BatteryPercentage { get; set; }         //unsigned char/byte; remaining battery after this reading
        /// <summary>
        /// ConvertToBase64 copies exactly three encoded bytes from this array, so it must hold at
        /// least three chars; any extra chars are dropped.
        /// </summary>
        public char[] FaultCode { get; set; }               //ascii; 3 bytes
        public HazardStatus Hazard { get; set; }            //enumeration
        public SwingAlertStatus SwingAlert { get; set; }    //enumeration
        public DetectionMode DetectionMode { get; set; }    //enumeration
        public DetectionFrequency DetectionFrequency { get; set; } //enumeration data for the frequency that the cable detector is currently detecting
        public byte LocatorScale { get; set; }             //unsigned char/byte
        public ushort NumericScale { get; set; }            //unsigned Int16/Unsigned Short
        public OverloadProtectionStatus OverloadProtection { get; set; }//enumeration
        public float Current { get; set; }                   //float
        public float Depth { get; set; }                    //float
        public DepthStatus DepthStatus { get; set; }        //enumeration; 1 byte ;OK, NOT_RECORDED, LESS_THAN_MINIMUM_DEPTH, GREATER_THAN_MAXIMUM_DEPTH, SIGNAL_TOO_LOW, SIGNAL_TOO_HIGH
        public DefaultUnits Unit { get; set; }              //enumeration; 1 byte ;IMPERIAL, METRIC
        public DepthDetectionTypeMode DepthDetectionTypeMode { get; set; }  //enumeration
        public GPSStatus GPSStatus { get; set; }            //enumeration; NOT_AVAILABLE, FAULT_DETECTED, AVAILABLE
        public double GPSLatitude { get; set; }             //double
        public double GPSLongitude { get; set; }            //double
        public byte NumberOfGPSSatellites { get; set; }     //unsigned char
        public sbyte PointOfInterest { get; set; }          //signed char
        public TriggerReleaseStatus TriggerRelease { get; set; }// Enumeration
        public CalibrationTestStatus CalibrationTest { get; set; } //Enumeration
        public BluetoothCommunicationMode BluetoothCommunicationMode { get; set; }//Enumeration

        /// <summary>
        /// FaultCode starts as three NUL chars; these encode to zero bytes, and GetEntry prints
        /// them as an empty fault code.
        /// </summary>
        public LogEntry()
        {
            FaultCode = new char[3];
        }

        /// <summary>
        /// Layout: bytes 0-7 latitude, 8-15 longitude, 16-19 time, 20-23 current, 24-27 depth,
        /// 28-30 fault code, 31-49 the single-byte fields with NumericScale in 38-39, and 50-51
        /// left zero. The 52 bytes encode to 72 Base64 chars ending in "==", because 52 is 17 full
        /// 3-byte groups plus one byte.
        /// </summary>
        public string ConvertToBase64()
        {
            var ReturnArray = new byte[52];
            byte[] tempArray = new byte[2];

            //8byte Values
            byte[] tempArray3 = new byte[3];
            byte[] tempArray4 = new byte[4];
            byte[] tempArray8 = new byte[8];
            // BitConverter writes in the machine's byte order, little-endian on common platforms;
            // the reader uses BitConverter too, so records round-trip between machines of the same
            // byte order.
            tempArray8 = BitConverter.GetBytes(GPSLatitude);
            tempArray8.CopyTo(ReturnArray, 0);
            tempArray8 = BitConverter.GetBytes(GPSLongitude);
            tempArray8.CopyTo(ReturnArray, 8);

            //4byte Values
            //(16)
            BitConverter.GetBytes(UTCDateAndTime).CopyTo(ReturnArray, 16);
            tempArray4 = BitConverter.GetBytes(Current);
            tempArray4.CopyTo(ReturnArray, 20);
            tempArray4 = BitConverter.GetBytes(Depth);
            tempArray4.CopyTo(ReturnArray, 24);

            //3byte Values
            tempArray3 = System.Text.Encoding.ASCII.GetBytes(FaultCode);
            // ASCII encoding turns any char above 127 into '?', so a non-ASCII fault code does not
            // round-trip.
            Array.Copy(tempArray3, 0, ReturnArray, 28, 3);

            //1byte Values
            ReturnArray[31] = (byte)HealthCheck;
            ReturnArray[32] = BatteryPercentage;
            ReturnArray[33] = (byte)Hazard;
            ReturnArray[34] = (byte)SwingAlert;

            ReturnArray[35] = ((byte)DetectionMode);
            ReturnArray[36] = ((byte)DetectionFrequency);
            ReturnArray[37] = LocatorScale;

            //2byte
            tempArray = BitConverter.GetBytes(NumericScale);
            tempArray.CopyTo(ReturnArray, 38);

            //1byte Values
            ReturnArray[40] = (byte)OverloadProtection;

            ReturnArray[41] = (byte)Unit;
            ReturnArray[42] = (byte)DepthDetectionTypeMode;
            ReturnArray[43] = (byte)GPSStatus;
            ReturnArray[44] = NumberOfGPSSatellites;
            // The cast keeps the bit pattern: -1 is stored as 0xFF, and the reader's cast to sbyte
            // turns it back into -1.
            ReturnArray[45] = (byte)PointOfInterest;
            ReturnArray[46] = (byte)TriggerRelease;
            ReturnArray[47] = (byte)CalibrationTest;
            ReturnArray[48] = (byte)BluetoothCommunicationMode;
            // DepthStatus is placed last at 49, even though GetEntry prints it near the top.
            ReturnArray[49] = (byte)DepthStatus;

            return Convert.ToBase64String(ReturnArray);
        }

        /// <summary>
        /// Appends one "Label: value" line per field in a fixed order, each ending in
        /// Environment.NewLine; floats and doubles use the current culture's number format.
        /// </summary>
        public string GetEntry()
        {
            string returnVal = String.Empty;

            returnVal += String.Format("GPS Latitude: {0}", GPSLatitude) + Environment.NewLine;
            returnVal += String.Format("GPS Longitude: {0}", GPSLongitude) + Environment.NewLine;
            returnVal += String.Format("UTC Date and Time: {0}", UnixTime.convertFromUnix(UTCDateAndTime)) + Environment.NewLine;
            returnVal += String.Format("Current: {0}", Current) + Environment.NewLine;
            returnVal += String.Format("Depth: {0}", Depth) + Environment.NewLine;
            returnVal += String.Format("Depth Status: {0}", DepthStatus.ToString()) + Environment.NewLine;

            string FaultCodeString = new string(FaultCode);
            // The Contains check is needed because IndexOf gives -1 when there is no NUL, and
            // Remove(-1) throws. For example, {'E','1','\0'} prints as "E1" and three NULs print
            // as an empty string.
            if (FaultCodeString.Contains("\0"))
                FaultCodeString = FaultCodeString.Remove(FaultCodeString.IndexOf("\0"));
            returnVal += String.Format("Fault Code: {0}", FaultCodeString) + Environment.NewLine;

            returnVal += String.Format("Health Check Status: {0}", HealthCheck.ToString()) + Environment.NewLine;
            returnVal += String.Format("Battery Percentage: {0}", BatteryPercentage) + Environment.NewLine;
            returnVal += String.Format("Hazard: {0}", Hazard.ToString()) + Environment.NewLine;
            returnVal += String.Format("Swing Alert: {0}", SwingAlert.ToString()) + Environment.NewLine;
            returnVal += String.Format("Detection Mode: {0}", DetectionMode.ToString()) + Environment.NewLine;
            returnVal += String.Format("Detection Frequency: {0}", DetectionFrequency.ToString()) + Environment.NewLine;
            returnVal += String.Format("Locator Scale: {0}", LocatorScale.ToString()) + Environment.NewLine;
            returnVal += String.Format("Numeric Scale: {0}", NumericScale.ToString()) + Environment.NewLine;
            returnVal += String.Format("Overload Protection: {0}", OverloadProtection.ToString()) + Environment.NewLine;
            returnVal += String.Format("Unit: {0}", Unit.ToString()) + Environment.NewLine;
            returnVal += String.Format("Depth Detection Type Mode: {0}", DepthDetectionTypeMode.ToString()) + Environment.NewLine;
            returnVal += String.Format("GPS Status: {0}", GPSStatus.ToString()) + Environment.NewLine;
            returnVal += String.Format("Number Of GPS Satellites: {0}", NumberOfGPSSatellites) + Environment.NewLine;
            // Printed as a signed value, so a stored 0xFF shows as -1.
            returnVal += String.Format("Point Of Interest: {0}", PointOfInterest) + Environment.NewLine;
            returnVal += String.Format("Trigger Release: {0}", TriggerRelease.ToString()) + Environment.NewLine;
            returnVal += String.Format("Calibration Test: {0}", CalibrationTest.ToString()) + Environment.NewLine;
            returnVal += String.Format("BT Comms Mode: {0}", BluetoothCommunicationMode.ToString()) + Environment.NewLine;

            return returnVal;

        }

        /// <summary>
        /// Convert.FromBase64String throws FormatException on text that isn't valid Base64;
        /// otherwise the decoded bytes replace every field through ReadLogEntryFromByteArray.
        /// </summary>
        public void ConvertFromBase64(string inputString)
        {
            byte[] vals = Convert.FromBase64String(inputString);
            ReadLogEntryFromByteArray(vals);
        }

        /// <summary>
        /// Needs at least 50 bytes, or Array.Copy or indexing throws partway through and leaves
        /// earlier fields already overwritten. Bytes 50-51 are ignored. The enum casts do no range
        /// check, so byte 7 at offset 33 gives a Hazard value that ToString prints as "7".
        /// </summary>
        public void ReadLogEntryFromByteArray(byte[] logEntryByteArray)
        {
            //Byte index of each parameter
            byte[] TwoByte = new byte[2];
            byte[] ThreeByte = new byte[3];
            byte[] FourByte = new byte[4];
            byte[] EightByte = new byte[8];
            // A "---" placeholder, used only when all three fault bytes are zero.
            char[] errorCode = new char[3] { '-', '-', '-' };

            Array.Copy(logEntryByteArray, 0, EightByte, 0, 8);
            GPSLatitude = BitConverter.ToDouble(EightByte, 0);
            Array.Copy(logEntryByteArray, 8, EightByte, 0, 8);
            GPSLongitude = BitConverter.ToDouble(EightByte, 0);
            Array.Copy(logEntryByteArray, 16, FourByte, 0, 4);
            UTCDateAndTime = BitConverter.ToUInt32(FourByte, 0);
            Array.Copy(logEntryByteArray, 20, FourByte, 0, 4);
            Current = BitConverter.ToSingle(FourByte, 0);
            Array.Copy(logEntryByteArray, 24, FourByte, 0, 4);
            Depth = BitConverter.ToSingle(FourByte, 0);
            Array.Copy(logEntryByteArray, 28, ThreeByte, 0, 3);

            // An entry packed with the constructor's default NUL fault code therefore reads back
            // as "---", and if packed again it writes dash bytes, not zeros.
            if (ThreeByte[0] == 0x00 && ThreeByte[1] == 0x00 && ThreeByte[2] == 0x00)
            {
                // If the fault code is empty, that means it's null for the CDL3
                FaultCode = errorCode;
            }
            else
            {
                // A partly zero code such as 'E','1',0 keeps its NUL here; GetEntry trims it for
                // display.
                FaultCode = System.Text.Encoding.ASCII.GetChars(ThreeByte);
            }

            HealthCheck = (HealthCheckStatus)logEntryByteArray[31];
            BatteryPercentage = logEntryByteArray[32];
            Hazard = (HazardStatus)logEntryByteArray[33];
            SwingAlert = (SwingAlertStatus)logEntryByteArray[34];
            DetectionMode = (DetectionMode)logEntryByteArray[35];
            DetectionFrequency = (DetectionFrequency)logEntryByteArray[36];
            LocatorScale = logEntryByteArray[37];
            Array.Copy(logEntryByteArray, 38, TwoByte, 0, 2);
            NumericScale = BitConverter.ToUInt16(TwoByte, 0);
            OverloadProtection = (OverloadProtectionStatus)logEntryByteArray[40];
            Unit = (DefaultUnits)logEntryByteArray[41];
            DepthDetectionTypeMode = (DepthDetectionTypeMode)logEntryByteArray[42];
            GPSStatus = (GPSStatus)logEntryByteArray[43];
            NumberOfGPSSatellites = logEntryByteArray[44];
            // Reinterprets the stored byte as signed, reversing the cast in ConvertToBase64.
            PointOfInterest = (sbyte)logEntryByteArray[45];
            TriggerRelease = (TriggerReleaseStatus)logEntryByteArray[46];
            CalibrationTest = (CalibrationTestStatus)logEntryByteArray[47];
            BluetoothCommunicationMode = (BluetoothCommunicationMode)logEntryByteArray[48];
            DepthStatus = (DepthStatus)logEntryByteArray[49];
        }

    }
}
