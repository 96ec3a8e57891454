using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CalbeRel.Locators.I2
{
    /// <summary>Holds a collection of calibration information.</summary>
    [Serializable]
    public class CalibrationSet
    {
        /// <summary>The calibration data.</summary>
        public List<CalibrationSetting> items = new List<CalibrationSetting>();

        /// <summary>One calibrated item.</summary>
        public class CalibrationSetting
        {
            /// <summary>Calibration frequency.</summary>
            public CalibrationCapture.Frequency freq = CalibrationCapture.Frequency.f8k;

            /// <summary>"Normal", or "Saturated".</summary>
            public CalibrationCapture.SaturationMode mode = CalibrationCapture.SaturationMode.Normal;
        
            /// <summary>1 - N</summary>
            public int switchPos = 1;
        }

        /// <summary>Loads the calibration set, creating the file from obj if it does not exist.</summary>
        public static void load(ref CalibrationSet obj)
        {
            // The path is relative, so the file is resolved against the process working directory,
            // not the assembly location.
            string targetFile = "CalibrationSet.xml";

            // On first run the caller's current set is written out as the file and kept, so the
            // defaults the caller passed become the stored set.
            if (System.IO.File.Exists(targetFile) == false)
            {
                // startup case - if there is no file by this name create it
                System.Xml.Serialization.XmlSerializer writer =
                    new System.Xml.Serialization.XmlSerializer(typeof(CalibrationSet));
                // FileMode.Create truncates any existing file; the stream is not closed if
                // Serialize throws.
                System.IO.Stream file = new System.IO.FileStream(targetFile, System.IO.FileMode.Create);

                // serialize and write the set to disk.
                writer.Serialize(file, obj);
                file.Close();
                return;
            }

            XmlSerializer reader = new XmlSerializer(typeof(CalibrationSet));
            System.IO.Stream iFile = new System.IO.FileStream(targetFile, System.IO.FileMode.Open);

            // The cast with "as" leaves obj null if the file holds some other root type, so
            // callers must check for null after loading.
            obj = reader.Deserialize(iFile) as CalibrationSet;
            iFile.Close();
        }
        /// <summary>Saves the calibration set to file.</summary>
        public static void save(ref CalibrationSet obj)
        {
            // Any failure, such as a locked file or an unwritable folder, is swallowed, so the
            // caller cannot tell whether the save succeeded.
            string targetFile = "CalibrationSet.xml";
            try
            {
                XmlSerializer writer = new XmlSerializer(typeof(CalibrationSet));
                System.IO.Stream file = new System.IO.FileStream(targetFile, System.IO.FileMode.Create);

                // serialize and write the set to disk.
                writer.Serialize(file, obj);
                file.Close();
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>Trivial constructor.</summary>
        public CalibrationSet()
        {
        }
    }
}
