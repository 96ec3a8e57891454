using System;

namespace CalbeRel.Locators
{
    /// <summary>
    /// Invalid is the default value, so an unset message type reads as invalid.
    /// </summary>
    public enum iSeriesContinuousMessageType
    {
        Invalid,
        BT1,
        BT2
    }
	
	/// <summary>
	/// Device identity and last reported readings, filled from BT1 and BT2 messages plus contact
	/// details.
	/// </summary>
	public class LocatorIdentity
	{
	   
	    // Specific to the iseries unit
	    
	    // BT1
	    // 1  Serial Number 6-digit, no hyphen eg. 10001234
	    // 2 Model ‘1000’
	    // 3 Firmware number eg. ‘3.06.00’
	    // 4 Date DDMMMYYYY eg. 09SEP2009
	    // 5 Time HH:MM:SS eg. 10:37:17
	    // 6 Calibration date DDMMMYYYY eg. 09SEP2009
	    // 7 Calibration time HH:MM:SS eg. 10:37:17
	    // 8 Master or Slave? = ‘1’ Slave, = ‘2’ Master, ‘9’ = None.
	    // 9 EST ‘0’=OK, ‘0x11’ = Failed
        public string serialNumber { get; set; } // e.g. 1006854
        public string modelType { get; set; } // e.g. 1650S. This is a string as the list could have other identifiers in other models
        public string firmwareVersion { get; set; } // e.g. 5.4.1
        public DateTime dateAndTime { get; set; }
        /// <summary>
        /// Months until calibration is due, not a date.
        /// </summary>
        public int calDueMonths { get; set; } // Calibration due in this number of months
        public bool estOk { get; set; }
        
        // BT2
	    //5 Battery level in mV eg. ‘02850’ = 2.850V
	    //6 Signal strength in %, eg. ‘050’ = 50%
	    //7 Depth in cm eg. ‘00015’ = 15cm
        public string mode { get; set; }
        public string uom { get; set; }
        /// <summary>
        /// Raw millivolts as sent, e.g. 02850 stored as 2850.
        /// </summary>
        public int batteryLevel { get; set; }
        public int ssi { get; set; }
        /// <summary>
        /// Centimetres as sent, e.g. 00015 stored as 15.
        /// </summary>
        public int depth { get; set; }
	    
		// Common to new-style locator iSeries
        public string contactName { get; set; }
        public string contactTelephone { get; set; }
        public string userName { get; set; }
        
        public LocatorIdentity()
        {
            // EST is treated as failed until a BT1 message reports it OK.
            estOk = false;
        }
	}
}
