/*
 * Holds unsigned X, Y and Z limits, all 0 on construction, and renders them as a compact JSON
 * object for configuration Get replies. The Set path fills the properties from the same shape. For
 * example, limits 10, 20 and 30 give {"XLimit":10,"YLimit":20,"ZLimit":30}.
 */
using System;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration
{
    public class SwingLimit
    {
        #region Constructor
        public SwingLimit()
        {
            XLimit = 0;
            YLimit = 0;
            ZLimit = 0;
        }
        #endregion

        #region Public Properties
        public UInt32 XLimit { get; set; }
        public UInt32 YLimit { get; set; }
        public UInt32 ZLimit { get; set; }
        #endregion

        #region Public Methods
        public override string ToString()
        {
            // Built by hand with no spaces; the values are plain digits, so no escaping is needed.
            string swingLimitString = "{\"XLimit\":";
            swingLimitString += XLimit.ToString();
            swingLimitString += ",\"YLimit\":";
            swingLimitString += YLimit.ToString();
            swingLimitString += ",\"ZLimit\":";
            swingLimitString += ZLimit.ToString();
            swingLimitString += "}";
            return swingLimitString;
        }
        #endregion
    }
}
