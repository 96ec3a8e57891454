using System;
using System.Xml.Serialization;
using System.IO;
using System.IO.Ports;

namespace Selmedex
{
    ///<summary>
    /// A simple settings class that allows for the persitent saving and recall of configuration data on the local machine.
    ///</summary>
    public class SimulationSettings
    {        
        /// <summary>
        /// These defaults stay in effect when Load returns false.
        /// </summary>
        public SimulationSettings()
        {
            EnableSimulation = false;
            SimulationSerialPort = "COM16";
        }

        /// <summary>
        /// The serial port used for simulating data input
        /// </summary>
        public string SimulationSerialPort { get; set; }

        /// <summary>
        /// Simulation mode
        /// </summary>
        public bool EnableSimulation { get; set; }

        /// <summary>
        /// Loads settings from the local machine using standard IO and serialization.
        /// </summary>
        /// <param name="obj">A settings object to load from file</param>
        /// <returns>True - settings were loaded successfully. False - file doesn't exist or there was a problem loading. The supplied setting object may not be valid in this case.</returns>
        public static bool Load(ref SimulationSettings obj)
        {
            // remove the .exe extension and append _Settings.xml
            string name = AppDomain.CurrentDomain.FriendlyName;
            int pos = name.IndexOf('.');
            if (pos > 0)
            {
                name = name.Substring(0, pos);
            }
            string settings = name + "_Settings.xml";

            // check to see if settings file exists
            if (!File.Exists(settings))
            {
                return false;
            }

            try
            {
                XmlSerializer s = new XmlSerializer(typeof(SimulationSettings));
                Stream fs = new FileStream(settings, FileMode.Open);
                // If the cast fails, obj becomes null but the method still reports success.
                obj = s.Deserialize(fs) as SimulationSettings;
                fs.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves settings to a file on the local machine.
        /// </summary>
        /// <param name="obj">A settings object to save to file</param>
        /// <returns>False - fail. True - Success.</returns>
        public static bool Save(ref SimulationSettings obj)
        {
            // remove the .exe extension and append _Settings.xml
            string name = AppDomain.CurrentDomain.FriendlyName;
            int pos = name.IndexOf('.');
            if (pos > 0)
            {
                name = name.Substring(0, pos);
            }
            string settings = name + "_Settings.xml";            

            try
            {
                XmlSerializer s = new XmlSerializer(typeof(SimulationSettings));
                // FileMode.Create overwrites an existing settings file.
                Stream fs = new FileStream(settings, FileMode.Create);
                s.Serialize(fs, obj);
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
