/*
 * Holds one locator log, made of ten header values plus a list of readings, and converts it
 * between a fixed CSV layout and several export formats. The four CSV writers (to a file or to a
 * string, with a fixed separator or a culture's list separator) each emit a "sep=" row, ten
 * labelled header rows, a column-title row and one 13-field row per reading. The two parsers walk
 * that same layout by row position, overwrite the header properties and append to lines. The map
 * exporters (Google Maps HTML, KML, GPX) first call getCentreLatLong, which also serves as their
 * test that some reading has a usable fix, and then write only readings whose latitude and
 * longitude are both present and not both zero. writeCustomCsvFile instead lets a CustomCsvFormat
 * choose which header values and body columns appear and in what order.
 */
using CalbeRel.LocatorUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Text;

namespace CalbeRel.Locators
{
    /// <summary>
    /// An instance is filled either by one of the read methods or by the caller setting the
    /// properties and adding to lines, and is then exported. No method here resets its state.
    /// </summary>
    public class IseriesFile
    {
        /// <summary>
        /// Header values, one per labelled header row. The CSV writers print each after its label,
        /// and the parsers take each from the second field of the row whose label matches.
        /// </summary>
        public string transferredBy { get; set; }
        /// <summary>
        /// The fixed-format writers store this with seconds (HH:mm:ss) and a four-digit year, and
        /// the parsers read it back with en-GB rules. The culture writers use the culture's "d" and
        /// "T" patterns instead.
        /// </summary>
        public DateTime transferDateTime  { get; set; }
        /// <summary>
        /// Every CSV writer stores only hours and minutes for this value, so its seconds do not
        /// survive a write followed by a read. The fixed-format writers also shorten its year to
        /// two digits.
        /// </summary>
        public DateTime rtcDateTime  { get; set; }
        /// <summary>
        /// Set only by the parsers, from the Date field of the first reading row. It holds two
        /// digits each for day, month and year minus 2000. It becomes an empty string when that
        /// date fails to parse, and it is left as it was when the file has no reading row.
        /// </summary>
        public string fileDateString { get; set; }
        /// <summary>
        /// Parsed with int.Parse, so a non-numeric value in this row makes the parser throw rather
        /// than return false. The same applies to the start address and length below.
        /// </summary>
        public int    fileIndex { get; set; }
        public int    fileStartAddress  { get; set; }
        public int    fileLength  { get; set; }
        public string serialNumber  { get; set; }
        public string userID  { get; set; }
        public string firmwareVersion  { get; set; }
        public string model { get; set; }
        /// <summary>
        /// The parsers append to this list without clearing it, so a second read on the same
        /// instance adds its readings after the earlier ones. The exporters walk it in list order.
        /// </summary>
        public List<IseriesFileLine> lines = new List<IseriesFileLine>();

        /// <summary>
        /// Produces day and month as two digits each, then either the year minus 2000 in two digits
        /// or the full four-digit year. The day comes first, which is what the parsers' en-GB date
        /// rules expect. The starting value is returned only if formatting throws.
        /// </summary>
        private string dateToUkDateString(DateTime dt, bool twoDigitYear)
        {
            string s = "01/01/0001";

            try
            {
                if (twoDigitYear)
                {
                    // The year minus 2000 is padded to at least two digits, so a year past 2099
                    // gives three digits and a year before 2000 gives a negative number.
                    s = String.Format("{0:00}/{1:00}/{2:00}", dt.Day, dt.Month, dt.Year - 2000);
                }
                else
                {
                    s = String.Format("{0:00}/{1:00}/{2:0000}", dt.Day, dt.Month, dt.Year);
                }
            }
            catch
            {

            }
            return s;
        }

        /// <summary>
        /// Writes the log in the layout that ExtractLogFileData reads back: ten header rows, one
        /// column-title row, then one row per reading. Fields are joined with sep, which the
        /// leading "sep=" row announces. Depth and coordinates use the invariant '.' decimal mark.
        /// </summary>
        public bool writeCsvFile(string filename, string sep = ",")
        {
            // Creates the file, or overwrites an existing one, using StreamWriter's default UTF-8
            // encoding.
            StreamWriter sw = new StreamWriter(filename);

            // Tell Excel to use our separator char
            sw.WriteLine("sep=" + sep);

            // The parsers find header rows by position and compare each label exactly, returning
            // false on any mismatch. The labels and their order here must therefore stay in step
            // with ExtractLogFileData.
            sw.WriteLine("Transferred By" + sep + transferredBy);
            // The date and time go into separate fields and are joined with a space when parsed.
            // Here the date has a four-digit year and the time keeps seconds, while the RTC row
            // below uses a two-digit year and no seconds.
            sw.WriteLine("Transfer Date" + sep + dateToUkDateString(transferDateTime, false) + sep + "Transfer Time" + sep + transferDateTime.ToString("HH:mm:ss"));
            sw.WriteLine("RTC Date" + sep + dateToUkDateString(rtcDateTime, true) + sep + "RTC Time" + sep + rtcDateTime.ToString("HH:mm"));
            sw.WriteLine("FileIndex" + sep + fileIndex);
            sw.WriteLine("FileStartAddr" + sep + fileStartAddress);
            sw.WriteLine("FileLength" + sep + fileLength);
            sw.WriteLine("SerialNo" + sep + serialNumber);
            sw.WriteLine("UserID" + sep + userID);
            sw.WriteLine("Firmware Ver" + sep + firmwareVersion);
            sw.WriteLine("Model" + sep + model);
            // The column-title row names the 13 fields that each reading row gets. The parsers
            // never check this row; they simply start reading at the row after it.
            sw.WriteLine("Time" + sep + "Date" + sep + "Cal Due" + sep + "EST"
                + sep + "Battery(0-9)" + sep + "Mode" + sep + "Signal" + sep + "Hazard"
                + sep + "Unit" + sep + "Line/Sonde" + sep 
                + "Depth" + sep + "Latitude" + sep + "Longitude");


            foreach (IseriesFileLine ifl in lines)
            {
                // Time is written before date. The parsers join field 1 and field 0 in
                // date-then-time order before parsing.
                sw.Write(ifl.logDateTime.ToString("HH:mm:ss") + sep);
                sw.Write(dateToUkDateString(ifl.logDateTime, true) + sep);
                // Cal due and signal are padded to two digits, so 7 becomes "07". int.Parse reads
                // "07" back as 7.
                sw.Write(ifl.calDueMonths.ToString("00") + sep);
                sw.Write(ifl.estPerformed + sep);
                sw.Write(ifl.batteryLevel + sep);
                // The mode code is replaced by its display name. After a write and a read, the
                // reading's mode therefore holds the name rather than the code, and getModeName
                // passes a name through unchanged.
                sw.Write(getModeName(ifl.mode) + sep);
                sw.Write(ifl.signal.ToString("00") + sep);
                // Written as Yes or No. The parsers treat only a case-insensitive "yes" as true,
                // and anything else as false.
                if (ifl.hazard)
                    sw.Write("Yes" + sep);
                else
                    sw.Write("No" + sep);
                sw.Write(ifl.unit + sep);
                sw.Write(ifl.lineOrSonde + sep);

                // A missing depth is written as "---", which fails double.Parse on read and so
                // comes back as null. Invariant formatting keeps '.' as the decimal mark, so a ','
                // separator cannot split the number.
                if (ifl.depth.HasValue)
                    sw.Write(ifl.depth.Value.ToString(CultureInfo.InvariantCulture) + sep);
                else
                    sw.Write("---" + sep);

                // The degreesToNmea value is padded to four integer digits with an explicit sign,
                // so 5130.5 becomes "+5130.5000" and -12.25 becomes "-0012.2500". A missing
                // latitude leaves an empty field, which fails to parse on read and stays null.
                if (ifl.latitude.HasValue)
                    sw.Write(LocatorFunctions.degreesToNmea(ifl.latitude).ToString("+0000.0000;-0000.0000", 
                        CultureInfo.InvariantCulture.NumberFormat) + sep);
                else
                    sw.Write(sep);

                // Longitude is padded to five integer digits and is the last field, so no
                // separator follows it. When it is missing, the row simply ends with the separator
                // written after latitude.
                if (ifl.longitude.HasValue)
                    sw.Write(LocatorFunctions.degreesToNmea(ifl.longitude).ToString("+00000.0000;-00000.0000", 
                        CultureInfo.InvariantCulture.NumberFormat));
                else
                    sw.Write("");

                // Ends the reading row. LoadISeriesFileContents splits on either CRLF or LF, so
                // the writer's NewLine setting does not affect reading the file back.
                sw.WriteLine("");
            }
            // The result is always true. A failure to open or write surfaces as an exception from
            // StreamWriter, not as a false return.
            sw.Close();
            return true;
        }


