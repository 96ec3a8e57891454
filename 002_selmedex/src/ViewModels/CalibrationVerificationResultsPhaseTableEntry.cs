using System.ComponentModel;

using Selmedex.Enumerations;

namespace Selmedex.ViewModels
{
    /// <summary>
    /// Class to store and model values for the Phase section of Locator Verification TestResults.  Used by Selmedex.Views.CalibrationVerificationTestResultsWindow
    /// </summary>
    public class CalibrationVerificationResultsPhaseTableEntry : INotifyPropertyChanged
    {
        string name = string.Empty;
        string frequency = string.Empty;
        float top = 0;
        float bottom = 0;
        string outcome = string.Empty;

        /// <summary>
        /// c'tor for CalibrationVerificationResultsPhaseTableEntry
        /// </summary>
        /// <param name="name">Name of the test.</param>
        /// <param name="frequency">USed to decide which value to display</param>
        /// <param name="bottom">Bottom of the range</param>
        /// <param name="top">Top of the range</param>
        /// <param name="outcome">test result in text form</param>
        public CalibrationVerificationResultsPhaseTableEntry(string name, string frequency, float bottom, float top, string outcome)
        {
            // Goes through the setters, but nothing can be subscribed yet, so the notifications
            // reach no one.
            Name = name;
            Frequency = frequency;
            Top = top;
            Bottom = bottom;
            Outcome = outcome;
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
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        /// <summary>
        /// USed to decide which value to display "80/170" "80" "170" etc.
        /// </summary>
        public string Frequency
        {
            get
            {
                return frequency;
            }

            set
            {
                frequency = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Frequency"));
            }
        }

        /// <summary>
        /// BOttom of the range
        /// </summary>
        public float Bottom
        {
            get
            {
                return bottom;
            }

            set
            {
                bottom = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Bottom"));
            }
        }

        /// <summary>
        /// Upper end of the range whose lower end is Bottom. Nothing here checks that Bottom is not
        /// greater than Top.
        /// </summary>
        public float Top
        {
            get
            {
                return top;
            }

            set
            {
                top = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Top"));
            }
        }

        /// <summary>
        /// test result in text form - localized 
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
