using System;

namespace CalbeRel.Locators.I2
{
    /// <summary>Captures the run-time calibration state for quick access by app and UI.</summary>
    public class CalibrationState
    {
        /// <summary>Nominal frequency text for UI.</summary>
        public string frequency = String.Empty;

        /// <summary>Saturation curve is active or not for UI/App.</summary>
        public bool saturationCompensation = false;

        /// <summary>Sonde mode - app or UI.</summary>
        public bool sondeMode = false;

        /// <summary>Raw data - app.</summary>
        public bool rawData = true;
    }
}
