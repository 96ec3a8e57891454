using System.ComponentModel;

namespace Selmedex.ViewModels
{
    /// <summary>
    /// Class to store and model values for the Peripherals section of Locator Verification TestResults.
    /// Used by Selmedex.Views.CalibrationVerificationTestResultsWindow
    /// Unless otherwise documented see properties for valid values.
    /// </summary>
    public class CalibrationVerificationResultsPeripheralsTableEntry : INotifyPropertyChanged
    {

        string name = string.Empty;
        string outcome = string.Empty;

        /// <summary>
        /// Assigns the fields directly, so no PropertyChanged is raised during construction.
        /// </summary>
        public CalibrationVerificationResultsPeripheralsTableEntry(string name, string outcome)
        {
            this.name = name;
            this.outcome = outcome;
        }



        #region " INotifyPropertyChanged Methods "
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion "INotifyPropertyChanged Methods"

        #region "Properties"
        /// <summary>
        /// The name of the test.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
                // Raised on every assignment, even when the new value equals the old one.
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        /// <summary>
        /// The outcome of the test in textual form - e.g. "Pass"
        /// </summary>
        public string Outcome
        {
            get
            {
                return outcome;
            }

            set
            {
                outcome = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Outcome"));
            }
        }

        #endregion "Properties"
    }
}
