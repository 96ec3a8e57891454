namespace CalbeRel.Locators.I2
{
    /// <summary>Container for readings made during auto-check</summary>
    public class CalibrationCheckResult
    {
        /// <summary>Ratio observed at a given null using the normal curve.</summary>
        public double actualRatioNormal = -9999;

        /// <summary>Ratio calculated by the locator algorithm using  normal curve.</summary>
        public double locatorRatioNormal = -9999;

		/// <summary>Ratio observed at a given null using the saturated curve.</summary>
		public double actualRatioSaturated = -9999;

		/// <summary>Ratio calculated with the locator algorithm using the saturated curve.</summary>
		public double locatorRatioSaturated = -9999;

        /// <summary>Depth calculated by the locators depth curve when using the normal curve.</summary>
        public double locatorDepthNormal = -9999;

		/// <summary>Depth calculated by the locators depth curve when using the Saturated curve.</summary>
		public double locatorDepthSaturated = -9999;
    }
}
