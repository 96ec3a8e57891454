/*
 * Backs a WPF tab that lists devices, connects to one and edits its settings by wrapping a
 * DeviceController and its four I2 data models. The constructor subscribes one handler to the
 * PropertyChanged events of all five models. That handler turns each reported property name into
 * notifications for this view model, into mirrored flags, or into a set of section visibilities
 * chosen by device type. Connect fills the device list with USB entries at once and with Bluetooth
 * entries when discovery completes, or disconnects when a device is connected. The
 * firmwareUpdateRequested and logoUpdateRequested flags, set before an upgrade starts, later
 * decide which progress bar the download notifications reveal.
 */
namespace Selmedex.ViewModels
{
    using CalbeRel.Locators.I2;
    using CalbeRel.Locators.I2.Csv;
    using Selmedex.BluetoothFormatEditor;
    using Selmedex.Commands;
    using Selmedex.DataModels;
    using Selmedex.Models.DDLocator.Configuration;
    using Selmedex.ShieldEditor;
    using selmedex.StringTables;
    using Selmedex.ViewModels.Interfaces;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using static Selmedex.AccessibleDevice;
    using Setting = CalbeRel.Transmitters.Setting;

    /// <summary>
    /// A ViewModel for the Manage Device tab
    /// </summary>
    public class ManageDeviceTabViewModel : INotifyPropertyChanged, IManageDeviceTabViewModel
    {
        #region Fields

        // The data model for this Locator
        private DeviceController model;

        /// <summary>
        /// Created on first read of UpdateFirmwareButtonCommand and kept for the life of this
        /// instance, like the other command fields below.
        /// </summary>
        private ManageDeviceTabUpdateFirmwareCommand updateFirmwareButtonCommand;

        /// <summary>
        /// PropertyChangedHandler sets the one of these three flags that matches the reported
        /// reminder mode to true; that handler never writes false to any of them.
        /// </summary>
        private bool healthCheckDaily;

        private bool healthCheckMonthly;

        private bool healthCheckUser;

        /// <summary>
        /// Set by PropertyChangedHandler from the configuration model's HazardStrikeMode in the
        /// same way as the health check flags: the matching one becomes true.
        /// </summary>
        private bool hazardStrikeOff;

        private bool hazardStrikePointThreeMetre;

        private bool hazardStrikePointFiveMetre;

        private ManageDeviceTabUpdateSettingsCommand updateSettingsButtonCommand;

        private ManageDeviceTabConnectCommand connectButtonCommand;

        private ManageDeviceTabUpdateISeriesTimeCommand updateISeriesTimeButtonCommand;

        private ManageDeviceTabUpdateLocatorInformationCommand updateInformationButtonCommand;

        private ManageDeviceTabUpdateMaintenanceSettingsCommand updateMaintenanceSettingsButtonCommand;

        private ManageDeviceTabUpdateAlertSettingsCommand updateAlertSettingsButtonCommand;

        private ManageDeviceTabUpdateAlertsCommand updateAlertsButtonCommand;

        private ManageDeviceTabResetLogoCommand resetLogoButtonCommand;

        /// <summary>
        /// Holds the formatted code built by the LatestFaultCode setter, an "F" followed by at
        /// least two digits, not the raw value from the system model.
        /// </summary>
        private string latestFaultCode = string.Empty;

        /// <summary>
        /// Mirrors the configuration model's CalSafe; the parameterless UpdateAlertSettings sends
        /// this field to the locator as the "CalCheck" setting.
        /// </summary>
        private bool calSafe = false;

        private bool swingAlert = false;

        /// <summary>
        /// The constructor replaces this Collapsed default with Hidden, so before any device is
        /// connected the section keeps its layout space but is not drawn.
        /// </summary>
        private Visibility informationSectionVisibility = Visibility.Collapsed;

        /// <summary>
        /// Backs I2SectionVisibility; it is Visible only while a DD device is connected.
        /// </summary>
        private Visibility sectionVisibilityi2 = Visibility.Collapsed;

        /// <summary>
        /// Visible while no device is connected; every recognised device type collapses it and
        /// ResetDeviceProperties restores it.
        /// </summary>
        private Visibility connectionVisibility = Visibility.Visible;
        
        /// <summary>
        /// Decides whether choosing a time zone asks the user and writes it to the locator. It
        /// stays false until the model first reports "UTCTimeZone", so earlier selections are only
        /// stored locally.
        /// </summary>
        private bool updateUTCTimeZoneOnLocator = false;

        private Visibility availableFirmwareVisibility = Visibility.Collapsed;

        /// <summary>
        /// Image path for the connect button: the search icon while disconnected and the exit icon
        /// while a device is connected, matching the two branches of Connect.
        /// </summary>
        private string connectionImage = string.Empty;

        private Visibility dateTimeVisibility = Visibility.Collapsed;

        private Visibility emailVisibility = Visibility.Collapsed;

        private Visibility webAddressVisibility = Visibility.Collapsed;

        private Visibility usbBranchVisibility = Visibility.Collapsed;

        private Visibility bluetoothBranchVisibility = Visibility.Collapsed;

        private Visibility firmwareProgressBarVisibility = Visibility.Collapsed;

        private Visibility usbConnectionVisibility = Visibility.Collapsed;

        /// <summary>
        /// Set by UpdateFirmware and cleared by the logo paths; read by the
        /// FirmwareDownloadProgress and DownloadInProgress cases to pick the firmware progress bar.
        /// </summary>
        private bool firmwareUpdateRequested = false;

        /// <summary>
        /// Set by UpdateFile and ResetLogo and cleared by UpdateFirmware, so at most one of the two
        /// request flags is true after any of these calls.
        /// </summary>
        private bool logoUpdateRequested = false;

        private Visibility logoProgressBarVisibility = Visibility.Collapsed;

        /// <summary>
        /// Starts as the refresh text because Connect searches for devices while nothing is
        /// connected.
        /// </summary>
        private string locatorConnectionToolTip = UiStrings.RefreshLocators;

        /// <summary>
        /// Filled once in the constructor with the display strings of SessionID's time zone table;
        /// the handler later checks membership in it before selecting a zone.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> utcTimeZones = new System.Collections.ObjectModel.ObservableCollection<string>();

        /// <summary>
        /// Empty until a zone is chosen or reported by the locator; the setter ignores empty and
        /// null values, so it can never go back to empty through the property.
        /// </summary>
        private string selectedUTCTimeZone = string.Empty;

        private Visibility timeZoneVisibility = Visibility.Collapsed;