        /// <summary>
        /// Uses the same row layout as writeCsvFile, but fields are joined with the culture's list
        /// separator. Dates and times use the culture's short date ("d") and long time ("T")
        /// patterns, which ExtractLogFileDataUsingCulture reads back with ParseExact against those
        /// same patterns.
        /// </summary>
        public bool writeCsvFileUsingCulture(string filename, CultureInfo culture)
        {
            StreamWriter sw = new StreamWriter(filename);

            // A list separator can be longer than one character. ExtractLogFileDataUsingCulture
            // splits only on its first character.
            string usedSep = culture.TextInfo.ListSeparator;

            // Tell Excel to use our separator char
            sw.WriteLine("sep=" + usedSep);

            sw.WriteLine("Transferred By" + usedSep + transferredBy);
            // The transfer time uses "T", but the RTC time keeps the fixed "HH:mm" pattern. The
            // culture parser expects exactly these two patterns, so changing either here requires
            // changing the matching ParseExact call.
            sw.WriteLine("Transfer Date" + usedSep + transferDateTime.ToString("d",culture) + usedSep + "Transfer Time" + usedSep + transferDateTime.ToString("T",culture));
            sw.WriteLine("RTC Date" + usedSep + rtcDateTime.ToString("d", culture) + usedSep + "RTC Time" + usedSep + rtcDateTime.ToString("HH:mm", culture));
            sw.WriteLine("FileIndex" + usedSep + fileIndex);
            sw.WriteLine("FileStartAddr" + usedSep + fileStartAddress);
            sw.WriteLine("FileLength" + usedSep + fileLength);
            sw.WriteLine("SerialNo" + usedSep + serialNumber);
            sw.WriteLine("UserID" + usedSep + userID);
            sw.WriteLine("Firmware Ver" + usedSep + firmwareVersion);
            sw.WriteLine("Model" + usedSep + model);
            sw.WriteLine("Time" + usedSep + "Date" + usedSep + "Cal Due" + usedSep + "EST"
                + usedSep + "Battery(0-9)" + usedSep + "Mode" + usedSep + "Signal" + usedSep + "Hazard"
                + usedSep + "Unit" + usedSep + "Line/Sonde" + usedSep 
                + "Depth" + usedSep + "Latitude" + usedSep + "Longitude");


            foreach (IseriesFileLine ifl in lines)
            {
                // Time and date are written in one call, still time first, to match the field
                // order both parsers expect.
                sw.Write(ifl.logDateTime.ToString("T", culture) + usedSep + ifl.logDateTime.ToString("d", culture) + usedSep);
                sw.Write(ifl.calDueMonths.ToString("00") + usedSep);
                sw.Write(ifl.estPerformed + usedSep);
                sw.Write(ifl.batteryLevel + usedSep);
                sw.Write(getModeName(ifl.mode) + usedSep);
                sw.Write(ifl.signal.ToString("00") + usedSep);

                if (ifl.hazard)
                    sw.Write("Yes" + usedSep);
                else
                    sw.Write("No" + usedSep);
                sw.Write(ifl.unit + usedSep);
                sw.Write(ifl.lineOrSonde + usedSep);

                if (ifl.depth.HasValue)
                    sw.Write(ifl.depth + usedSep);
                else
                    sw.Write("---" + usedSep);

                // Coordinates use the culture's number format, so the decimal mark follows the
                // culture. The culture parser reads them with the same culture.
                if (ifl.latitude.HasValue)
                    sw.Write(LocatorFunctions.degreesToNmea(ifl.latitude).ToString("+0000.0000;-0000.0000",
                        culture.NumberFormat) + usedSep);
                else
                    sw.Write(usedSep);

                if (ifl.longitude.HasValue)
                    sw.Write(LocatorFunctions.degreesToNmea(ifl.longitude).ToString("+00000.0000;-00000.0000",
                        culture.NumberFormat));
                else
                    sw.Write("");

                sw.WriteLine("");
            }
            sw.Close();
            return true;
        }

