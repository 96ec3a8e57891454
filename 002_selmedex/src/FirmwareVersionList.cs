/*
 * Maps each SoftwareVersions value, built from three version strings, to a release label.
 * GetFirmwareReleaseVersion returns the label for a given set of versions.
 */
using System.Collections.Generic;
using Selmedex.DataModels;

namespace Selmedex
{
    /// <summary>
    /// Encapsulates a dictionary of firmware versions for the associated firmware release versions
    /// </summary>
    public class FirmwareVersionList
    {
        private Dictionary<SoftwareVersions, string> firmwareReleaseVersions;

        public FirmwareVersionList()
        {
            firmwareReleaseVersions = new Dictionary<SoftwareVersions, string>
            {
                { new SoftwareVersions("1.04.2490.1", "1.02.2590.3", "0.6.24.5"), "Release 1.02" },
                { new SoftwareVersions("1.04.2490.1", "1.04.2601.4", "0.6.24.5"), "Release 1.03" },
                { new SoftwareVersions("1.04.2490.1", "1.04.2610.5", "0.7.26.6"), "Release 1.04" },
                { new SoftwareVersions("1.04.2490.1", "1.04.2610.5", "0.8.31.7"), "Release 1.05" },
                { new SoftwareVersions("1.04.2490.1", "1.04.2610.5", "0.9.33.8"), "Release 1.06" },
                { new SoftwareVersions("1.04.2490.1", "1.05.2627.6", "0.9.33.8"), "Release 1.07" },
                { new SoftwareVersions("1.04.2490.1", "1.06.2646.7", "0.10.38.9"), "Release 1.08" }
            };
        }

        public string GetFirmwareReleaseVersion(SoftwareVersions firmwareVersion)
        {
            string result = "Unknown";

            // Scans the keys one by one with Equals instead of indexing the dictionary, so a match
            // depends only on SoftwareVersions.Equals and not on its hash code. The first equal
            // key wins, and a set with no match yields "Unknown".
            foreach (SoftwareVersions key in firmwareReleaseVersions.Keys)
            {
                if (key.Equals(firmwareVersion))
                {
                    result = firmwareReleaseVersions[key];
                    break;
                }
            }

            return result;
        }
    }
}
