using System;

namespace CalbeRel.Locators.I2.Csv
{
    /// <summary>
    /// Converts the locator's Unix times (seconds since 1970, no time-zone adjustment).
    /// </summary>
    public static class UnixTime
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        public static DateTime convertFromUnix(uint unixTime)
        {
            return epoch.AddSeconds((double)unixTime);
        }

        /// <summary>
        /// Times before the epoch give 0; fractional seconds are truncated.
        /// </summary>
        public static uint convertToUnix(DateTime dateTime)
        {
            return (dateTime >= epoch) ? (uint)(dateTime - epoch).TotalSeconds : 0;
        }
    }
}
