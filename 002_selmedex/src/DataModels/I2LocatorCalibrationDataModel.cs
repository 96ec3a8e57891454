using System;
using System.ComponentModel;

using CalbeRel;
using CalbeRel.Locators;
using Selmedex.Enumerations;


namespace Selmedex.DataModels
{
    /// <summary>
    /// The data model for the I2 Locator Calibration information
    /// </summary>
    public class I2LocatorCalibrationDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept private so every change goes through the setter and raises PropertyChanged.
        /// </summary>
        private DateTime calibrationVerificationDate;

        /// <summary>
        /// Raised when one of the properties in the datamodel changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The last calibration or verification date
        /// </summary>
        public DateTime CalibrationVerificationDate
        {
            get => calibrationVerificationDate;
            set
            {
                calibrationVerificationDate = value;
                // Raised on every assignment, even when the date is unchanged, so bound views
                // always refresh.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalibrationVerificationDate"));
            }
        }
    }
}