        private Visibility visibilityISeries = Visibility.Collapsed;

        /// <summary>
        /// Used only by the SoftwareVersion getter to turn a DD device's bootloader, firmware and
        /// DSP versions into one release version string.
        /// </summary>
        private FirmwareVersionList firmwareVersions = new FirmwareVersionList();

        /// <summary>
        /// Passed by reference to the model's USB and Bluetooth searches, so the model may fill it
        /// or swap it for another list; readers get copies through Devices.
        /// </summary>
        private List<AccessibleDevice> devices = new List<AccessibleDevice>();

        /// <summary>
        /// Picking an entry connects to it only when the model has no selected device;
        /// ResetDeviceProperties clears it after a disconnect.
        /// </summary>
        private AccessibleDevice selectedListDevice;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new instance of ManageDeviceTabViewModel
        /// </summary>
        /// <param name="cdm">The main data model instance</param>
        public ManageDeviceTabViewModel(DeviceController cdm)
        {
            // The model is held for the life of the view model and every property below reads from
            // it or one of its I2 data models.
            this.model = cdm;
            // All five sources share one handler that switches on the property name alone, so a
            // name raised by any of them triggers the same case whichever model sent it.
            this.model.PropertyChanged += this.PropertyChangedHandler;
            this.model.I2DataModel.I2InventoryDataModel.PropertyChanged += this.PropertyChangedHandler;
            this.model.I2DataModel.I2ConfigurationDataModel.PropertyChanged += this.PropertyChangedHandler;
            this.model.I2DataModel.I2CalibrationDataModel.PropertyChanged += this.PropertyChangedHandler;
            this.model.I2DataModel.I2SystemDataModel.PropertyChanged += this.PropertyChangedHandler;
            // Bluetooth results arrive later through this event rather than from
            // SearchForLocators, which is why Connect raises "Devices" twice.
            this.model.NotifyBluetoothDiscoveryComplete += this.BluetoothDiscoveryComplete;
            // Hidden rather than Collapsed keeps the information section's space reserved while no
            // device is connected.
            this.InformationSectionVisibility = Visibility.Hidden;
            this.VisibilityISeries = Visibility.Collapsed;

            // Starts in the disconnected look that ResetDeviceProperties also restores: search
            // icon with the refresh tool tip.
            this.ConnectionImage = "Icons/48px/SEARCH.png";
            this.LocatorConnectionToolTip = UiStrings.RefreshLocators;

            SessionID sessionId = new SessionID();

            // Only the values are listed; the integer keys are used again in the "UTCTimeZone"
            // case to map the locator's reported zone to one of these strings.
            foreach (int key in sessionId.UTCTimeZones.Keys)
            {
                this.utcTimeZones.Add(sessionId.UTCTimeZones[key]);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event that is notified when a property has been changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets connectionImage
        /// </summary>
        public string ConnectionImage
        {
            // Bound as an image source path; set through the property so the view is notified of
            // every change.
            get
            {
                return this.connectionImage;
            }

            set
            {
                this.connectionImage = value;
                this.OnPropertyChanged("ConnectionImage");
            }
        }

        /// <summary>
        /// Gets the devices found on USB and by the Bluetooth discovery (a new list after each change)
        /// </summary>
        public List<AccessibleDevice> Devices
        {
            get
            {
                // A new list is built on each read, so every "Devices" notification gives the
                // binding a different object and callers cannot change the backing list.
                return new List<AccessibleDevice>(this.devices);
            }
        }

        /// <summary>
        /// Gets or sets the device picked from the device list; picking one while nothing is
        /// connected connects to it
        /// </summary>
        public AccessibleDevice SelectedListDevice
        {
            get
            {
                return this.selectedListDevice;
            }

            set
            {
                this.selectedListDevice = value;
                this.OnPropertyChanged("SelectedListDevice");
                // Assigning null, as ResetDeviceProperties does, only clears the selection.
                // Picking another entry while a device is connected changes the selection but does
                // not switch devices.
                if (value != null && this.model.SelectedDevice == null)
                {
                    this.model.ConnectDevice(value);
                }
            }
        }

        /// <summary>
        /// Gets the Device of the selected device
        /// </summary>
        public string Device
        {
            get
            {
                // With no selected device this reads as empty, which is how the disconnected state
                // is shown without storing a value here.
                return this.model.SelectedDevice != null ? this.model.SelectedDevice.Model : string.Empty;
            }

            // The value is discarded; an assignment only raises "Device" so bindings re-read the
            // getter. PropertyChangedHandler and ResetDeviceProperties rely on this to refresh it.
            set
            {
                this.OnPropertyChanged("Device");
            }
        }

        /// <summary>
        /// Gets the Serial Number of the selected device
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return this.model.SelectedDevice != null ? this.model.SelectedDevice.SerialNumber : string.Empty;
            }

            // As with Device, the assigned value is dropped and only the notification is raised.
            set
            {
                this.OnPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// Gets the Software Version of the selected device
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                string softwareVersion = string.Empty;
                if (this.model.SelectedDevice != null)
                {
                    // DD devices report three component versions that are mapped to a release
                    // version; other types supply their own string. The USB connection check in
                    // the handler compares this result with AvailableFirmwareVersion.
                    if (this.model.SelectedDevice.DevType == DeviceType.DD)
                    {
                        softwareVersion = this.firmwareVersions.GetFirmwareReleaseVersion(
                            new SoftwareVersions(
                            this.model.I2DataModel.I2InventoryDataModel.LocatorBootloaderVersion,
                            this.model.I2DataModel.I2InventoryDataModel.LocatorFirmwareVersion,
                            this.model.I2DataModel.I2InventoryDataModel.LocatorDSPVersion));
                    }
                    else
                    {
                        softwareVersion = this.model.SelectedDevice.SoftwareVersion;
                    }
                }

                return softwareVersion;
            }

            set
            {
                this.OnPropertyChanged("SoftwareVersion");
            }
        }

        /// <summary>
        /// Gets the most recently get System Time of the selected device
        /// </summary>
        public string SystemTime
        {
            get
            {
                // Empty when nothing is connected; otherwise the time string last stored on the
                // selected device by the model.
                return this.model.SelectedDevice != null ? this.model.SelectedDevice.SystemTime : string.Empty;
            }

            set
            {
                this.OnPropertyChanged("SystemTime");
            }
        }