        private static string jsStringEncode(string value)
        {
            if (value == null) return "";
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c < 0x20 || c == '\'' || c == '"' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends CRLF whatever the platform, so the string-building CSV methods always produce
        /// CRLF line ends.
        /// </summary>
        private string addNewLine(string s)
        {
            string str = s + "\r\n";
            return str;
        }

        /// <summary>
        /// In-memory copy of the writeCsvFile layout, always joined with ','.
        /// </summary>
        public string getCsvFileString()
        {
            string sOut = "";
            sOut += addNewLine("sep=,");
            sOut += addNewLine("Transferred By," + transferredBy);
            sOut += addNewLine("Transfer Date," + dateToUkDateString(transferDateTime, false) + ",Transfer Time," + transferDateTime.ToString("HH:mm:ss"));
            sOut += addNewLine("RTC Date," + dateToUkDateString(rtcDateTime, true) + ",RTC Time," + rtcDateTime.ToString("HH:mm"));
            sOut += addNewLine("FileIndex," + fileIndex);
            sOut += addNewLine("FileStartAddr," + fileStartAddress);
            sOut += addNewLine("FileLength," + fileLength);
            sOut += addNewLine("SerialNo," + serialNumber);
            sOut += addNewLine("UserID," + userID);
            sOut += addNewLine("Firmware Ver," + firmwareVersion);
            sOut += addNewLine("Model," + model);
            sOut += addNewLine("Time,Date,Cal Due,EST,Battery(0-9),Mode,Signal,Hazard,Unit,Line/Sonde,Depth,Latitude,Longitude");
            // Each reading row matches writeCsvFile field for field, including time before date
            // and the NMEA-style coordinates.
            foreach (IseriesFileLine ifl in lines)
            {
                sOut += ifl.logDateTime.ToString("HH:mm:ss") + ",";
                sOut += dateToUkDateString(ifl.logDateTime, true) + ",";
                sOut += ifl.calDueMonths.ToString("00") + ",";
                sOut += ifl.estPerformed + ",";
                sOut += ifl.batteryLevel + ",";
                sOut += getModeName(ifl.mode) + ",";
                sOut += ifl.signal.ToString("00") + ",";
                if (ifl.hazard) sOut += "Yes,"; else sOut += "No,";
                sOut += ifl.unit + ",";
                sOut += ifl.lineOrSonde + ",";
                if (ifl.depth.HasValue)
                {
                    sOut += ifl.depth.Value.ToString(CultureInfo.InvariantCulture) + ",";
                }
                else
                {
                    // Depth is null in this branch, and concatenating a null double? adds nothing,
                    // so the field written is just "---".
                    sOut += ifl.depth + "---,";
                }
                
                if (ifl.latitude.HasValue)
                    sOut += LocatorFunctions.degreesToNmea(ifl.latitude).ToString("+0000.0000;-0000.0000", 
                        CultureInfo.InvariantCulture.NumberFormat) + ",";
                else
                    sOut += ",";
                if (ifl.longitude.HasValue)
                    sOut += LocatorFunctions.degreesToNmea(ifl.longitude).ToString("+00000.0000;-00000.0000",
                        CultureInfo.InvariantCulture.NumberFormat);
                else
                    sOut += "";
                // addNewLine("") contributes only the CRLF that ends the row.
                sOut += addNewLine("");
            }

            return sOut;
        }

        /// <summary>
        /// This is the string counterpart of writeCsvFileUsingCulture. It uses the same separator
        /// and date and time patterns, with CRLF line ends.
        /// </summary>
        public string getCsvFileStringUsingCulture(CultureInfo culture)
        {
            string sOut = "";
            string usedSep = culture.TextInfo.ListSeparator;
            
            sOut += addNewLine("sep=" + usedSep);
            sOut += addNewLine("Transferred By" + usedSep + transferredBy);
            sOut += addNewLine("Transfer Date" + usedSep + transferDateTime.ToString("d",culture) + usedSep + "Transfer Time" + usedSep + transferDateTime.ToString("T",culture));
            sOut += addNewLine("RTC Date" + usedSep + rtcDateTime.ToString("d", culture) + usedSep + "RTC Time" + usedSep + rtcDateTime.ToString("HH:mm",culture));
            sOut += addNewLine("FileIndex" + usedSep + fileIndex);
            sOut += addNewLine("FileStartAddr" + usedSep + fileStartAddress);
            sOut += addNewLine("FileLength" + usedSep + fileLength);
            sOut += addNewLine("SerialNo" + usedSep + serialNumber);
            sOut += addNewLine("UserID" + usedSep + userID);
            sOut += addNewLine("Firmware Ver" + usedSep + firmwareVersion);
            sOut += addNewLine("Model" + usedSep + model);
            sOut += addNewLine("Time" + usedSep + "Date" + usedSep + "Cal Due" + usedSep + "EST"
                + usedSep + "Battery(0-9)" + usedSep + "Mode" + usedSep + "Signal" + usedSep + "Hazard"
                + usedSep + "Unit" + usedSep + "Line/Sonde" + usedSep 
                + "Depth" + usedSep + "Latitude" + usedSep + "Longitude");

            foreach (IseriesFileLine ifl in lines)
            {
                sOut += ifl.logDateTime.ToString("T",culture) + usedSep + ifl.logDateTime.ToString("d", culture) + usedSep;
                sOut += ifl.calDueMonths.ToString("00") + usedSep;
                sOut += ifl.estPerformed + usedSep;
                sOut += ifl.batteryLevel + usedSep;
                sOut += getModeName(ifl.mode) + usedSep;
                sOut += ifl.signal.ToString("00") + usedSep;

                if (ifl.hazard) sOut += "Yes" + usedSep; else sOut += "No" + usedSep;
                sOut += ifl.unit + usedSep;
                sOut += ifl.lineOrSonde + usedSep;
                if (ifl.depth.HasValue)
                {
                    sOut += ifl.depth + usedSep;
                }
                else
                {
                    // As in getCsvFileString, the null depth adds nothing here, so the field is
                    // "---".
                    sOut += ifl.depth + "---" + usedSep;
                }

                // Coordinates in this string are formatted with the invariant culture, so the
                // decimal mark is always '.' whatever culture is passed.
                if (ifl.latitude.HasValue)
                    sOut += LocatorFunctions.degreesToNmea(ifl.latitude).ToString("+0000.0000;-0000.0000",
                        CultureInfo.InvariantCulture.NumberFormat) + usedSep;
                else
                    sOut += usedSep;
                if (ifl.longitude.HasValue)
                    sOut += LocatorFunctions.degreesToNmea(ifl.longitude).ToString("+00000.0000;-00000.0000",
                        CultureInfo.InvariantCulture.NumberFormat);
                else
                    sOut += "";
                sOut += addNewLine("");
            }

            return sOut;
        }

        /// <summary>
        /// Maps a mode code to its display name. The digit codes 0 to 6 and the letter codes A to G
        /// map pairwise onto the same seven names, so 0 and A both give Power and 6 and G both give
        /// 640Hz. Any other value, including a name already produced here, is returned unchanged,
        /// so applying it to its own output gives that output back.
        /// </summary>
        private string getModeName(string mode)
        {
            string sOut = "";

            switch (mode)
            {
                case "0":
                    sOut = "Power";
                    break;
                case "1":
                    sOut = "Radio";
                    break;
                case "2":
                    sOut = "8KHz";
                    break;
                case "3":
                    sOut = "33KHz";
                    break;
                case "4":
                    sOut = "Auto";
                    break;
                case "5":
                    sOut = "512Hz";
                    break;
                case "6":
                    sOut = "640Hz";
                    break;
                case "A":
                    sOut = "Power";
                    break;
                case "B":
                    sOut = "Radio";
                    break;
                case "C":
                    sOut = "8KHz";
                    break;
                case "D":
                    sOut = "33KHz";
                    break;
                case "E":
                    sOut = "Auto";
                    break;
                case "F":
                    sOut = "512Hz";
                    break;
                case "G":
                    sOut = "640Hz";
                    break;

                default:
                    sOut = mode;
                    break;
            }

            return sOut;
        }

        /// <summary>
        /// Maps a model code from "0" to "7" onto a model name, so "5" gives "750". Any other value
        /// is returned unchanged.
        /// </summary>
        private string getModelName(string modelId)
        {
            string sOut = "";

            switch (modelId)
            {
                case "0":
                    sOut = "600";
                    break;
                case "1":
                    sOut = "650";
                    break;
                case "2":
                    sOut = "600xf";
                    break;
                case "3":
                    sOut = "650xf";
                    break;
                case "4":
                    sOut = "700";
                    break;
                case "5":
                    sOut = "750";
                    break;
                case "6":
                    sOut = "700xf";
                    break;
                case "7":
                    sOut = "750xf";
                    break;
                default:
                    sOut = modelId;
                    break;
            }

            return sOut;
        }

        /// <summary>
        /// Reads only the first eleven lines ("sep=" row and ten header rows), for the header values.
        /// A file with fewer than eleven lines, or one that cannot be opened, returns false. No
        /// readings are loaded.
        /// </summary>
        public bool readCsvFileHeader(string filename)
        {
            string[] headerLines = new string[11];

            try
            {
                using (var sr = new StreamReader(filename))
                {
                    for (int i = 0; i < 11; i++)
                    {
                        string s = sr.ReadLine();

                        // A null from ReadLine means the file ended before eleven lines were read.
                        if (s == null) return false;
                        headerLines[i] = s;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            // The return value is ignored on purpose. With only eleven lines, ExtractLogFileData
            // fills the header and then returns false at its twelve-row check, which is the
            // expected outcome here. This call is outside the try, so a malformed header date or
            // integer throws out of readCsvFileHeader.
            ExtractLogFileData(headerLines); 
            return true;
        }

        /// <summary>
        /// Loads the whole file, then parses it with the fixed rules of ExtractLogFileData: ',' or
        /// ';' separators and en-GB dates. Returns false when the file cannot be read or its layout
        /// does not match. A malformed header date or integer throws instead.
        /// </summary>
        public bool readCsvFile(string filename)
        {
            string[] iSeriesFileContents;
            bool rval;

            LoadISeriesFileContents(filename, out iSeriesFileContents, out rval);

            if(rval == true)
            {
                try
                {
                    // ExtractLogFileData can return false after it has already overwritten header
                    // properties or appended some readings.
                    rval = ExtractLogFileData(iSeriesFileContents);
                }
                catch (Exception ex)
                {
                    rval = false;
                    throw ex;
                }
            }

            return rval;
        }

        /// <summary>
        /// Works like readCsvFile, but parses with the given culture's list separator and date
        /// patterns. It is meant for files written by writeCsvFileUsingCulture or
        /// getCsvFileStringUsingCulture with the same culture.
        /// </summary>
        public bool readCsvFileUsingCulture(string filename, CultureInfo culture)
        {
            string[] iSeriesFileContents;
            bool rval;

            LoadISeriesFileContents(filename, out iSeriesFileContents, out rval);

            if (rval == true)
            {
                try
                {
                    rval = ExtractLogFileDataUsingCulture(iSeriesFileContents,culture);
                }
                catch (Exception ex)
                {
                    rval = false;
                    throw ex;
                }
            }

            return rval;
        }

        /// <summary>
        /// Reads the whole file and splits it into lines. returnValue is false only when opening or
        /// reading throws, and csvLines is then an empty array. A file that ends in a line break
        /// yields a final empty string, which the parsers skip as a short row.
        /// </summary>
        private void LoadISeriesFileContents(string filename, out string[] csvLines, out bool returnValue)
        {
            csvLines = new string[0];
            returnValue = false;

            try
            {
                using (var sr = new StreamReader(filename))
                {
                    var contents = sr.ReadToEnd();
                    // "\r\n" is listed before "\n" so that a CRLF pair counts as one break and no
                    // stray '\r' is left at the end of a line.
                    csvLines = contents.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                }
                returnValue = true;
            }
            catch (Exception)
            {
                returnValue = false;
            }
        }

        /// <summary>
        /// Parses the fixed layout by row position: an optional sep= row, ten header rows each
        /// checked for its exact label, the column-title row, then readings from index 11 onward.
        /// It returns false on a wrong label, too few fields or too few rows. Header date and
        /// integer errors throw. A reading row that fails to parse ends the loop with false,
        /// leaving the rows before it already in lines.
        /// </summary>
        private Boolean ExtractLogFileData(string[] csvLines)
        {
            DateTime theDate = DateTime.Now;
            int i;
            string[] splitLine;
            // en-GB parsing expects the day before the month, which matches dateToUkDateString.
            CultureInfo culture = new CultureInfo("en-GB");
            // Splitting on both characters lets output from writeCsvFile be read with either
            // separator. It also means a header value containing ',' or ';' is cut at that
            // character.
            char[] delimiterChars = { ',', ';' };

            // Check if very short file or looks wrong

            if (csvLines.Length < 10)
            {
                return false;
            }
            else
            {
                try
                {
                    splitLine = csvLines[0].Split(delimiterChars); // Look for first line being Tell Excel CSV Sep Char
                    // Dropping the sep= row makes every index below relative to the first header
                    // row, whether or not the file starts with sep=.
                    if (splitLine[0] == "sep=") csvLines = csvLines.Skip(1).ToArray();
                    
                    splitLine = csvLines[0].Split(delimiterChars);
                    // Each header row must contain at least a label and a value. Fewer fields
                    // means the file is not in this layout, so the result is false.
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "Transferred By") return false;
                    transferredBy = splitLine[1];

                    splitLine = csvLines[1].Split(delimiterChars);
                    if (splitLine.Length < 4) return false;
                    if (splitLine[0] != "Transfer Date") return false;
                    if (splitLine[2] != "Transfer Time") return false;
                    try
                    {
                        // The date and time fields are joined with a space and parsed as one
                        // value. A parse failure is turned into an exception rather than a false
                        // return.
                        transferDateTime = DateTime.Parse(splitLine[1] + " " + splitLine[3], culture.DateTimeFormat);
                    }
                    catch
                    {
                        throw new System.Exception("Bad Transfer Date/Time - Skipping file import");
                    }

                    splitLine = csvLines[2].Split(delimiterChars);
                    if (splitLine.Length < 4) return false;
                    if (splitLine[0] != "RTC Date") return false;
                    if (splitLine[2] != "RTC Time") return false;

                    try
                    {
                        // The RTC row has a two-digit year and HH:mm time, which en-GB parsing
                        // accepts in the same way.
                        rtcDateTime = DateTime.Parse(splitLine[1] + " " + splitLine[3], culture.DateTimeFormat);
                    }
                    catch
                    {
                        throw new System.Exception("Bad RTC Date/Time - Skipping file import");
                    }

                    splitLine = csvLines[3].Split(delimiterChars);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "FileIndex") return false;
                    fileIndex = int.Parse(splitLine[1]);

                    splitLine = csvLines[4].Split(delimiterChars);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "FileStartAddr") return false;
                    fileStartAddress = int.Parse(splitLine[1]);

                    splitLine = csvLines[5].Split(delimiterChars);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "FileLength") return false;
                    fileLength = int.Parse(splitLine[1]);

                    splitLine = csvLines[6].Split(delimiterChars);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "SerialNo") return false;
                    serialNumber = splitLine[1];

                    splitLine = csvLines[7].Split(delimiterChars);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "UserID") return false;
                    userID = splitLine[1];

                    splitLine = csvLines[8].Split(delimiterChars);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "Firmware Ver") return false;
                    firmwareVersion = splitLine[1];

