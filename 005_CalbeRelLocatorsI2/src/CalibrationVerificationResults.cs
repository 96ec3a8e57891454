using System.Collections.Generic;

namespace CalbeRel.Locators.I2
{
    /// <summary>Container for results of "Check Calibration" on I2.</summary>
    public class CalibrationVerificationResults
    {
        /// <summary>
        /// The three collections are created here and the properties expose only getters, so
        /// callers fill the same instances and never see null.
        /// </summary>
        public CalibrationVerificationResults()
        {
            peripherals = new Dictionary<string, string>();
            phases = new List<CalibrationVerificationPhase>();
            factoryValues = new List<CalibrationVerificationFactoryValues>();
        }

        /// <summary>Key-value pairs of attached peripherals and their software version.</summary>
        public Dictionary<string, string> Peripherals { get { return peripherals; } }

        /// <summary>List of phase results in logical order.</summary>
        public List<CalibrationVerificationPhase> Phases { get { return phases; } }

        /// <summary>Active calibration values for each mode/frequency.</summary>
        public List<CalibrationVerificationFactoryValues> FactoryValues { get { return factoryValues; } }

        /* Private Data */

        private Dictionary<string, string> peripherals;   // Name/value pairs
        /// <summary>
        /// Callers append phases in the order they ran; nothing here sorts them.
        /// </summary>
        private List<CalibrationVerificationPhase> phases;
        private List<CalibrationVerificationFactoryValues> factoryValues;
    }
}