        /// <summary>
        /// Gets the Available Firmware Version
        /// </summary>
        public string AvailableFirmwareVersion
        {
            get
            {
                // Read straight from the model; assigning an empty string in ResetDeviceProperties
                // only refreshes the binding and leaves the model's value as it was.
                return this.model.AvailableFirmwareVersion;
            }

            set
            {
                this.OnPropertyChanged("AvailableFirmwareVersion");
            }
        }

        /// <summary>
        /// Gets or sets the Owner for the I2 Locator
        /// </summary>
        public string Owner
        {
            get
            {
                return this.model.Owner;
            }

            set
            {
                // Writes through to the model, so the empty string assigned in
                // ResetDeviceProperties also clears the model's owner; User and Telephone below
                // behave the same way.
                model.Owner = value;
                this.OnPropertyChanged("Owner");
            }
        }

        /// <summary>
        /// Gets or sets the User name for the Locator
        /// </summary>
        public string User
        {
            get
            {
                return this.model.User;
            }

            set
            {
                model.User = value;
                this.OnPropertyChanged("User");
            }
        }

        /// <summary>
        /// Gets or sets the Telephone for the I2 Locator
        /// </summary>
        public string Telephone
        {
            get
            {
                return this.model.Telephone;
            }

            set
            {
                model.Telephone = value;
                this.OnPropertyChanged("Telephone");
            }
        }

        /// <summary>
        /// Gets or sets the Email Address for the I2 Locator
        /// </summary>
        public string EmailAddress
        {
            get
            {
                // Email and Url are held by the I2 inventory model rather than the controller, so
                // they are only meaningful for devices that model describes.
                return this.model.I2DataModel.I2InventoryDataModel.EmailAddress;
            }

            set
            {
                this.model.I2DataModel.I2InventoryDataModel.EmailAddress = value;
                this.OnPropertyChanged("EmailAddress");
            }
        }



        /// <summary>
        /// Gets or sets the Web Address for the I2 Locator
        /// </summary>
        public string Url
        {
            get
            {
                return this.model.I2DataModel.I2InventoryDataModel.Url;
            }

            set
            {
                this.model.I2DataModel.I2InventoryDataModel.Url = value;
                this.OnPropertyChanged("Url");
            }
        }

        /// <summary>
        /// Gets or sets the Bluetooth name for the I2 Locator
        /// </summary>
        public string BluetoothName
        {
            get
            {
                return this.model.I2DataModel.I2ConfigurationDataModel.BluetoothName;
            }

            // The assigned value is dropped; the name can only change through the configuration
            // model, and this setter just refreshes the binding.
            set
            {
                this.OnPropertyChanged("BluetoothName");
            }
        }

