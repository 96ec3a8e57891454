namespace CalbeRel.Locators.I2
{
    /// <summary>
    /// A complete set of I2 calibration constants.
    /// </summary>
    public class CalibrationConstants
    {
        /// <summary>Power-only calibration.</summary>
        public ModeCalibrationConstants power = new ModeCalibrationConstants();

        /// <summary>Radio-only calibration.</summary>
        public ModeCalibrationConstants radio = new ModeCalibrationConstants();

        /// <summary>512Hz calibration.</summary>
        public ModeCalibrationConstants f512 = new ModeCalibrationConstants();

		/// <summary>640Hz calibration.</summary>
		public ModeCalibrationConstants f640 = new ModeCalibrationConstants();

        /// <summary>8kHz calibration.</summary>
        public ModeCalibrationConstants f8k = new ModeCalibrationConstants();

		/// <summary>33kHz calibration.</summary>
		public ModeCalibrationConstants f33k = new ModeCalibrationConstants();

		/// <summary>131kHz calibration.</summary>
		public ModeCalibrationConstants f131k = new ModeCalibrationConstants();
    }
}
