/*
 * Stores custom shield formats as .lef text files in one shared directory, and lists, reads,
 * writes and deletes them by name. A format is a separator plus an ordered list of name/label
 * fields. CustomShieldFormat holds a format in memory, and CustomShieldField is one entry in it.
 * Every file operation builds its path from the static formatPath, so SetFormatPath has to run
 * before the others when the files live somewhere other than the default. Failures come back as a
 * Result value, not as an exception.
 */
namespace Selmedex.ShieldEditor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    
    public class CustomShield
    {
        // to be set when app launches and fixed unless DXO is installed somewhere else -- see below
        private static string formatPath = "Data\\";

        /// <summary>
        /// Allows format files to be set to somewhere different from the Data\ default 
        /// Shields will look in this location for *.lef files
        /// </summary>
        /// <param name="pathForFormats">Targeting directory for lef FormatFile files..Trailing \ MUST be added</param>
        public static void SetFormatPath(string pathForFormats)
        {
            formatPath = pathForFormats;
        }

        /// <summary>
        /// Opens the named format file and populates the given format from it
        /// </summary>
        public static Result ReadCustomShieldFormat(string formatName, CustomShieldFormat format)
        {
            StreamReader streamReader = null;
            try
            {
                string filepath = Path.Combine(formatPath, formatName + ".lef");
                streamReader = new StreamReader(filepath);

                string nextLine = streamReader.ReadLine();
                if (nextLine == null)
                {
                    return Result.EmptyFile;
                }
                // The header check ignores case and surrounding spaces. The field list is cleared
                // only after this check passes, so an empty file or a wrong header leaves the
                // given format unchanged.
                if (nextLine.Trim().ToUpper() != "<LOGICATEXP>")
                {
                    return Result.IncorrectHeader;
                }

                format.Fields.Clear();

                // Lines without '=' are skipped, and so are unknown keywords. Any text after a
                // second '=' is dropped, because only the first two parts are used.
                while ((nextLine = streamReader.ReadLine()) != null)
                {
                    //split keyword=data
                    String[] lineData = nextLine.Split('=');
                    if (lineData.Length < 2)
                    {
                        continue;
                    }

                    switch (lineData[0].Trim().ToUpper())
                    {
                        case "SEP":
                            // The separator is taken as written, without trimming, so "sep= ;"
                            // gives " ;". A file with no sep line keeps whatever separator the
                            // format already had.
                            format.Separator = lineData[1];
                            break;

                        case "FLD":
                            // For example, "fld=RTC, Real Time Clock" adds Name "RTC" and Label
                            // "Real Time Clock". The trims remove the space that
                            // WriteCustomCsvFormat puts after the comma. Lines without a comma are
                            // ignored.
                            String[] namelabel = lineData[1].Split(',');
                            if (namelabel.Length < 2)
                            {
                                break;
                            }
                            format.Fields.Add(new CustomShieldField(namelabel[0].Trim(), namelabel[1].Trim()));
                            break;
                    }
                }

                streamReader.Close();
            }
            catch
            {
                // Any I/O or parse failure maps to Exception. The reader is closed on every
                // path.
                return Result.Exception;
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }

            return Result.Ok;
        }

        public static Result WriteCustomCsvFormat(string formatName, CustomShieldFormat format)
        {
            try
            {
                var filepath = Path.Combine(formatPath, formatName + ".lef");
                // StreamWriter creates the file, or overwrites an existing one, so saving under a
                // name that already exists replaces that format.
                var streamWriter = new StreamWriter(filepath);

                streamWriter.WriteLine(@"<LOGICATEXP>");
                streamWriter.WriteLine("sep=" + format.Separator);

                foreach (var element in format.Fields)
                {
                    streamWriter.WriteLine("fld=" + element.Name + ", " + element.Label);
                }

                streamWriter.Close();
            }
            catch
            {
                return Result.Exception;
            }
            return Result.Ok;
        }

        public static Result DeleteCustomCsvFormat(string formatName)
        {
            try
            {
                var filepath = Path.Combine(formatPath, formatName + ".lef");
                // File.Delete does not throw when the file is absent, so deleting an unknown name
                // still returns Ok.
                File.Delete(filepath);
            }
            catch
            {
                return Result.Exception;
            }
            return Result.Ok;
        }

        public static string[] GetCustomShieldFormats()
        {
            string[] formats = {};
            try
            {
                // On any failure, such as a missing directory, the empty array is returned.
                formats = Directory.GetFiles(formatPath, "*.lef");
                for (int i = 0; i < formats.Length; i++)
				{
			        // Strips the folder and extension in place, so Data\Std.lef becomes Std, which
			        // is the name the other methods take.
			        formats[i] = Path.GetFileNameWithoutExtension(formats[i]);		
				}           
            }
            catch
            {
                ;
            }
            return formats;
        }
        /// <summary>
        /// Ok is the only success value. EmptyFile and IncorrectHeader come from the header check
        /// when reading, and Exception comes from any caught failure.
        /// </summary>
        public enum Result
        {
            Ok,
            EmptyFile,
            IncorrectHeader,
            Exception
        }
    }

    /// <summary>
    /// Name is what ConvertToLocatorFormatString emits, and Label is the text stored beside it in
    /// the file. Both are fixed at construction.
    /// </summary>
    public struct CustomShieldField
    {
        public CustomShieldField(string fieldName, string fieldLabel)
        {
            Name = fieldName;
            Label = fieldLabel;
        }

        public string Name { get; }

        public string Label { get; }
    }

    public class CustomShieldFormat
    {
        public CustomShieldFormat()
        {
            Separator = ",";
            Fields = new List<CustomShieldField>();
        }

        public string Separator { get; set; }

        public List<CustomShieldField> Fields { get; set; }

        /// <summary>
        /// Needs at least one field, because the last name is appended outside the loop. Fields RTC
        /// and CAL with separator ';' give "RTC;CAL", with no trailing separator.
        /// </summary>
        public string ConvertToLocatorFormatString()
        {
            string returnValue = string.Empty;
            for (int i = 0; i < Fields.Count - 1; i++)
            {
                returnValue += Fields[i].Name + Separator;
            }
            returnValue += Fields[(Fields.Count - 1)].Name;
            return returnValue;
        }
    }
}
