/*
 * Bindable holder for an I2 locator's inventory and contact details: device, serial number,
 * firmware, bootloader and DSP versions, system time, owner, user, telephone, email, web address
 * and UTC time zone. The string fields start empty rather than null. The device, serial and
 * version setters strip surrounding double quotes before storing, and the other setters store the
 * value as given. Every setter raises PropertyChanged with its property name, most of them through
 * OnPropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Selmedex.DataModels
{
    public class I2LocatorInventoryDataModel : INotifyPropertyChanged
    {
        #region Private Member variables
        string device = String.Empty;
        string serialNumber = String.Empty;
        string locatorFirmwareVersion = String.Empty;
        string locatorBootloaderVersion = String.Empty;
        string locatorDSPVersion = String.Empty;
        string systemTime = String.Empty;
        string owner = String.Empty;
        string user = String.Empty;
        string telephone = String.Empty;
        string emailAddress = String.Empty;
        string url = String.Empty;
        /// <summary>
        /// Starts at zero until a value is assigned.
        /// </summary>
        int utcTimeZone = 0;
        #endregion

        #region Constructor
        public I2LocatorInventoryDataModel()
        {
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public Properties

        public string Device
        {
            get { return device; }

            set
            {
                //Remove quotes
                device = value.Trim(new char[] { '"' });
                this.OnPropertyChanged("Device");
            }
        }

        public string SerialNumber
        {
            get { return serialNumber; }

            set
            {
                //Remove quotes
                serialNumber = value.Trim(new char[] { '"' });
                this.OnPropertyChanged("SerialNumber");
            }
        }

        public string LocatorBootloaderVersion
        {
            get { return locatorBootloaderVersion; }
            set
            {
                //Remove quotes
                locatorBootloaderVersion = value.Trim(new char[] { '"' });
                this.OnPropertyChanged("LocatorBootloaderVersion");
            }
        }

        public string LocatorFirmwareVersion
        {
            get { return locatorFirmwareVersion; }
            set
            {
                //Remove quotes
                locatorFirmwareVersion = value.Trim(new char[] { '"' });
                this.OnPropertyChanged("LocatorFirmwareVersion");
            }
        }

        public string LocatorDSPVersion
        {
            get { return locatorDSPVersion; }
            set
            {
                //Remove quotes
                locatorDSPVersion = value.Trim(new char[] { '"' });
                this.OnPropertyChanged("LocatorDSPVersion");
            }
        }

        public string SystemTime
        {
            get { return systemTime; }

            set
            {
                // Stored as given, so any surrounding quotes are kept, unlike the version fields.
                systemTime = value;
                this.OnPropertyChanged("SystemTime");
            }
        }

        public string Owner
        {
            get { return owner; }

            set
            {
                // The contact fields from here on store their value unchanged and accept null.
                owner = value;
                this.OnPropertyChanged("Owner");
            }
        }

        public string User
        {
            get { return user; }
            set
            {
                user = value;
                this.OnPropertyChanged("User");
            }
        }

        public string Telephone
        {
            get { return telephone; }

            set
            {
                telephone = value;
                this.OnPropertyChanged("Telephone");
            }
        }

        public string EmailAddress
        {
            get { return emailAddress; }
            set
            {
                emailAddress = value;
                this.OnPropertyChanged("EmailAddress");
            }
        }

        public string Url
        {
            get { return url; }
            set
            {
                url = value;
                this.OnPropertyChanged("Url");
            }
        }

        public int UTCTimeZone
        {
            get { return utcTimeZone; }

            set
            {
                utcTimeZone = value;

                // This setter raises the event directly instead of through OnPropertyChanged, with
                // the same effect.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UTCTimeZone"));
                }
            }
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged for the given name when anything is subscribed, and does nothing
        /// when nothing is.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null && PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
