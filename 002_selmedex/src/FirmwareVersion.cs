using Selmedex.DataModels;
using System;
using System.Xml.Serialization;

///  https://msdn.microsoft.com/en-us/library/2baksw0z(v=vs.110).aspx
///  https://msdn.microsoft.com/en-us/library/83y7df3e(v=vs.110).aspx

namespace Selmedex
{
    [Serializable]
    public class FirmwareVersion
    {
        /// <summary>
        /// Application string identifier
        /// </summary>
        [XmlElement("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Firmware version
        /// </summary>
        [XmlElement("Version")]
        public string Version { get; set; }
    }
}
