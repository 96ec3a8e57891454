/*
 * Stores CustomBluetoothFormat objects as text files with the .lef extension inside one folder
 * held in a static path. Every method builds its file path from that folder plus the format name,
 * so SetFormatPath affects all later reads, writes, deletes and listings. A file has a fixed
 * header line, then key=value lines: sep= holds the separator and each fld= holds a field name and
 * label split by a comma. Failures come back as Result values rather than as exceptions.
 */
using System;
using System.IO;

namespace Selmedex.BluetoothFormatEditor
{
    public class CustomBluetooth
    {
        /// <summary>
        /// A relative default, resolved against the current working directory and shared by every
        /// caller in the process.
        /// </summary>
        static string formatPath = @"Data\";

        /// <summary>
        /// EmptyFile and IncorrectHeader come only from ReadCustomBluetoothFormat; the write and
        /// delete methods return only Ok or Exception.
        /// </summary>
        public enum Result { Ok, EmptyFile, IncorrectHeader, Exception}

        /// <summary>
        /// Sets the path for the customCsv format.
        /// </summary>
        /// <param name="pathForFormats"></param>
        public static void SetFormatPath(string pathForFormats)
        {
            formatPath = pathForFormats;
        }

        /// <summary>
        /// Reads the custom CSV format.
        /// </summary>
        /// <param name="formatName">Name of the format.</param>
        /// <param name="format">The custom BluetoothFormat class item.</param>
        /// <returns></returns>
        public static Result ReadCustomBluetoothFormat(string formatName, CustomBluetoothFormat format)
        {
            try
            {
                string filePath = Path.Combine(formatPath, formatName + ".lef");
                StreamReader sr = new StreamReader(filePath);
                string line = sr.ReadLine();
                if (line == null)
                {
                    sr.Close();
                    return Result.EmptyFile;
                }
                // The header check ignores case and surrounding whitespace. On EmptyFile or
                // IncorrectHeader the passed format keeps its old fields, because they are cleared
                // only after this check.
                if (line.Trim().ToUpper() != "<LOGICATEXP>")
                {
                    sr.Close();
                    return Result.IncorrectHeader;
                }
                // The separator is not reset here, so a file without a sep line leaves the
                // object's earlier separator in place; lines with unknown keys are skipped.
                format.Fields.Clear();
                while ((line = sr.ReadLine()) != null)
                {
                    string[] l = line.Split('=');
                    if (l.Length < 2) continue;
                    switch (l[0].Trim().ToUpper())
                    {
                        case "SEP":
                            format.Separator = l[1];
                            break;
                        case "FLD":
                            // Example: "fld=DP, Depth" gives l[1] = "DP, Depth", which splits into
                            // "DP" and " Depth" and is trimmed to name DP and label Depth,
                            // matching the lines WriteCustomCsvFormat writes.
                            string[] f = l[1].Split(',');
                            if (f.Length < 2) break;
                            format.Fields.Add(new CustomBluetoothField(f[0].Trim(), f[1].Trim()));
                            break;
                    }
                }
                sr.Close();
            }
            catch
            {
                return Result.Exception;
            }
            return Result.Ok;
        }

        /// <summary>
        /// Writes the custom CSV format.
        /// </summary>
        /// <param name="formatName">Name of the format.</param>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public static Result WriteCustomCsvFormat(string formatName, CustomBluetoothFormat format)
        {
            try
            {
                string filePath = Path.Combine(formatPath, formatName + ".lef");
                StreamWriter sw = new StreamWriter(filePath);
                sw.WriteLine("<LOGICATEXP>");
                sw.WriteLine("sep=" + format.Separator);
                foreach (CustomBluetoothField field in format.Fields)
                {
                    sw.WriteLine("fld=" + field.Name + ", " + field.Label);
                }
                sw.Close();
            }
            catch
            {
                return Result.Exception;
            }
            return Result.Ok;
        }

        /// <summary>
        /// Deletes the custom CSV format.
        /// </summary>
        /// <param name="formatName">Name of the format.</param>
        /// <returns></returns>
        public static Result DeleteCustomCsvFormat(string formatName)
        {
            try
            {
                string filePath = Path.Combine(formatPath, formatName + ".lef");
                File.Delete(filePath);
            }
            catch
            {
                return Result.Exception;
            }
            return Result.Ok;
        }

        /// <summary>
        /// Gets the custom CSV formats.
        /// </summary>
        /// <returns></returns>
        public static string[] GetCustomBluetoothFormats()
        {
            string[] formats = new string[0];
            try
            {
                formats = Directory.GetFiles(formatPath, "*.lef");
                for (int i = 0; i < formats.Length; i++)
                {
                    formats[i] = Path.GetFileNameWithoutExtension(formats[i]);
                }
            }
            catch
            {

            }
            return formats;
        }
    }
}
