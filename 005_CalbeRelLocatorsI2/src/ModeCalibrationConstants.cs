namespace CalbeRel.Locators.I2
{
    /// <summary>Holds the calibration constants for a given mode.</summary>
    public class ModeCalibrationConstants
    {

        /// <summary>Normal curve gradient (log10).</summary>
        public float lineNormalKmn = 1.0f;

        /// <summary>Normal curve intercept (log10).</summary>
        public float lineNormalKcn = 0.0f;

        /// <summary>Saturated curve gradient (log10).</summary>
        public float lineSaturationKms = 1.0f;

        /// <summary>Saturated curve intercept (log10).</summary>
        public float lineSaturationKcs = 0.0f;
    }
}