        /// <summary>
        /// Gets the latest Health Check date for the I2 Locator
        /// </summary>
        public string LastHealthCheckDate
        {
            get
            {
                // Formatted with the value's own ToString, so the text depends on that type and
                // the current culture.
                return this.model.I2DataModel.I2ConfigurationDataModel.HealthCheckDate.ToString();
            }

            // Assignments only raise the notification, which the handler does when the model
            // reports "HealthCheckDate".
            set
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LastHealthCheckDate"));
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates if Health Check Reminder Mode is daily
        /// </summary>
        public bool HealthCheckDaily
        {
            get
            {
                return this.healthCheckDaily;
            }

            // Bound to one radio option; the three reminder flags are separate fields, so setting
            // one does not clear the others here.
            set
            {
                this.healthCheckDaily = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HealthCheckDaily"));
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates if Health Check Reminder Mode is monthly
        /// </summary>
        public bool HealthCheckMonthly
        {
            get
            {
                return this.healthCheckMonthly;
            }

            set
            {
                this.healthCheckMonthly = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HealthCheckMonthly"));
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates if Health Check Reminder Mode is user set
        /// </summary>
        public bool HealthCheckUser
        {
            get
            {
                return this.healthCheckUser;
            }

            set
            {
                this.healthCheckUser = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HealthCheckUser"));
            }
        }

        /// <summary>
        /// Gets the latest Calibration Verification date for the I2 Locator
        /// </summary>
        public string CalibrationVerificationDate
        {
            get
            {
                // Refreshed when the model reports "CalibrationVerificationDate"; the getter
                // always formats the model's current value.
                return this.model.I2DataModel.I2CalibrationDataModel.CalibrationVerificationDate.ToString();
            }

            set
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalibrationVerificationDate"));
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates if Hazard Strike Mode is set to off
        /// </summary>
        public bool HazardStrikeOff
        {
            get
            {
                return this.hazardStrikeOff;
            }

            // Bound to one hazard strike option; like the health check flags, the three fields are
            // independent.
            set
            {
                this.hazardStrikeOff = value;
                this.OnPropertyChanged("HazardStrikeOff");
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates if Hazard Strike Mode is set to 0.3 metres
        /// </summary>
        public bool HazardStrikePointThreeMetre
        {
            get
            {
                return this.hazardStrikePointThreeMetre;
            }

            set
            {
                this.hazardStrikePointThreeMetre = value;
                this.OnPropertyChanged("HazardStrikePointThreeMetre");
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates if Hazard Strike Mode is set to 0.5 metres
        /// </summary>
        public bool HazardStrikePointFiveMetre
        {
            get
            {
                return this.hazardStrikePointFiveMetre;
            }

            set
            {
                this.hazardStrikePointFiveMetre = value;
                this.OnPropertyChanged("HazardStrikePointFiveMetre");
            }
        }

        /// <summary>
        /// Gets or sets latest System Fault code
        /// </summary>
        public string LatestFaultCode
        {
            get
            {
                return this.latestFaultCode;
            }

            set
            {
                // int.Parse throws on null or non-numeric text, so the model must report digits.
                // The code is then rounded down to an even tens value: "57" gives 5, then 4, then
                // 40, shown as "F40".
                int tmpFaultCode = int.Parse(value);
                tmpFaultCode = tmpFaultCode / 10;
                // Subtracting the remainder makes the tens count even, so "130" becomes 13, then
                // 12, and finally "F120"; "9" becomes 0 and is shown as "F00" because of the "D2"
                // padding.
                tmpFaultCode = tmpFaultCode - tmpFaultCode % 2;
                tmpFaultCode = tmpFaultCode * 10;
                this.latestFaultCode = string.Format("F{0}", tmpFaultCode.ToString("D2"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LatestFaultCode"));
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates if Cal Safe mode is enabled
        /// </summary>
        public bool CalSafe
        {
            get
            {
                return this.calSafe;
            }

            set
            {
                this.calSafe = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalSafe"));
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates if Swing Alert is enabled
        /// </summary>
        public bool SwingAlert
        {
            get
            {
                return this.swingAlert;
            }

            set
            {
                this.swingAlert = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SwingAlert"));
            }
        }

        /// <summary>
        /// Gets or sets Section Visibility
        /// </summary>
        public Visibility InformationSectionVisibility
        {
            get
            {
                return this.informationSectionVisibility;
            }

            set
            {
                this.informationSectionVisibility = value;
                this.OnPropertyChanged("InformationSectionVisibility");
            }
        }

        /// <summary>
        /// Gets or sets I2 Section Visibility
        /// </summary>
        public Visibility I2SectionVisibility
        {
            get
            {
                return this.sectionVisibilityi2;
            }

            set
            {
                this.sectionVisibilityi2 = value;
                this.OnPropertyChanged("I2SectionVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Connection Visibility
        /// </summary>
        public Visibility ConnectionVisibility
        {
            get
            {
                return this.connectionVisibility;
            }

            set
            {
                this.connectionVisibility = value;
                this.OnPropertyChanged("ConnectionVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Available Firmware Visibility
        /// </summary>
        public Visibility AvailableFirmwareVisibility
        {
            get
            {
                return this.availableFirmwareVisibility;
            }

            set
            {
                this.availableFirmwareVisibility = value;
                this.OnPropertyChanged("AvailableFirmwareVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Date Time Visibility
        /// </summary>
        public Visibility DateTimeVisibility
        {
            get
            {
                return this.dateTimeVisibility;
            }

            set
            {
                this.dateTimeVisibility = value;
                this.OnPropertyChanged("DateTimeVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility for iSeries specific controls
        /// </summary>
        public Visibility VisibilityISeries
        {
            get
            {
                return this.visibilityISeries;
            }

            set
            {
                this.visibilityISeries = value;
                this.OnPropertyChanged("VisibilityISeries");
            }
        }

        /// <summary>
        /// Gets or sets Email Visibility
        /// </summary>
        public Visibility EmailVisibility
        {
            get
            {
                return this.emailVisibility;
            }

            set
            {
                this.emailVisibility = value;
                this.OnPropertyChanged("EmailVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Web Address Visibility
        /// </summary>
        public Visibility WebAddressVisibility
        {
            get
            {
                return this.webAddressVisibility;
            }

            set
            {
                this.webAddressVisibility = value;
                this.OnPropertyChanged("WebAddressVisibility");
            }
        }

        /// <summary>
        /// Gets or sets USB Branch Visibility
        /// </summary>
        public Visibility USBBranchVisibility
        {
            get
            {
                return this.usbBranchVisibility;
            }

            set
            {
                this.usbBranchVisibility = value;
                this.OnPropertyChanged("USBBranchVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Bluetooth Branch Visibility
        /// </summary>
        public Visibility BluetoothBranchVisibility
        {
            get
            {
                return this.bluetoothBranchVisibility;
            }

            set
            {
                this.bluetoothBranchVisibility = value;
                this.OnPropertyChanged("BluetoothBranchVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Firmware Progress Bar Visibility
        /// </summary>
        public Visibility FirmwareProgressBarVisibility
        {
            get
            {
                return this.firmwareProgressBarVisibility;
            }

            set
            {
                this.firmwareProgressBarVisibility = value;
                this.OnPropertyChanged("FirmwareProgressBarVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Logo Progress Bar Visibility
        /// </summary>
        public Visibility LogoProgressBarVisibility
        {
            get
            {
                return this.logoProgressBarVisibility;
            }

            set
            {
                this.logoProgressBarVisibility = value;
                this.OnPropertyChanged("LogoProgressBarVisibility");
            }
        }

        /// <summary>
        /// Gets or sets USB Connection Visibility
        /// </summary>
        public Visibility USBConnectionVisibility
        {
            get
            {
                return this.usbConnectionVisibility;
            }

            set
            {
                this.usbConnectionVisibility = value;
                this.OnPropertyChanged("USBConnectionVisibility");
            }
        }
        
        /// <summary>
        /// Gets FirmwareDownloadProgress
        /// </summary>
        public int FirmwareDownloadProgress
        {
            get
            {
                return this.model.FirmwareDownloadProgress;
            }
        }

        /// <summary>
        /// Gets or sets tool tip text for the Locator Connection button
        /// </summary>
        public string LocatorConnectionToolTip
        {
            get
            {
                return this.locatorConnectionToolTip;
            }

            set
            {
                this.locatorConnectionToolTip = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LocatorConnectionToolTip"));
            }
        }

        /// <summary>
        /// Gets or sets the collection of UTC Time Zones
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> UTCTimeZones
        {
            get
            {
                return this.utcTimeZones;
            }

            private set
            {
                this.utcTimeZones = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UTCTimeZones"));
            }
        }

        /// <summary>
        /// Gets or sets the Selected UTC Time Zone
        /// </summary>
        public string SelectedUTCTimeZone
        {
            get
            {
                return this.selectedUTCTimeZone;
            }

            set
            {
                // Null, empty and unchanged values are ignored without a notification, so
                // re-selecting the current zone never prompts the user.
                if (value != null && value != string.Empty && this.selectedUTCTimeZone != value)
                {
                    // True only after the locator has reported its zone once, so this prompt
                    // appears for choices made by the user after that point.
                    if (this.updateUTCTimeZoneOnLocator)
                    {
                        MessageBoxResult result =
                            System.Windows.MessageBox.Show(string.Format("Are you sure you want to update the locator UTC Time Zone to {0}?", value), string.Empty, MessageBoxButton.YesNo);
                        // The box offers Yes and No, so this branch runs only when the user
                        // answers Yes; otherwise the field keeps its old value.
                        if (result == MessageBoxResult.Yes)
                        {
                            // The locator is updated before the field is stored, so if the model
                            // call throws, the selection stays at the old value.
                            this.UpdateUTCTimeZoneOnLocator(value);
                            this.selectedUTCTimeZone = value;
                            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedUTCTimeZone"));
                        }
                    }
                    else
                    {
                        // Taken while the locator's own value is being applied by
                        // PropertyChangedHandler, or before any zone has been reported, so nothing
                        // is sent to the device.
                        this.selectedUTCTimeZone = value;
                        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedUTCTimeZone"));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets TimeZoneVisibility
        /// </summary>
        public Visibility TimeZoneVisibility
        {
            get
            {
                return this.timeZoneVisibility;
            }

            set
            {
                this.timeZoneVisibility = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TimeZoneVisibility"));
            }
        }

        /// <summary>
        /// Gets or sets the command for the update iSeries Time button
        /// </summary>
        public ManageDeviceTabUpdateISeriesTimeCommand UpdateISeriesTimeButtonCommand
        {
            get
            {
                // Built lazily with this view model as its argument, and the same instance is
                // returned on every later read.
                if (this.updateISeriesTimeButtonCommand == null)
                {
                    this.updateISeriesTimeButtonCommand = new ManageDeviceTabUpdateISeriesTimeCommand(this);
                }

                return this.updateISeriesTimeButtonCommand;
            }
            // The private setter has an empty body, so assigning this property has no effect; the
            // other command setters below work the same way.
            private set
            { }
        }

        /// <summary>
        /// Gets or sets the command for the Update Firmware button
        /// </summary>
        public ManageDeviceTabUpdateFirmwareCommand UpdateFirmwareButtonCommand
        {
            get
            {
                if (this.updateFirmwareButtonCommand == null)
                {
                    this.updateFirmwareButtonCommand = new ManageDeviceTabUpdateFirmwareCommand(this);
                }

                return this.updateFirmwareButtonCommand;
            }
            private set
            { }
        }

        /// <summary>
        /// Gets or sets the command for the Update Settings button
        /// </summary>
        public ManageDeviceTabUpdateSettingsCommand UpdateSettingsButtonCommand
        {
            get
            {
                if (this.updateSettingsButtonCommand == null)
                {
                    this.updateSettingsButtonCommand = new ManageDeviceTabUpdateSettingsCommand(this);
                }

                return this.updateSettingsButtonCommand;
            }
            private set
            { }
        }

        /// <summary>
        /// Gets or sets the command for the Connect/Disconnect button
        /// </summary>
        public ManageDeviceTabConnectCommand ConnectButtonCommand
        {
            get
            {
                if (this.connectButtonCommand == null)
                {
                    this.connectButtonCommand = new ManageDeviceTabConnectCommand(this);
                }

                return this.connectButtonCommand;
            }
            private set
            { }
        }

        /// <summary>
        /// Gets or sets the command for the Update Information button
        /// </summary>
        public ManageDeviceTabUpdateLocatorInformationCommand UpdateInformationButtonCommand
        {
            get
            {
                if (this.updateInformationButtonCommand == null)
                {
                    this.updateInformationButtonCommand = new ManageDeviceTabUpdateLocatorInformationCommand(this);
                }

                // This command and the ones after it have no setter at all, so the field can be
                // set only by the getter.
                return this.updateInformationButtonCommand;
            }
        }

        /// <summary>
        /// Gets or sets the command for the Update Maintenance Settings button
        /// </summary>
        public ManageDeviceTabUpdateMaintenanceSettingsCommand UpdateMaintenanceSettingsButtonCommand
        {
            get
            {
                if (this.updateMaintenanceSettingsButtonCommand == null)
                {
                    this.updateMaintenanceSettingsButtonCommand = new ManageDeviceTabUpdateMaintenanceSettingsCommand(this);
                }

                return this.updateMaintenanceSettingsButtonCommand;
            }
        }

        /// <summary>
        /// Gets or sets the command for the Update Alert Settings button
        /// </summary>
        public ManageDeviceTabUpdateAlertSettingsCommand UpdateAlertSettingsButtonCommand
        {
            get
            {
                if (this.updateAlertSettingsButtonCommand == null)
                {
                    this.updateAlertSettingsButtonCommand = new ManageDeviceTabUpdateAlertSettingsCommand(this);
                }

                return this.updateAlertSettingsButtonCommand;
            }
        }

        /// <summary>
        /// Gets the command for the Update Alerts (Cal Safe) button
        /// </summary>
        public ManageDeviceTabUpdateAlertsCommand UpdateAlertsButtonCommand
        {
            get
            {
                if (this.updateAlertsButtonCommand == null)
                {
                    this.updateAlertsButtonCommand = new ManageDeviceTabUpdateAlertsCommand(this);
                }

                return this.updateAlertsButtonCommand;
            }
        }

        /// <summary>
        /// Gets the command for the Reset Logo button
        /// </summary>
        public ManageDeviceTabResetLogoCommand ResetLogoButtonCommand
        {
            get
            {
                if (this.resetLogoButtonCommand == null)
                {
                    this.resetLogoButtonCommand = new ManageDeviceTabResetLogoCommand(this);
                }

                return this.resetLogoButtonCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates file
        /// </summary>
        public virtual void UpdateFile()
        {
            // The filter lists JPEG first, so the dialog opens on that file type; DefaultExt only
            // adds ".png" to a name typed without an extension.
            var op = new OpenFileDialog() { DefaultExt = ".png", Filter = "JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpg|GIF Files (*.gif)|*.gif" };
            bool? result = op.ShowDialog();

            // ShowDialog returns a nullable bool; cancelling gives false and leaves both flags and
            // the model untouched.
            if (result == true)
            {
                string filePath = op.FileName;
                // The flags are set before DownloadInProgress so that when the handler's
                // "DownloadInProgress" case runs it already knows to show the logo bar rather than
                // the firmware bar.
                this.logoUpdateRequested = true;
                this.firmwareUpdateRequested = false;
                this.model.DownloadInProgress = true;
                // The user's chosen path is passed with false; ResetLogo calls the same method
                // with a fixed name and true.
                this.model.I2DataModel.UpgradeLocatorFile(filePath, false);
            }
        }
        
        /// <summary>
        /// Refreshes the device list while nothing is connected, otherwise disconnects the device
        /// </summary>
        public void Connect()
        {
            // The same button both searches and disconnects; the connect icon and tool tip set by
            // the handler show which branch the next click will take.
            if (this.model.SelectedDevice == null)
            {
                // USB entries come now, Bluetooth ones when the discovery completes.
                this.model.FindUsbDevices(ref this.devices);
                // Raised between the two searches so USB entries appear before the Bluetooth
                // search starts.
                this.OnPropertyChanged("Devices");
                // By reference, so the model can work on the same list that Devices copies;
                // BluetoothDiscoveryComplete later replaces its Bluetooth entries.
                this.model.SearchForLocators(ref this.devices);
            }
            else
            {
                // The screen is not reset here; it changes when the model reports "SelectedDevice"
                // and the handler finds no device.
                this.model.DisconnectDevice();
            }
        }

        /// <summary>
        /// Notifies the user interface that a property has changed
        /// </summary>
        /// <param name="propertyName">The name of the property on the View Model</param>
        public void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing, so properties may be set
            // before the view binds.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Updates Alert Settings
        /// </summary>
        public void UpdateAlertSettings()
        {
            // This overload writes one setting straight to the I2 data model, while the
            // two-argument UpdateAlertSettings goes through the controller.
            List<Setting> settings = new List<Setting>();

            // Update Cal Safe mode
            Setting calSafeSetting = new Setting("CalCheck", this.calSafe.ToString());
            settings.Add(calSafeSetting);

            this.model.I2DataModel.SetConfiguration(settings);
        }

        /// <summary>
        /// Resets the logo file
        /// </summary>
        internal void ResetLogo()
        {
            // Same flag order as UpdateFile: logo flag first, then DownloadInProgress, so the logo
            // progress bar is the one shown.
            this.logoUpdateRequested = true;
            this.firmwareUpdateRequested = false;
            this.model.DownloadInProgress = true;
            // A fixed file name and true are passed instead of a path chosen by the user.
            this.model.I2DataModel.UpgradeLocatorFile("selmedex.Start_up_Screen.png", true);
        }

        /// <summary>
        /// Handles firmware updates
        /// </summary>
        internal void UpdateFirmware()
        {
            // This throws if called with no device selected. Only DD and DA devices start an
            // upgrade; for any other type both flags are cleared and nothing is sent.
            switch (this.model.SelectedDevice.DevType)
            {
                case DeviceType.DD:
                case DeviceType.DA:
                    // The firmware flag is set before the upgrade starts so progress notifications
                    // reveal the firmware bar; unlike the logo paths, DownloadInProgress is not
                    // set here.
                    this.firmwareUpdateRequested = true;
                    this.logoUpdateRequested = false;
                    this.model.UpgradeFirmware();
                    break;
                default:
                    this.firmwareUpdateRequested = false;
                    this.logoUpdateRequested = false;
                    break;
            }
        }

        /// <summary>
        /// Updates the Locators information
        /// </summary>
        /// <param name="owner">The owner</param>
        /// <param name="url">The url</param>
        /// <param name="telephone">The telephone</param>
        /// <param name="emailAddress">The email address</param>
        /// <param name="user">The user</param>
        internal void UpdateLocatorInformation(string owner, string url, string telephone, string emailAddress, string user)
        {
            // The five values are passed to the controller in this order; the Owner, User and
            // Telephone properties also write to that controller as they are edited.
            this.model.UpdateLocatorInformation(owner, url, telephone, emailAddress, user);
        }

        /// <summary>
        /// Updates the maintenance settings
        /// </summary>
        /// <param name="mode">HealthCheckReminderMode</param>
        internal void UpdateMaintenanceSettings(HealthCheckReminderMode mode)
        {
            // The reminder flag properties are not read here; the caller supplies the mode
            // directly.
            this.model.UpdateMaintenanceSettings(mode);
        }

        /// <summary>
        /// Updates the alert settings
        /// </summary>
        /// <param name="swingAlert">The swing alert setting</param>
        /// <param name="hazardMode">The hazardd mode setting</param>
        internal void UpdateAlertSettings(bool swingAlert, HazardStrike hazardMode)
        {
            // Goes through the controller, unlike the parameterless overload above, which only
            // sends the Cal Safe value.
            this.model.UpdateAlertSettings(swingAlert, hazardMode);
        }

        /// <summary>
        /// Updates the iSeries date/time
        /// </summary>
        internal void UpdateISeriesDateTime()
        {
            this.model.UpdateISeriesDateTime();
        }

        /// <summary>
        /// Uploads a custom bluetooth string to the Locator
        /// </summary>
        /// <param name="format">The custom format to upload</param>
        internal void UploadCustomBluetoothStringToLocator(CustomBluetoothFormat format)
        {
            this.model.UploadCustomBluetoothStringToLocator(format);
        }

        /// <summary>
        /// Uploads the shield program to the locator
        /// </summary>
        /// <param name="format">The CustomShieldFormat object</param>
        internal void UploadShieldSettingsToLocator(CustomShieldFormat format)
        {
            this.model.UploadShieldSettingsToLocator(format);
        }

        /// <summary>
        /// Handles the PropertyChanged events from the Data Model
        /// </summary>
        /// <param name="sender">Object invoking the event handler</param>
        /// <param name="e">Arguments included with the event, including the name of the property</param>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Names not matched by any case raise nothing here but still reach the cursor reset at
            // the end.
            switch (e.PropertyName)
            {
                case "Device":
                    this.OnPropertyChanged("Device");
                    break;
                case "SerialNumber":
                    this.OnPropertyChanged("SerialNumber");
                    break;
                case "SoftwareVersion":
                    this.OnPropertyChanged("SoftwareVersion");
                    break;
                case "SystemTime":
                    // The assignment already raises "SystemTime", since the setter drops the value
                    // and only notifies.
                    this.SystemTime = this.model.SelectedDevice.SystemTime;
                    this.OnPropertyChanged("SystemTime");
                    break;
                case "AvailableFirmwareVersion":
                    this.OnPropertyChanged("AvailableFirmwareVersion");
                    break;
                case "UTCTimeZone":
                    SessionID session = new SessionID();
                    // The locator reports an integer key; it is mapped through SessionID's table
                    // and used only if that display string is in the list built by the
                    // constructor.
                    if (this.UTCTimeZones.Contains(session.UTCTimeZones[this.model.I2DataModel.I2InventoryDataModel.UTCTimeZone]))
                    {
                        // Clearing the flag stops the setter from asking the user and writing the
                        // same zone back to the locator; setting it afterwards makes later user
                        // choices prompt.
                        this.updateUTCTimeZoneOnLocator = false;
                        this.SelectedUTCTimeZone = session.UTCTimeZones[this.model.I2DataModel.I2InventoryDataModel.UTCTimeZone];
                        this.updateUTCTimeZoneOnLocator = true;
                    }

                    break;
                case "Owner":
                    this.OnPropertyChanged("Owner");
                    break;
                case "User":
                    this.OnPropertyChanged("User");
                    break;
                case "Telephone":
                    this.OnPropertyChanged("Telephone");
                    break;
                case "EmailAddress":
                    this.OnPropertyChanged("EmailAddress");
                    break;
                case "Url":
                    this.OnPropertyChanged("Url");
                    break;
                case "BluetoothName":
                    this.OnPropertyChanged("BluetoothName");
                    break;
                case "HealthCheckDate":
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LastHealthCheckDate"));
                    break;
                case "HealthCheckReminderMode":
                    // Three separate checks, so at most one flag is set per report; a mode
                    // matching none of them sets no flag.
                    if (this.model.I2DataModel.I2ConfigurationDataModel.HealthCheckReminderMode == HealthCheckReminderMode.HEALTH_CHECK_DAILY)
                    {
                        this.HealthCheckDaily = true;
                    }

                    if (this.model.I2DataModel.I2ConfigurationDataModel.HealthCheckReminderMode == HealthCheckReminderMode.HEALTH_CHECK_MONTHLY)
                    {
                        this.HealthCheckMonthly = true;
                    }

                    if (this.model.I2DataModel.I2ConfigurationDataModel.HealthCheckReminderMode == HealthCheckReminderMode.HEALTH_CHECK_NOW)
                    {
                        this.HealthCheckUser = true;
                    }

                    break;
                case "CalibrationVerificationDate":
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalibrationVerificationDate"));
                    break;
                case "CalSafe":
                    // Assigned through the property so the view is notified; this value later
                    // feeds the parameterless UpdateAlertSettings.
                    this.CalSafe = this.model.I2DataModel.I2ConfigurationDataModel.CalSafe;
                    break;
                case "HazardStrikeMode":
                    // Same pattern as the reminder mode: the option matching the reported mode is
                    // set to true and the others are left as they were.
                    if (this.model.I2DataModel.I2ConfigurationDataModel.HazardStrikeMode == HazardStrike.ZERO_METRE)
                    {
                        this.HazardStrikeOff = true;
                    }

                    if (this.model.I2DataModel.I2ConfigurationDataModel.HazardStrikeMode == HazardStrike.POINT_THREE_METRE)
                    {
                        this.HazardStrikePointThreeMetre = true;
                    }

                    if (this.model.I2DataModel.I2ConfigurationDataModel.HazardStrikeMode == HazardStrike.POINT_FIVE_METRE)
                    {
                        this.HazardStrikePointFiveMetre = true;
                    }

                    break;
                case "LatestFaultCode":
                    // Passes the raw code through the LatestFaultCode setter, which parses and
                    // rounds it before storing.
                    this.LatestFaultCode = this.model.I2DataModel.I2SystemDataModel.LatestFaultCode;
                    break;
                case "SwingAlert":
                    this.SwingAlert = this.model.I2DataModel.I2ConfigurationDataModel.SwingAlert;
                    break;
                case "SelectedDevice":
                    // Each known type shows its own set of sections: DD shows the information, I2,
                    // firmware, date, email, web and time zone sections; IS shows information,
                    // date and the iSeries controls; DA shows only the firmware section.
                    if (this.model.SelectedDevice != null)
                    {
                        switch (this.model.SelectedDevice.DevType)
                        {
                            case DeviceType.DD:
                                this.ConnectionVisibility = Visibility.Collapsed;
                                this.InformationSectionVisibility = Visibility.Visible;
                                this.I2SectionVisibility = Visibility.Visible;
                                this.AvailableFirmwareVisibility = Visibility.Visible;
                                this.DateTimeVisibility = Visibility.Visible;
                                this.EmailVisibility = Visibility.Visible;
                                this.WebAddressVisibility = Visibility.Visible;

                                // These assignments discard their values and only make bindings
                                // re-read the getters, which now see the connected device.
                                this.Device = this.model.SelectedDevice.Model;
                                this.SerialNumber = this.model.SelectedDevice.SerialNumber;
                                this.SoftwareVersion = this.model.SelectedDevice.SoftwareVersion;
                                this.SystemTime = this.model.SelectedDevice.SystemTime;

                                // Switching to the exit icon and disconnect tool tip matches
                                // Connect, which now takes its disconnect branch.
                                this.ConnectionImage = "Icons/48px/EXIT.png";
                                this.LocatorConnectionToolTip = UiStrings.DisconnectLocator;

                                this.TimeZoneVisibility = Visibility.Visible;

                                this.VisibilityISeries = Visibility.Collapsed;
                                break;
                            // IS devices hide the I2 and time zone sections and show the iSeries
                            // controls instead.
                            case DeviceType.IS:
                                this.ConnectionVisibility = Visibility.Collapsed;
                                this.InformationSectionVisibility = Visibility.Visible;
                                this.I2SectionVisibility = Visibility.Collapsed;
                                this.AvailableFirmwareVisibility = Visibility.Collapsed;
                                this.EmailVisibility = Visibility.Collapsed;
                                this.DateTimeVisibility = Visibility.Visible;
                                this.WebAddressVisibility = Visibility.Collapsed;

                                this.Device = this.model.SelectedDevice.Model;
                                this.SerialNumber = this.model.SelectedDevice.SerialNumber;
                                this.SoftwareVersion = this.model.SelectedDevice.SoftwareVersion;
                                this.SystemTime = this.model.SelectedDevice.SystemTime;
                                this.ConnectionImage = "Icons/48px/EXIT.png";
                                this.LocatorConnectionToolTip = UiStrings.DisconnectLocator;

                                this.TimeZoneVisibility = Visibility.Collapsed;

                                this.VisibilityISeries = Visibility.Visible;
                                break;
                            // DA devices show only the firmware section, so the information
                            // section is collapsed rather than hidden.
                            case DeviceType.DA:
                                this.ConnectionVisibility = Visibility.Collapsed;
                                this.InformationSectionVisibility = Visibility.Collapsed;
                                this.I2SectionVisibility = Visibility.Collapsed;
                                this.AvailableFirmwareVisibility = Visibility.Visible;
                                this.WebAddressVisibility = Visibility.Collapsed;
                                this.DateTimeVisibility = Visibility.Collapsed;
                                this.EmailVisibility = Visibility.Collapsed;

                                this.Device = this.model.SelectedDevice.Model;
                                this.SerialNumber = this.model.SelectedDevice.SerialNumber;
                                this.SoftwareVersion = this.model.SelectedDevice.SoftwareVersion;
                                this.SystemTime = this.model.SelectedDevice.SystemTime;
                                this.ConnectionImage = "Icons/48px/EXIT.png";
                                this.LocatorConnectionToolTip = UiStrings.DisconnectLocator;

                                this.TimeZoneVisibility = Visibility.Collapsed;

                                this.VisibilityISeries = Visibility.Collapsed;
                                break;
                            default:
                                // An unrecognised type gets the disconnected layout, which also
                                // clears SelectedListDevice, but the device stays selected in the
                                // model.
                                this.ResetDeviceProperties();
                                break;
                        }

                        // Shown only for USB connections whose version differs from the available
                        // one; for example "2.1" against "2.3" shows it, while equal strings or a
                        // Bluetooth link collapse it.
                        if (this.model.SelectedDevice.ConnType == ConnectionType.USB &&
                            this.SoftwareVersion != this.AvailableFirmwareVersion)
                        {
                            this.USBConnectionVisibility = Visibility.Visible;
                        }
                        else
                        {
                            this.USBConnectionVisibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // No selected device means a disconnect, so every field and section
                        // returns to its starting state.
                        this.ResetDeviceProperties();
                    }

                    break;
                case "FirmwareDownloadProgress":
                    // A positive value reveals the bar for whichever request is pending; with
                    // neither flag set no bar is shown, though the value is still notified.
                    if (this.model.FirmwareDownloadProgress > 0)
                    {
                        if (this.firmwareUpdateRequested)
                        {
                            this.FirmwareProgressBarVisibility = Visibility.Visible;
                        }
                        else if (this.logoUpdateRequested)
                        {
                            this.LogoProgressBarVisibility = Visibility.Visible;
                        }

                        this.OnPropertyChanged("FirmwareDownloadProgress");
                    }
                    else
                    {
                        // Zero or less collapses both bars, so a progress reset to zero hides the
                        // bar even while a download may still be marked in progress.
                        this.FirmwareProgressBarVisibility = Visibility.Collapsed;
                        this.LogoProgressBarVisibility = Visibility.Collapsed;
                    }

                    this.OnPropertyChanged("FirmwareDownloadProgress");
                    break;
                case "DownloadInProgress":
                    // Showing one bar always hides the other, so the two bars are never visible
                    // together through this case.
                    if (this.model.DownloadInProgress)
                    {
                        if (this.firmwareUpdateRequested)
                        {
                            this.FirmwareProgressBarVisibility = Visibility.Visible;
                            this.LogoProgressBarVisibility = Visibility.Collapsed;
                        }
                        else if (this.logoUpdateRequested)
                        {
                            this.LogoProgressBarVisibility = Visibility.Visible;
                            this.FirmwareProgressBarVisibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // When the download ends both bars are hidden; the request flags keep
                        // their values until the next request.
                        this.LogoProgressBarVisibility = Visibility.Collapsed;
                        this.FirmwareProgressBarVisibility = Visibility.Collapsed;
                    }

                    break;
            }

            // Runs after every notification from any model. The override cursor is reset only on
            // an STA thread; on other threads it is left as it is.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                if (Application.Current != null)
                {
                    // Dispatcher.Invoke runs the reset synchronously on the application's UI
                    // thread before the handler returns.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Mouse.OverrideCursor = null;
                    }));
                }
                else
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Lists each I-series locator the Bluetooth discovery found; USB entries stay
        /// </summary>
        /// <param name="sender">Object invoking the event handler</param>
        /// <param name="e">Arguments included with the event</param>
        private void BluetoothDiscoveryComplete(object sender, EventArgs e)
        {
            // Old Bluetooth entries are dropped first so repeated discoveries do not list the same
            // locator twice, while USB entries found by Connect stay in the list.
            this.devices.RemoveAll(device => device.ConnType == ConnectionType.BT);
            foreach (CalbeRel.LocatorCommunications.BluetoothLocatorIdentity locator in this.model.BluetoothManager.locatorList)
            {
                // The check uses the upper-cased name, so "iSeries 42" matches as "ISERIES 42";
                // locators whose names do not start that way are not listed.
                if (locator.name.ToUpper().StartsWith("ISERIES"))
                {
                    // Every entry is typed as IS over Bluetooth, and the locator name serves as
                    // both the Bluetooth name and the Id.
                    this.devices.Add(new AccessibleDevice { DevType = DeviceType.IS, ConnType = ConnectionType.BT, BtName = locator.name, Id = locator.name });
                }
            }

            // Raised after the list is rebuilt so the binding reads a fresh copy through Devices.
            this.OnPropertyChanged("Devices");
        }

        /// <summary>
        /// Sets all disconnected properties to their default states
        /// </summary>
        private void ResetDeviceProperties()
        {
            // Restores the disconnected layout that the constructor starts with: connection
            // controls visible and every device section collapsed.
            this.ConnectionVisibility = Visibility.Visible;
            this.InformationSectionVisibility = Visibility.Collapsed;
            this.I2SectionVisibility = Visibility.Collapsed;
            this.AvailableFirmwareVisibility = Visibility.Collapsed;
            this.EmailVisibility = Visibility.Collapsed;
            this.WebAddressVisibility = Visibility.Collapsed;
            this.FirmwareProgressBarVisibility = Visibility.Collapsed;
            this.LogoProgressBarVisibility = Visibility.Collapsed;

            // These assignments only refresh bindings, since their getters read the model and
            // already return empty once no device is selected.
            this.SystemTime = string.Empty;
            this.Device = string.Empty;
            this.SerialNumber = string.Empty;
            this.SoftwareVersion = string.Empty;
            this.AvailableFirmwareVersion = string.Empty;
            // Owner, Telephone, EmailAddress and User write through to the model, so these lines
            // do clear the stored values.
            this.Owner = string.Empty;
            this.Telephone = string.Empty;
            this.EmailAddress = string.Empty;
            // Written straight to the inventory model rather than through the Url property, so
            // this line raises no "Url" notification of its own.
            this.model.I2DataModel.I2InventoryDataModel.Url = string.Empty;
            this.User = string.Empty;
            this.ConnectionImage = "Icons/48px/SEARCH.png";
            this.LocatorConnectionToolTip = UiStrings.RefreshLocators;
            // Setting null only clears the selection; the setter connects only for a non-null
            // value.
            this.SelectedListDevice = null;

            this.TimeZoneVisibility = Visibility.Collapsed;

            this.VisibilityISeries = Visibility.Collapsed;
        }

        /// <summary>
        /// Updates the locators UTC Time Zone
        /// </summary>
        /// <param name="selectedUTCTimeZone">The new UTC Time Zone</param>
        private void UpdateUTCTimeZoneOnLocator(string selectedUTCTimeZone)
        {
            // Called by the SelectedUTCTimeZone setter only after the user confirms, and before
            // the new value is stored.
            this.model.UpdateUTCTimeZoneOnLocator(selectedUTCTimeZone);
        }

        #endregion
    }
}
