/*
 * Bindable holder for an I2 locator's configuration: Bluetooth name, service and health-check
 * reminder modes, hazard strike distance, health-check date, and the cal-safe and swing alert
 * flags. Every setter stores its value and raises PropertyChanged with the property's name so
 * bound views refresh. No setter compares against the old value, so assigning the same value still
 * raises the event.
 */
using System;
using System.ComponentModel;

namespace Selmedex.DataModels
{
    using Selmedex.Models.DDLocator.Configuration;

    public class I2LocatorConfigurationDataModel : INotifyPropertyChanged
    {
        string bluetoothName;
        ServiceReminderMode serviceReminderMode;
        /// <summary>
        /// The health-check reminder starts as monthly. Every other field starts at its type's
        /// default until it is assigned.
        /// </summary>
        HealthCheckReminderMode healthCheckReminderMode = HealthCheckReminderMode.HEALTH_CHECK_MONTHLY;
        HazardStrike hazardStrikeMode;
        
        bool calSafe;
        bool swingAlert;
        DateTime healthCheckDate;

        public I2LocatorConfigurationDataModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string BluetoothName        
        {
            get { return bluetoothName; }

            set 
            { 
                //quote characters don't seem to follow in received string, so we remove if present
                this.bluetoothName = value.Trim(new char[] { '"' });

                // Checked for null because raising an event that has no subscribers would throw a
                // null reference exception.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("BluetoothName"));
                }
            }
        }

        public ServiceReminderMode ServiceReminderMode
        {
            get { return serviceReminderMode; }
            set 
            { 
                serviceReminderMode = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ServiceReminderMode"));
                }
            }
        }

        public HealthCheckReminderMode HealthCheckReminderMode
        {
            get { return healthCheckReminderMode; }
            set
            {
                healthCheckReminderMode = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HealthCheckReminderMode"));
                }
            }
        }

        public HazardStrike HazardStrikeMode
        {
            get { return hazardStrikeMode; }

            set
            {
                hazardStrikeMode = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HazardStrikeMode"));
                }
            }
        }

        public DateTime HealthCheckDate
        {
            get { return healthCheckDate; }

            set
            {
                // The date is stored exactly as given, with no change to its kind or time part.
                healthCheckDate = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HealthCheckDate"));
                }
            }
        }

        public Boolean CalSafe
        {
            get { return calSafe; }
            set 
            {
                calSafe = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CalSafe"));
                }
            }
        }

        public Boolean SwingAlert
        {
            get { return swingAlert; }
            
            set 
            {
                swingAlert = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SwingAlert"));
                }
            }
        }
    }
}
