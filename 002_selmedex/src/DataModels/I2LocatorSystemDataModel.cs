using System.Linq;
using System.ComponentModel;

using CalbeRel;
using CalbeRel.Locators;
using Selmedex.Enumerations;

namespace Selmedex.DataModels
{
    /// <summary>
    /// The data model for the I2 Locator System information
    /// </summary>
    public class I2LocatorSystemDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when one of the properties in the datamodel changes
        /// </summary> 
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The latest Fault Code from the connected locator
        /// </summary>
        public string LatestFaultCode
        {
            // Starts as an empty string rather than null, so bindings read an empty fault code
            // before the first report.
            get => latestFaultCode;

            set
            {
                latestFaultCode = value;
                // Raised on every assignment, even with an equal value, unlike the progress
                // properties in ISeriesDataModel.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LatestFaultCode"));
            }
        }

        private string latestFaultCode = string.Empty;
    }
}