                    splitLine = csvLines[9].Split(delimiterChars);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "Model") return false;
                    model = splitLine[1];
                }
                catch (Exception e)
                {
                    throw e;
                }

                // Fewer than twelve rows after the sep= row is dropped means there are no reading
                // rows. The header has been filled by this point, but the result is false.
                if (csvLines.Length < 12)
                {
                    return false;
                }
                else
                {
                    try
                    {
                        splitLine = csvLines[11].Split(delimiterChars);
                        // The start date comes from the Date field (index 1) of the first reading
                        // row.
                        DateTime startDate = DateTime.Parse(splitLine[1],culture.DateTimeFormat);
                        fileDateString = String.Format("{0:00}{1:00}{2:00}", startDate.Day, startDate.Month, startDate.Year - 2000);
                    }
                    catch
                    {
                        fileDateString = "";
                    }

                    try
                    {

                        // Index 10 is the column-title row and is never parsed.
                        for (i = 11; i < csvLines.Length; i++)
                        {
                            splitLine = csvLines[i].Split(delimiterChars);
                            // Rows with fewer than 11 fields are skipped without an error. These
                            // include the empty string left after the final line break.
                            if (splitLine.Length < 11)
                            {
                                continue;
                            }
                            IseriesFileLine logLine = new IseriesFileLine();
                            // The date (field 1) and time (field 0) are joined and parsed with
                            // en-GB rules. A failure here, or in any int.Parse below, jumps to the
                            // outer catch and ends the whole read with false.
                            logLine.logDateTime = DateTime.Parse(splitLine[1] + " " + splitLine[0],culture.DateTimeFormat);
                            logLine.calDueMonths = int.Parse(splitLine[2]);
                            logLine.estPerformed = splitLine[3];
                            logLine.batteryLevel = int.Parse(splitLine[4]);
                            logLine.mode = splitLine[5];
                            logLine.signal = int.Parse(splitLine[6]);
                            if (splitLine[7].ToLower() == "yes") logLine.hazard = true; else logLine.hazard = false;
                            logLine.unit = splitLine[8];
                            logLine.lineOrSonde = splitLine[9];

                            try
                            {
                                // "---" and empty text fail to parse, so the reading's depth
                                // becomes null.
                                logLine.depth = double.Parse(splitLine[10], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                logLine.depth = default(double?);
                            }

                            // Coordinates start as null and stay null unless the row has at least
                            // 13 fields. Rows with 11 or 12 fields get no location.
                            logLine.latitude = default(double?);
                            logLine.longitude = default(double?);

                            if (splitLine.Length >= 13)
                            {
                                try
                                {
                                    // If latitude parses but longitude does not, the empty catch
                                    // leaves latitude set and longitude null. The exporters then
                                    // skip that reading because they need both values.
                                    logLine.latitude = LocatorFunctions.nmeaTodegrees(double.Parse(splitLine[11], CultureInfo.InvariantCulture));
                                    logLine.longitude = LocatorFunctions.nmeaTodegrees(double.Parse(splitLine[12], CultureInfo.InvariantCulture));

                                }
                                catch
                                {

                                }
                                // A 0,0 pair counts as no fix and is cleared. A comparison
                                // involving a null side is false, so only two exact zeros trigger
                                // this.
                                if (logLine.latitude == 0 && logLine.longitude == 0)
                                {
                                    logLine.latitude = default(double?);
                                    logLine.longitude = default(double?);
                                }
                            }
                            lines.Add(logLine);
                        }
                    }
                    catch(Exception)
                    {
                        // Readings appended before the failing row stay in lines.
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Mirrors ExtractLogFileData for output from the culture writers. It splits on the first
        /// character of the culture's list separator only. It parses the transfer row with the
        /// culture's short date plus long time pattern and the RTC row with short date plus
        /// "HH:mm". It reads coordinates with the culture's number format. Row positions, label
        /// checks, the 0,0 rule and the false or throw outcomes are the same.
        /// </summary>
        private Boolean ExtractLogFileDataUsingCulture(string[] csvLines, CultureInfo culture)
        {
            DateTime theDate = DateTime.Now;
            int i;
            string[] splitLine;
            string usedSep = culture.TextInfo.ListSeparator;
            char usedSepChar = usedSep[0];

            // Check if very short file or looks wrong

            if (csvLines.Length < 10)
            {
                return false;
            }
            else
            {
                try
                {
                    splitLine = csvLines[0].Split(usedSepChar); // Look for first line being Tell Excel CSV Sep Char
                    if (splitLine[0] == "sep=") csvLines = csvLines.Skip(1).ToArray();
                    
                    splitLine = csvLines[0].Split(usedSepChar);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "Transferred By") return false;
                    transferredBy = splitLine[1];

                    splitLine = csvLines[1].Split(usedSepChar);
                    if (splitLine.Length < 4) return false;
                    if (splitLine[0] != "Transfer Date") return false;
                    if (splitLine[2] != "Transfer Time") return false;
                    try
                    {
                        // ParseExact requires the text to match the pattern exactly, so a file
                        // written under a different culture's patterns fails here and throws.
                        transferDateTime = DateTime.ParseExact(splitLine[1] + " " + splitLine[3], culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.LongTimePattern,culture);
                    }
                    catch
                    {
                        throw new System.Exception("Bad Transfer Date/Time - Skipping file import");
                    }

                    splitLine = csvLines[2].Split(usedSepChar);
                    if (splitLine.Length < 4) return false;
                    if (splitLine[0] != "RTC Date") return false;
                    if (splitLine[2] != "RTC Time") return false;

                    try
                    {
                        // The RTC pattern is the short date plus the fixed "HH:mm" that both
                        // culture writers use for this row.
                        rtcDateTime = DateTime.ParseExact(splitLine[1] + " " + splitLine[3], culture.DateTimeFormat.ShortDatePattern + " " + "HH:mm", culture);
                    }
                    catch
                    {
                        throw new System.Exception("Bad RTC Date/Time - Skipping file import");
                    }

                    splitLine = csvLines[3].Split(usedSepChar);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "FileIndex") return false;
                    fileIndex = int.Parse(splitLine[1]);

                    splitLine = csvLines[4].Split(usedSepChar);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "FileStartAddr") return false;
                    fileStartAddress = int.Parse(splitLine[1]);

                    splitLine = csvLines[5].Split(usedSepChar);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "FileLength") return false;
                    fileLength = int.Parse(splitLine[1]);

                    splitLine = csvLines[6].Split(usedSepChar);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "SerialNo") return false;
                    serialNumber = splitLine[1];

                    splitLine = csvLines[7].Split(usedSepChar);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "UserID") return false;
                    userID = splitLine[1];

                    splitLine = csvLines[8].Split(usedSepChar);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "Firmware Ver") return false;
                    firmwareVersion = splitLine[1];

                    splitLine = csvLines[9].Split(usedSepChar);
                    if (splitLine.Length < 2) return false;
                    if (splitLine[0] != "Model") return false;
                    model = splitLine[1];
                }
                catch (Exception e)
                {
                    throw e;
                }

                if (csvLines.Length < 12)
                {
                    return false;
                }
                else
                {
                    try
                    {
                        splitLine = csvLines[11].Split(usedSepChar);
                        // The start date is parsed with the given culture's date rules, taken from
                        // field 1 of the first reading row.
                        DateTime startDate = DateTime.Parse(splitLine[1],culture.DateTimeFormat);
                        fileDateString = String.Format("{0:00}{1:00}{2:00}", startDate.Day, startDate.Month, startDate.Year - 2000);
                    }
                    catch
                    {
                        fileDateString = "";
                    }

                    try
                    {

                        for (i = 11; i < csvLines.Length; i++)
                        {
                            splitLine = csvLines[i].Split(usedSepChar);
                            if (splitLine.Length < 11)
                            {
                                continue;
                            }
                            IseriesFileLine logLine = new IseriesFileLine();
                            // The reading's date and time are parsed with the culture's date rules
                            // rather than with ParseExact, so the "d" and "T" output of the
                            // writers is read without an exact pattern.
                            logLine.logDateTime = DateTime.Parse(splitLine[1] + " " + splitLine[0],culture.DateTimeFormat);
                            logLine.calDueMonths = int.Parse(splitLine[2]);
                            logLine.estPerformed = splitLine[3];
                            logLine.batteryLevel = int.Parse(splitLine[4]);
                            logLine.mode = splitLine[5];
                            logLine.signal = int.Parse(splitLine[6]);
                            if (splitLine[7].ToLower() == "yes") logLine.hazard = true; else logLine.hazard = false;
                            logLine.unit = splitLine[8];
                            logLine.lineOrSonde = splitLine[9];

                            try
                            {
                                logLine.depth = double.Parse(splitLine[10]);
                            }
                            catch
                            {
                                logLine.depth = default(double?);
                            }
                            logLine.latitude = default(double?);
                            logLine.longitude = default(double?);

                            if (splitLine.Length >= 13)
                            {
                                try
                                {
                                    // Coordinates are parsed with the given culture, matching the
                                    // number format used by writeCsvFileUsingCulture.
                                    logLine.latitude = LocatorFunctions.nmeaTodegrees(double.Parse(splitLine[11],culture));
                                    logLine.longitude = LocatorFunctions.nmeaTodegrees(double.Parse(splitLine[12],culture));

                                }
                                catch
                                {

                                }
                                // As in ExtractLogFileData, an exact 0,0 pair is cleared to null
                                // so the exporters treat the reading as having no fix.
                                if (logLine.latitude == 0 && logLine.longitude == 0)
                                {
                                    logLine.latitude = default(double?);
                                    logLine.longitude = default(double?);
                                }

                            }
                            lines.Add(logLine);
                        }
                    }
                    catch
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Finds the centre of the bounding box around all usable fixes (both values present and
        /// not both zero) and writes it to the ref arguments. It is the midpoint of the minimum and
        /// maximum, not the average: latitudes 51.0, 51.1 and 51.8 give (51.8 + 51.0) × 0.5 = 51.4.
        /// It returns false, leaving the arguments untouched, when no reading has a usable fix.
        /// </summary>
        private bool getCentreLatLong(ref double latitude, ref double longitude)
        {
            // The starting bounds lie outside any latitude or longitude in degrees, so the first
            // usable fix replaces all four of them.
            double minLat = 999;
            double maxLat = -999;
            double minLong = 999;
            double maxLong = -999;
            bool foundLocation = false;

            foreach (IseriesFileLine ifl in lines)
            {
                if ((ifl.latitude.HasValue == false) || (ifl.longitude.HasValue == false))
                {
                    continue;
                }

                if (ifl.latitude == 0 && ifl.longitude == 0)
                    continue;

                foundLocation = true;

                if (ifl.latitude < minLat)
                    minLat = (double)ifl.latitude;
                if (ifl.latitude > maxLat)
                    maxLat = (double)ifl.latitude;

                if (ifl.longitude < minLong)
                    minLong = (double)ifl.longitude;
                if (ifl.longitude > maxLong)
                    maxLong = (double)ifl.longitude;
            }

            if (foundLocation)
            {
                latitude = (maxLat + minLat) * 0.5;
                longitude = (maxLong + minLong) * 0.5;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Chooses how writeGoogleHtmlFile draws the readings. Flag and Circle give one marker per
        /// fix, with Circle using a custom icon. Line gives one polyline through all fixes in list
        /// order.
        /// </summary>
        public enum GooglePointType
        {
            Flag,
            Circle,
            Line
        }

        /// <summary>
        /// Writes a standalone HTML page that loads the Google Maps JavaScript API and draws the
        /// usable fixes on a satellite map centred on getCentreLatLong's result. It returns
        /// NoGpsData without creating the file when there is no usable fix, Exception if writing
        /// throws, and Ok otherwise.
        /// </summary>
        public ExportResult writeGoogleHtmlFile(string filename, GooglePointType pointType)
        {
            string fileTitle = "LOGiCAT Map";
            double latitude = 0;
            double longitude = 0;

            if (getCentreLatLong(ref latitude, ref longitude) == false)
                return ExportResult.NoGpsData;

            try
            {
                StreamWriter sw = new StreamWriter(filename);
                string s, markerLabel;
                // Invariant formatting keeps '.' as the decimal mark. With ',' as the decimal
                // mark, the two numbers would become four arguments to the JavaScript LatLng call.
                // Ten decimal places are written.
                string centreLatLong = String.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:0.0000000000},{1:0.0000000000}", latitude, longitude);
                sw.WriteLine("<!DOCTYPE html>");
                sw.WriteLine("<html>");
                sw.WriteLine("  <head>");
                sw.WriteLine("    <meta name=\"viewport\" content=\"initial-scale=1.0, user-scalable=no\">");
                sw.WriteLine("    <meta charset=\"utf-8\">");
                sw.WriteLine("    <title>" + fileTitle + "</title>");
                sw.WriteLine("    <style>");
                sw.WriteLine("      html, body, #map-canvas {");
                sw.WriteLine("        height: 100%;");
                sw.WriteLine("        margin: 0px;");
                sw.WriteLine("        padding: 0px");
                sw.WriteLine("      }");
                sw.WriteLine("    </style>");
                sw.WriteLine("");
                sw.WriteLine("    <script src=\"https://maps.googleapis.com/maps/api/js?v=3.exp\"></script>");
                sw.WriteLine("    <script>");
                sw.WriteLine("function initialize() {");
                sw.WriteLine("");
                sw.WriteLine("  var myCentreLatlng, myLatlng, myLabel;");
                sw.WriteLine("  myCentreLatlng = new google.maps.LatLng(" + centreLatLong + ");");
                // The zoom is fixed at 20, however widely the fixes are spread.
                sw.WriteLine("  var mapOptions = {zoom: 20, center: myCentreLatlng, mapTypeId: google.maps.MapTypeId.SATELLITE}");
                sw.WriteLine("  var map = new google.maps.Map(document.getElementById('map-canvas'), mapOptions);");
                sw.WriteLine("");

                if (pointType != GooglePointType.Line)
                {
                    foreach (IseriesFileLine ifl in lines)
                    {

                        if ((ifl.latitude.HasValue == false) || (ifl.longitude.HasValue == false))
                        {
                            continue;
                        }

                        if (ifl.latitude == 0 && ifl.longitude == 0)
                        {
                            continue;
                        }

                        // The "u" format gives a sortable universal-style pattern ending in Z. It
                        // formats the stored value without converting its time zone.
                        s = ifl.logDateTime.ToString("u");
                        // The label carries the raw serial number and mode value. It is escaped by
                        // jsStringEncode because it is placed between single quotes in the script.
                        markerLabel = String.Format("{0}, {1}, {2}", serialNumber, s, ifl.mode);
                        String thisLatLong = String.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:0.0000000000},{1:0.0000000000}", ifl.latitude, ifl.longitude);

                        sw.WriteLine("  myLabel = '" + jsStringEncode(markerLabel) + "';");
                        sw.WriteLine("  myLatlng = new google.maps.LatLng(" + thisLatLong + ");");
                        // Circle swaps the default map pin for a fixed icon image. Flag keeps the
                        // default pin.
                        if (pointType == GooglePointType.Circle)
                            sw.WriteLine("  var marker = new google.maps.Marker({position: myLatlng, map: map, title: myLabel, icon: 'http://maps.google.com/mapfiles/kml/pal4/icon57.png'});");

                        else
                            sw.WriteLine("  var marker = new google.maps.Marker({position: myLatlng, map: map, title: myLabel});");

                        sw.WriteLine("");
                    }
                }
                else
                {
                    // Each usable fix becomes one path entry followed by a comma. JavaScript array
                    // literals allow a trailing comma after the last element.
                    sw.WriteLine("var line = new google.maps.Polyline({");
                    sw.WriteLine("    path: [");

                    foreach (IseriesFileLine ifl in lines)
                    {

                        if ((ifl.latitude.HasValue == false) || (ifl.longitude.HasValue == false))
                        {
                            continue;
                        }

                        if (ifl.latitude == 0 && ifl.longitude == 0)
                        {
                            continue;
                        }

                        String thisLatLong = String.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:0.0000000000},{1:0.0000000000}", ifl.latitude, ifl.longitude);

                        sw.WriteLine("new google.maps.LatLng(" + thisLatLong + "),");
                    }
                    sw.WriteLine("    ],");

                    sw.WriteLine("    strokeColor: \"#FF0000\",");
                    sw.WriteLine("    strokeOpacity: 1.0,");
                    sw.WriteLine("    strokeWeight: 5,");
                    sw.WriteLine("    map: map");
                    sw.WriteLine("});");
                }


                sw.WriteLine("}");
                sw.WriteLine("");
                // initialize runs when the window's load event fires, after the API script in the
                // head has loaded.
                sw.WriteLine("google.maps.event.addDomListener(window, 'load', initialize);");
                sw.WriteLine("");
                sw.WriteLine("    </script>");
                sw.WriteLine("  </head>");
                sw.WriteLine("  <body>");
                sw.WriteLine("    <div id=\"map-canvas\"></div>");
                sw.WriteLine("  </body>");
                sw.WriteLine("</html>");
                sw.Close();
            }
            catch
            {
                return ExportResult.Exception;
            }
            return ExportResult.Ok;
        }

        /// <summary>
        /// Writes a KML document with one placemark per usable fix. Each placemark is named by a
        /// running counter from 0, shows a pushpin tinted by the reading's mode, and has an HTML
        /// description of the reading's fields inside CDATA. The NoGpsData, Exception and Ok
        /// outcomes are the same as in writeGoogleHtmlFile.
        /// </summary>
        public ExportResult writeKmlFile(string filename)
        {
            string fileTitle = "LOGiCAT Map";
            double latitude = 0;
            double longitude = 0;
            int placeMarkNumber = 0;

            if (getCentreLatLong(ref latitude, ref longitude) == false)
                return ExportResult.NoGpsData;

            try
            {
                StreamWriter sw = new StreamWriter(filename);
                string pinColour, isHazard, s;
                var invarCulture = CultureInfo.InvariantCulture;
                string centreLatLong = String.Format(invarCulture.NumberFormat, "{0:0.0000000000},{1:0.0000000000}", longitude, latitude);

                sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sw.WriteLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
                sw.WriteLine("<Document>");
                sw.WriteLine("<Folder>");
                sw.WriteLine("<name>" + fileTitle + "</name>");
                sw.WriteLine("");

                foreach (IseriesFileLine ifl in lines)
                {
                    String thisLatLong;

                    if ((ifl.latitude.HasValue == false) || (ifl.longitude.HasValue == false))
                    {
                        continue;
                    }

                    if (ifl.latitude == 0 && ifl.longitude == 0)
                    {
                        continue;
                    }

                    // KML coordinates are longitude first, then latitude, which is the reverse of
                    // the order used in the HTML export.
                    thisLatLong = String.Format(invarCulture.NumberFormat, "{0:0.0000000000},{1:0.0000000000}", ifl.longitude, ifl.latitude);
                    // The colour comes from LocatorModeColours, keyed by the mode value as stored
                    // on the reading.
                    pinColour = LocatorModeColours.getKmlColourString(ifl.mode);
                    if (ifl.hazard) 
                        isHazard = "Yes";
                    else
                        isHazard = "No";

                    s = ifl.logDateTime.ToString("u");

                    sw.WriteLine("<Placemark>");
                    // The counter advances only for written placemarks, so skipped readings leave
                    // no gaps in the names.
                    sw.WriteLine("<name>" + placeMarkNumber + "</name>");
                    sw.WriteLine("<Style id=\"normalPlacemark\">");
                    sw.WriteLine("<IconStyle>");
                    sw.WriteLine("<color>" + pinColour + "</color>");
                    sw.WriteLine("<colorMode>normal</colorMode>");
                    sw.WriteLine("<Icon><href>http://maps.google.com/mapfiles/kml/pushpin/wht-pushpin.png</href></Icon>");
                    sw.WriteLine("</IconStyle>");

                    sw.WriteLine("</Style>");
                    sw.WriteLine("<description>");
                    // CDATA lets the <p> and <br /> tags sit inside the description without XML
                    // escaping.
                    sw.WriteLine("<![CDATA[");
                    sw.WriteLine("<p>");
                    sw.WriteLine("Date: " + s + "<br />");
                    sw.WriteLine("Calibration Due: " + ifl.calDueMonths.ToString("00") + "<br />");
                    sw.WriteLine("EST: " + ifl.estPerformed + "<br />");
                    sw.WriteLine("Battery(0-9): " + ifl.batteryLevel + "<br />");
                    sw.WriteLine("Mode: " + ifl.mode + "<br />");
                    sw.WriteLine("Signal: " + ifl.signal.ToString("00") + "<br />");
                    sw.WriteLine("Hazard: " + isHazard + "<br />");
                    sw.WriteLine("Unit: " + ifl.unit + "<br />");
                    sw.WriteLine("Line/Sonde: " + ifl.lineOrSonde + "<br />");
                    // A null depth is written as an empty value after the label.
                    sw.WriteLine("Depth: " + ifl.depth + "<br />");
                    sw.WriteLine("</p>");
                    sw.WriteLine("]]>");
                    sw.WriteLine("</description>");
                    sw.WriteLine("<Point>");
                    sw.WriteLine("<coordinates>" + thisLatLong + "</coordinates>");
                    sw.WriteLine("</Point>");
                    sw.WriteLine("</Placemark>");
                    sw.WriteLine("");
                    placeMarkNumber++;
                }
                sw.WriteLine("</Folder>");
                sw.WriteLine("</Document>");
                sw.WriteLine("</kml>");
                sw.Close();
            }
            catch
            {
                return ExportResult.Exception;
            }
            return ExportResult.Ok;
        }

        /// <summary>
        /// Writes a GPX 1.1 track with a single segment holding one track point per usable fix, in
        /// list order. Elevation is always written as 0. The outcomes are the same as for the other
        /// map exporters.
        /// </summary>
        public ExportResult writeGpxFile(string filename)
        {
            string fileTitle = "LOGiCAT Map";
            double latitude = 0;
            double longitude = 0;
            int placeMarkNumber = 0;

            if (getCentreLatLong(ref latitude, ref longitude) == false)
                return ExportResult.NoGpsData;

            try
            {
                StreamWriter sw = new StreamWriter(filename);
                string s;

                var invarCulture = CultureInfo.InvariantCulture;
                string centreLatLong = String.Format(invarCulture.NumberFormat, "{0:0.0000000000},{1:0.0000000000}", longitude, latitude);
                // lines[0] exists here because getCentreLatLong returns true only after finding at
                // least one reading. Its time names the track even when that first reading has no
                // fix.
                s = lines[0].logDateTime.ToString("u");

                sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sw.WriteLine("<gpx");
                sw.WriteLine("  version=\"1.1\"");
                sw.WriteLine("  creator=\"LOGiCAT\"");
                sw.WriteLine("  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"");
                sw.WriteLine("  xmlns=\"http://www.topografix.com/GPX/1/1\"");
                sw.WriteLine("  xsi:schemaLocation=\"http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd\"");
                sw.WriteLine("  xmlns:gpxtpx=\"http://www.garmin.com/xmlschemas/TrackPointExtension/v1\">");
                sw.WriteLine("<trk>");
                sw.WriteLine("  <name><![CDATA[Walking " + s + "]]></name>");
                sw.WriteLine("  <time>" + s + "</time>");
                sw.WriteLine("<trkseg>");
                foreach (IseriesFileLine ifl in lines)
                {
                    String trackPoint;

                    if ((ifl.latitude.HasValue == false) || (ifl.longitude.HasValue == false))
                    {
                        continue;
                    }

                    if (ifl.latitude == 0 && ifl.longitude == 0)
                    {
                        continue;
                    }

                    s = ifl.logDateTime.ToString("u");
                    trackPoint = "<trkpt lat=\"{0}\" lon=\"{1}\"><ele>{2}</ele><time>{3}</time></trkpt>";
                    // Latitude and longitude go into attributes with eight decimal places in
                    // invariant format. The time uses the same "u" pattern as the track name.
                    trackPoint = String.Format(trackPoint, ((double)ifl.latitude).ToString("0.00000000", invarCulture.NumberFormat), ((double)ifl.longitude).ToString("0.00000000", invarCulture.NumberFormat), 0, s);

                    sw.WriteLine(trackPoint);

                    placeMarkNumber++;
                }
                sw.WriteLine("</trkseg>");
                sw.WriteLine("</trk>");
                sw.WriteLine("</gpx>");
                sw.Close();
            }
            catch
            {
                return ExportResult.Exception;
            }
            return ExportResult.Ok;
        }

        /// <summary>
        /// Writes a CSV whose header rows and columns are chosen and ordered by format. It writes
        /// one header row per recognised header field name, then a row of body labels, then one row
        /// per reading with the named values. Values use their default ToString, so dates and
        /// numbers follow the current culture, and null depth or coordinates print as empty.
        /// </summary>
        public ExportResult writeCustomCsvFile(string fileName, CustomCsvFormat format)
        {
            try
            {
                StreamWriter sw = new StreamWriter(fileName);

                // The sep= row announces the current culture's list separator, while every row
                // below is joined with format.separator.
                string usedSep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

                // Tell Excel to use our separator char
                sw.WriteLine("sep=" + usedSep);

                // Header field names missing from the switch produce no row at all, so the header
                // can have fewer rows than format.headerFields has entries.
                foreach (CustomField r in format.headerFields)
                {
                    switch (r.name)
                    {
                        case "TransferredBy":
                            sw.WriteLine(r.label + format.separator + transferredBy);
                            break;
                        case "TransferDateTime":
                            // Date and time values are written with their default ToString in the
                            // current culture, not in the en-GB layout the fixed parsers expect.
                            sw.WriteLine(r.label + format.separator +  transferDateTime);
                            break;
                        case "LocatorDateTime":
                            sw.WriteLine(r.label + format.separator +  rtcDateTime);
                            break;
                        case "FileIndex":
                            sw.WriteLine(r.label + format.separator + fileIndex);
                            break;
                        case "FileStartAddress":
                            sw.WriteLine(r.label + format.separator + fileStartAddress);
                            break;
                        case "FileLength":
                            sw.WriteLine(r.label + format.separator + fileLength);
                            break;
                        case "SerialNumber":
                            sw.WriteLine(r.label + format.separator + serialNumber);
                            break;
                        case "User":
                            sw.WriteLine(r.label + format.separator + userID);
                            break;
                        case "FirmwareVersion":
                            sw.WriteLine(r.label + format.separator + firmwareVersion);
                            break;
                        case "Model":
                            sw.WriteLine(r.label + format.separator + model);
                            break;
                        default:
                            break;
                    }
                }

                // In the label row, the separator goes only between labels.
                for (int i = 0; i < format.bodyFields.Count; i++)
                {
                    sw.Write(format.bodyFields[i].label);
                    if(i==format.bodyFields.Count-1)
                    {
                        sw.WriteLine(""); //no separator after last field
                    }
                    else
                    {
                        sw.Write(format.separator);
                    }
                }
                

                foreach (IseriesFileLine ifl in lines)
                {
                    for (int i = 0; i < format.bodyFields.Count; i++)
                    {
                        // An unknown body field name writes an empty cell, which keeps later
                        // columns aligned with the label row.
                        switch (format.bodyFields[i].name)
                        {
                            case "DateTime":
                                // Date and time share one cell here, unlike the separate Time and
                                // Date columns of the fixed layout.
                                sw.Write(ifl.logDateTime);
                                break;
                            case "CalDue":
                                sw.Write(ifl.calDueMonths);
                                break;
                            case "EST":
                                sw.Write(ifl.estPerformed);
                                break;
                            case "Battery":
                                sw.Write(ifl.batteryLevel);
                                break;
                            case "Mode":
                                // The raw mode value is written without passing through
                                // getModeName.
                                sw.Write(ifl.mode);
                                break;
                            case "Signal":
                                sw.Write(ifl.signal);
                                break;
                            case "Hazard":
                                if(ifl.hazard) sw.Write("Yes"); else sw.Write("No");
                                break;
                            case "Unit":
                                sw.Write(ifl.unit);
                                break;
                            case "LineSonde":
                                sw.Write(ifl.lineOrSonde);
                                break;
                            case "Depth":
                                sw.Write(ifl.depth);
                                break;
                            case "Latitude":
                                // Coordinates are written as stored on the reading, without the
                                // degreesToNmea step the fixed layout applies.
                                sw.Write(ifl.latitude);
                                break;
                            case "Longitude":
                                sw.Write(ifl.longitude);
                                break;
                            default:
                                sw.Write("");
                                break;
                        }
                        if (i == format.bodyFields.Count - 1)
                        {
                            sw.WriteLine(""); // no separator after last field
                        }
                        else
                        {
                            sw.Write(format.separator);
                        }
                    }
                }
                sw.Close();
            }
            catch
            {
                // Any exception while writing, including failure to create the file, gives
                // Exception instead of Ok.
                return ExportResult.Exception;
            }
            return ExportResult.Ok;
        }
    }
}
