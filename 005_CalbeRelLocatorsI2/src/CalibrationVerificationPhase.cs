namespace CalbeRel.Locators.I2
{
    /// <summary>Simple container for results of phase verification results.</summary>
    public struct CalibrationVerificationPhase
    {
        /// <summary>Initialize the container.</summary>
        public CalibrationVerificationPhase(string name, CalibrationVerificationReading reading)
        {
            // The reading is a struct and is copied in, so later changes to the caller's variable
            // do not reach this phase.
            Name = name;
            Reading = reading;
        }

        /// <summary>Phase name.</summary>
        public string Name { get; }

        /// <summary>Test result.</summary>
        public CalibrationVerificationReading Reading { get; }
    }
}
