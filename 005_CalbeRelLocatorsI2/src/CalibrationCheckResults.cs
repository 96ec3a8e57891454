using System.Collections.Generic;

namespace CalbeRel.Locators.I2
{
    /// <summary>Groups detection results in areas denoting different calibration points.</summary>
    public class CalibrationCheckResults
    {
        /// <summary>Power-only calibration readings.</summary>
        public Dictionary<string, CalibrationCheckResult> power = new Dictionary<string, CalibrationCheckResult>();

        /// <summary>Radio-only calibration readings.</summary>
        public Dictionary<string, CalibrationCheckResult> radio = new Dictionary<string, CalibrationCheckResult>();

        /// <summary>512Hz calibration readings.</summary>
        public Dictionary<string, CalibrationCheckResult> f512 = new Dictionary<string, CalibrationCheckResult>();

        /// <summary>640Hz calibration readings.</summary>
        public Dictionary<string, CalibrationCheckResult> f640 = new Dictionary<string, CalibrationCheckResult>();

        /// <summary>8kHz calibration readings.</summary>
        public Dictionary<string, CalibrationCheckResult> f8k = new Dictionary<string, CalibrationCheckResult>();

		/// <summary>33kHz calibration readings.</summary>
		public Dictionary<string, CalibrationCheckResult> f33k = new Dictionary<string, CalibrationCheckResult>();

		/// <summary>131kHz calibration readings.</summary>
		public Dictionary<string, CalibrationCheckResult> f131k = new Dictionary<string, CalibrationCheckResult>();
    }
}
