using System;
using System.Xml.Serialization;
using System.IO;

namespace Selmedex
{
    ///<summary>
    /// The application's own settings, kept like SimulationSettings in a file beside the program
    /// (its own file, so that the two do not refuse each other's).
    ///</summary>
    public class AppSettings
    {
        /// <summary>
        /// Loads settings from the local machine using standard IO and serialization.
        /// </summary>
        /// <param name="obj">A settings object to load from file</param>
        /// <returns>True - settings were loaded successfully. False - file doesn't exist or there was a problem loading.</returns>
        public static bool Load(ref AppSettings obj)
        {
            // remove the .exe extension and append _AppSettings.xml
            string name = AppDomain.CurrentDomain.FriendlyName;
            int pos = name.IndexOf('.');
            if (pos > 0)
            {
                name = name.Substring(0, pos);
            }
            string settings = name + "_AppSettings.xml";

            // check to see if settings file exists
            if (!File.Exists(settings))
            {
                return false;
            }

            try
            {
                XmlSerializer s = new XmlSerializer(typeof(AppSettings));
                Stream fs = new FileStream(settings, FileMode.Open);
                obj = s.Deserialize(fs) as AppSettings;
                fs.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
