using System;

using System.IO;

using Selmedex.Csv;

namespace Selmedex.CsvExporting
{
    /// <summary>
    /// This class takes care of creating, retrieving, and deleting usesr created Custom CSV formats
    /// </summary>
    public class CustomCsv
    {
        #region Public Variables

        /// <summary>
        /// This enumeration indicates the results of reading or writing a custom csv format
        /// </summary>
        public enum Result
        {
            Ok = 0,                 // File was read/written properly
            EmptyFile = 1,          // No data in the file
            IncorrectHeader = 2,    // <LOGICATEXP> tag is not first item in file
            Exception = 3           // Some kind of file exception occured
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// A relative path resolves against the process's current directory. The value is static
        /// and shared by every read, write, delete and listing.
        /// </summary>
        static string formatPath = @"Data\";        

        #endregion

        /// <summary>
        /// This function sets the path for where to save and load custom CSV formats
        /// </summary>
        /// <param name="pathForFormats">The path where to save and load custom CSV formats</param>
        public static void SetFormatPath(string pathForFormats)
        {
            formatPath = pathForFormats;
        }

        /// <summary>
        /// This function reads in the custom CSV format given the format name
        /// </summary>
        /// <param name="formatName">The name of the CSV format to read</param>
        /// <param name="format">The CustomCsvFormat to save the contents to</param>
        /// <returns>The result, which of course should be Ok. Otherwise, there was a problem</returns>
        public static Result ReadCustomCsvFormat(string formatName, CustomCsvFormat format)
        {
            try
            {
                // Formats are stored one per file, named after the format with a ".lef" extension.
                string filePath = System.IO.Path.Combine(formatPath, formatName + ".lef");
                StreamReader sr = new StreamReader(filePath);

                string line = sr.ReadLine();

                // first line is <LOGICATEXP>
                if (line == null)
                {
                    sr.Close();
                    return Result.EmptyFile;
                }

                // The check ignores letter case and surrounding whitespace.
                if (line.Trim().ToUpper() != "<LOGICATEXP>")
                {
                    sr.Close();
                    return Result.IncorrectHeader;
                }

                // The lists are cleared only after the header check passes, so an empty or
                // rejected file leaves the caller's format unchanged.
                format.HeaderFields.Clear();
                format.BodyFields.Clear();

                while ((line = sr.ReadLine()) != null)
                {
                    
                    // split into name and value pairs
                    string[] nameValuePair = line.Split('=');

                    // make sure the line isn't corrupted, must be 2 parts
                    if (nameValuePair.Length < 2)
                    {
                        continue;
                    }

                    // make them both upper case, strip off whitespace
                    switch (nameValuePair[0].Trim().ToUpper())
                    {
                        case "MODEL":                            
                            // The model value is kept exactly as written, without trimming.
                            format.Model = nameValuePair[1];
                            break;

                        case "HDR":
                            {
                                // The expected form is "name,label". A label containing a comma is
                                // cut at its first comma.
                                string[] pair = nameValuePair[1].Split(',');

                                if (pair.Length < 2)
                                {
                                    // Lines without a comma are skipped, as with lines without
                                    // "=".
                                    continue;
                                }

                                format.HeaderFields.Add(new CustomField(pair[0].Trim(), pair[1].Trim()));
                            }
                            break;

                        case "BDY":
                            {
                                string[] pair = nameValuePair[1].Split(',');

                                if (pair.Length < 2)
                                {
                                    continue;
                                }

                                format.BodyFields.Add(new CustomField(pair[0].Trim(), pair[1].Trim()));
                            }
                            break;

                        default:
                            break;
                    }
                }

                //close streamreader
                sr.Close();
            }
            catch (Exception)
            {
                return Result.Exception;
            }


            return Result.Ok;
        }        
        
        /// <summary>
        /// This function writes the lef file for a custom CSV format
        /// </summary>
        /// <param name="formatName">The name of the format to write</param>
        /// <param name="format">The custom CSV format to write</param>
        /// <returns>The result of the operation</returns>
        public static Result WriteCustomCsvFormat(string formatName, CustomCsvFormat format)
        {
            try
            {
                string filePath = System.IO.Path.Combine(formatPath, formatName + ".lef");

                StreamWriter sw = new StreamWriter(filePath);

                // Writes the layout that ReadCustomCsvFormat expects. The space after each comma
                // is removed by Trim when the file is read back.
                sw.WriteLine("<LOGICATEXP>");

                sw.WriteLine(string.Format("model={0}", format.Model));

                foreach (CustomField field in format.HeaderFields)
                {
                    sw.WriteLine("hdr=" + field.Name + ", " + field.Label);
                }

                foreach (CustomField field in format.BodyFields)
                {
                    sw.WriteLine("bdy=" + field.Name + ", " + field.Label);
                }

                sw.Close();
            }
            catch (Exception)
            {
                return Result.Exception;
            }

            return Result.Ok;
        }

        /// <summary>
        /// This function deletes a specific custom csv format
        /// </summary>
        /// <param name="formatName">The name of the format to delete</param>
        /// <returns>The result of the operation</returns>
        public static Result DeleteCustomCsvFormat(string formatName)
        {
            try
            {
                string filePath = System.IO.Path.Combine(formatPath, formatName + ".lef");
                // File.Delete does not throw for a file that does not exist, so deleting an absent
                // format still returns Ok.
                System.IO.File.Delete(filePath);
            }
            catch (Exception)
            {
                return Result.Exception;
            }

            return Result.Ok;
        }

        /// <summary>
        /// This function returns an array of the names of all the available custom csv formats
        /// </summary>
        public static string[] GetCustomCsvFormats()
        {
            string[] files = new string[0];

            try
            {
                // Any failure here, such as a missing directory, yields an empty array rather than
                // an exception.
                files = Directory.GetFiles(formatPath, "*.lef");
                

                //remvoe the file extension from the array and store the entries without the file extension - frmae path will be stored separately
                for (int index = 0; index < files.Length; index++)
                {
                    
                    // The returned names are the form that the read, write and delete methods
                    // take, since those methods add the folder and the extension themselves.
                    files[index] = Path.GetFileNameWithoutExtension(files[index]);
                    

                }
                
            }
            catch (Exception)
            {
            }

            return files;
        }

    }
}
