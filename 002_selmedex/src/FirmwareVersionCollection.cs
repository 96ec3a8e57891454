/*
 * Defines the XML root that XmlSerializer maps to a FirmwareVersions array, with each element read
 * as one FirmwareVersion holding Name and Version.
 */
using Selmedex.DataModels;
using System;
using System.Xml.Serialization;

namespace Selmedex
{
    [Serializable]
    [XmlRoot("FirmwareVersionCollection")]
    public class FirmwareVersionCollection
    {
        [XmlArray("FirmwareVersions")]
        [XmlArrayItem("FirmwareVersion", typeof(FirmwareVersion))]
        public FirmwareVersion[] FirmwareVersions { get; set; }
    }
}
