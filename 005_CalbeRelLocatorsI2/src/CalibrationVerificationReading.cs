namespace CalbeRel.Locators.I2
{
    /// <summary>Records functional performance of the locator in factory mode.</summary>
    public struct CalibrationVerificationReading
    {
        /// <summary>
        /// Outcome is free text rather than a bool, so whatever pass or fail wording the caller
        /// supplies is kept unchanged.
        /// </summary>
        public CalibrationVerificationReading(string f, double top, double bottom, string outcome)
        {
            Frequency = f;
            Top = top;
            Bottom = bottom;
            Outcome = outcome;
        }

        /// <summary>Frequency of the test.</summary>
        public string Frequency { get; }

        /// <summary>Top aerial reading.</summary>
        public double Top { get; }

        /// <summary>Bottom aerial reading.</summary>
        public double Bottom { get; }

        /// <summary>Did the reading pass?</summary>
        public string Outcome { get; }
    }
}
