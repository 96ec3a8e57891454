namespace CalbeRel.Locators.I2
{
    /// <summary>Records the read-out values for the UI.</summary>
    public struct CalibrationVerificationFactoryValues
    {
        /// <summary>
        /// Values are read-only after construction, so a changed reading needs a new struct.
        /// </summary>
        public CalibrationVerificationFactoryValues(string frequency, float nullBottom, float nullTop, float txBottom, float txTop)
        {
            Frequency = frequency;
            NullBottom = nullBottom;
            NullTop = nullTop;
            TxBottom = txBottom;
            TxTop = txTop;
        }

        /// <summary>Nominal frequency text.</summary>
        public string Frequency { get; }

        /// <summary>Null level bottom aerial.</summary>
        public float NullBottom { get; }

        /// <summary>Null level top aerial.</summary>
        public float NullTop { get; }

        /// <summary>Max signal level bottom aerial.</summary>
        public float TxBottom { get; }

        /// <summary>Max signal level top aerial.</summary>
        public float TxTop { get; }
    }
}
