/*
 * Connects the application to three kinds of device and exposes their state as bindable
 * properties: DD and DA devices over a serial port, and IS locators over Bluetooth. The
 * constructor builds one data model per device kind and routes their PropertyChanged events into
 * PropertyChangedHandler. That handler copies a model's value into the controller's own property,
 * usually only when the sender matches the kind of SelectedDevice. ConnectDevice sets
 * SelectedDevice and ConnectionType before the model-specific connect, and it falls back to
 * DisconnectDevice on failure. For IS locators, a 1 ms DispatcherTimer pumps the locator, and a
 * second timer drives the Start/Expired/Stop handling in MonitorLocatorConnect. A background
 * thread polls a queue folder and imports the CSV files that the queue files name into the
 * database.
 */
using CalbeRel.Locators;
using CalbeRel.Locators.I2;
using CalbeRel.LocatorCommunications;
using CalbeRel.Transmitters;
using selmedex;
using Selmedex.Data;
using Selmedex.DataModels.Interfaces;
using Selmedex.Enumerations;
using Selmedex.Models.DDLocator.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Task = System.Threading.Tasks.Task;
// The application settings are the ones SimulationSettings keeps in <exe>_Settings.xml.
using AppSettings = Selmedex.SimulationSettings;
using Locator = CalbeRel.Locators.Locator;

namespace Selmedex.DataModels {
    /// <summary>
    /// Controls the device.
    /// </summary>
    public class DeviceController : INotifyPropertyChanged {
        /// <summary>
        /// Used once, as the folder name under the local application data folder that holds the
        /// database import queue.
        /// </summary>
        private const string APPNAME = "selmedex";

        /*************
        * Variables *
        *************/

        private IComPortFinder comPortFinder;
        /// <summary>
        /// Starts at None; every assignment through the ConnectionType property also resets
        /// DownloadMode and may replace AvailableFirmwareVersion.
        /// </summary>
        private ConnectionType connectionType = ConnectionType.None;
        private AccessibleDevice selectedDevice;
        /// <summary>
        /// Restarted on each IS connect attempt; when it ticks, the connect attempt is treated as
        /// expired.
        /// </summary>
        private DispatcherTimer timerConnect;
        /// <summary>
        /// Pumps the IS locator; started in ConnectDevice for IS devices and stopped in
        /// DisconnectDevice.
        /// </summary>
        private DispatcherTimer timerISeries;
        /// <summary>
        /// Loaded in the constructor; its simulation flag and port decide whether a DD port is
        /// treated as the simulator.
        /// </summary>
        private SimulationSettings simulationSettings = new SimulationSettings();
        private bool downloadInProgress = false;
        private bool downloadComplete = false;
        private bool importInProgress = false;
        /// <summary>
        /// Stays null until CsvCulture is assigned; the import worker reads this field on each pass
        /// rather than the value it was started with.
        /// </summary>
        private CultureInfo csvCulture;

        private string firmwareDownloadDescription = string.Empty;
        private int firmwareDownloadProgress = 0;
        private int fileDownloadProgress = 0;
        private int overallDownloadProgress = 0;
        private string availableFirmwareVersion = string.Empty;
        private string owner = string.Empty;
        private string user = string.Empty;
        private string telephone = string.Empty;
        /// <summary>
        /// A separate instance from simulationSettings, filled by LoadAppSettings and exposed
        /// through Settings.
        /// </summary>
        private AppSettings settings = new AppSettings();
        /// <summary>
        /// Cleared on every ConnectionType change and set from the models' log retrieval or comms
        /// mode.
        /// </summary>
        private bool downloadMode = false;

        //For LogAndFileInfoPanel properties
        private string logRange = string.Empty;

        /// <summary>
        /// These three are copied in from the data models by PropertyChangedHandler, not computed
        /// here.
        /// </summary>
        private int dateSearchStartFile = 0;
        private int dateSearchEndFile = 0;
        private int numberOfSessions = 0;
        /// <summary>
        /// Must be set before the worker thread starts, because each worker pass builds its search
        /// path from this field.
        /// </summary>
        private string queueFileFolder = string.Empty;

        /***************
        * Constructors *
        ***************/

        public DeviceController(IComPortFinder comPortFinder, bool createISeriesDebugLog = false) {
            // The Bluetooth manager must exist before I2DataModel, which receives it, and before
            // the discovery event is subscribed.
            BluetoothManager = new BluetoothLocatorManager();
            this.comPortFinder = comPortFinder;
            BluetoothManager.NotifyDiscoveryComplete += BluetoothDiscoveryComplete;
            // Each model gets this controller, so the models can call back into it.
            I2DataModel = new I2DataModel(this, BluetoothManager);
            ISeriesDataModel = new ISeriesDataModel(this, createISeriesDebugLog);
            T2DataModel = new T2DataModel(this);
            LogRetrievalDataModel = new LogRetrievalDataModel();
            DatabaseDataModel = new DatabaseDataModel(this);
            // Four models share one handler, which tells them apart by sender; the database model
            // has its own handler, which forwards only the serial number list.
            I2DataModel.PropertyChanged += PropertyChangedHandler;
            T2DataModel.PropertyChanged += PropertyChangedHandler;
            ISeriesDataModel.PropertyChanged += PropertyChangedHandler;
            LogRetrievalDataModel.PropertyChanged += PropertyChangedHandler;
            DatabaseDataModel.PropertyChanged += DatabasePropertyChangedHandler;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SerialNumbersInDatabase"));

            // The interval is whole seconds from the application settings; for example, a setting
            // of 30 lets an IS connect attempt run 30 s without a restart.
            timerConnect = new DispatcherTimer();
            timerConnect.Tick += ConnectionTimerExpiredEventHandler;
            timerConnect.Interval = new TimeSpan(0, 0, selmedex.Properties.Settings.Default.ConnectionTimeoutSeconds);

            // The I-series locator talks through the Bluetooth manager and is driven from the UI
            // thread: each tick reads what the channel holds and lets clock() handle one message.
            ISeriesDataModel.CurrentLocator.setCommsChannel(BluetoothManager);
            // The locator reports identity, file lists, files and comms status to ISeriesDataModel
            // through these four handlers.
            ISeriesDataModel.CurrentLocator.addReceivedIdentityEventHandler(ISeriesDataModel.LocatorGotIdentity);
            ISeriesDataModel.CurrentLocator.addReceivedFileListEventHandler(ISeriesDataModel.LocatorGotFileList);
            ISeriesDataModel.CurrentLocator.addReceivedFileEventHandler(ISeriesDataModel.LocatorGotFile);
            ISeriesDataModel.CurrentLocator.addCommsStatusEventHandler(ISeriesDataModel.LocatorCommsStatus);
            // Received files go to SelmeDexShield\LogFiles under the user's Personal folder; the
            // path is built by concatenation, so it keeps its trailing backslash.
            ISeriesDataModel.CurrentLocator.setFileDestination(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\SelmeDexShield\LogFiles\");
            // A DispatcherTimer ticks on the UI thread, so this 1 ms interval only asks for the
            // pump to run as often as the dispatcher allows; the timer is not started until an IS
            // connect.
            timerISeries = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1) };
            timerISeries.Tick += (sender, e) => {
                ISeriesDataModel.CurrentLocator.getReceiveDataFromChannel();
                ISeriesDataModel.CurrentLocator.clock();
            };

            // With simulation switched on in <exe>_Settings.xml, the I2 simulator answers on its port.
            SimulationSettings.Load(ref simulationSettings);

            //make a place to store db import queue files
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // CreateDirectory does nothing when the folder already exists, so this is safe to run
            // on every start.
            string dbqueuePath = Path.Combine(appDataPath, APPNAME, "dbqueue");
            System.IO.Directory.CreateDirectory(dbqueuePath);
            // The same folder is given both to the worker (through this field) and to QueueFile,
            // so producers and the consumer agree on where queue files live.
            queueFileFolder = dbqueuePath;
            QueueFile.SetPath(dbqueuePath);
            // Runs last, so the queue folder exists and is recorded before the first poll.
            StartDatabaseWorkerThread();
        }

        /*************
        * Properties *
        *************/

        public event EventHandler NotifyBluetoothDiscoveryComplete;

        /// <summary>
        /// Raised both through OnPropertyChanged and directly by many setters; the two forms behave
        /// the same.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public I2DataModel I2DataModel { get; set; }

        public ISeriesDataModel ISeriesDataModel { get; set; }

        public T2DataModel T2DataModel { get; set; }

        public LogRetrievalDataModel LogRetrievalDataModel { get; set; }

        public DatabaseDataModel DatabaseDataModel { get; set; }

        public BluetoothLocatorManager BluetoothManager { get; set; }

        public bool DisconnectRequested { get; set; }

        public AccessibleDevice SelectedDevice {
            get => selectedDevice;
            set {
                selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// True while the connection timer is running for an IS connect; MonitorLocatorConnect uses
        /// it so that an expiry after a stop does nothing.
        /// </summary>
        public bool ConnectionInProgress { get; set; }
        /// <summary>
        /// Each caller sets this first and then calls MonitorLocatorConnect, which acts on it.
        /// </summary>
        public LocatorConnectionOp LocatorConnectionOperation { get; set; }
        /// <summary>
        /// Cleared at the start of each IS connect and set only when the connect timer expires
        /// while the connect is still in progress.
        /// </summary>
        public bool ISeriesConnectionFailed { get; set; }

        /// <summary>
        /// Indicates the type of connection being used to communicate with the device.
        /// </summary>
        public ConnectionType ConnectionType {
            get => connectionType;
            set {
                connectionType = value;

                // DA and DD take the firmware version offered by their model, None clears it, and
                // ISeries leaves it unchanged; every branch clears DownloadMode.
                switch (connectionType) {
                    case ConnectionType.DA:
                        AvailableFirmwareVersion = T2DataModel.AvailableFirmwareVersion;
                        DownloadMode = false;
                        break;

                    case ConnectionType.DD:
                        AvailableFirmwareVersion = I2DataModel.AvailableFirmwareVersion;
                        DownloadMode = false;
                        break;

                    case ConnectionType.ISeries:
                        DownloadMode = false;
                        break;

                    default:
                        AvailableFirmwareVersion = string.Empty;
                        DownloadMode = false;
                        break;
                }

                // Raised after the side effects, so listeners that react to the new type already
                // see the updated firmware version and download mode.
                OnPropertyChanged("ConnectionType");
            }
        }

        public int FirmwareDownloadProgress {
            get => firmwareDownloadProgress;
            set {
                firmwareDownloadProgress = value;
                OnPropertyChanged("FirmwareDownloadProgress");
            }
        }

        public string FirmwareDownloadDescription {
            get => firmwareDownloadDescription;
            set {
                firmwareDownloadDescription = value;
                OnPropertyChanged("FirmwareDownloadDescription");
            }
        }

        public string AvailableFirmwareVersion {
            get => availableFirmwareVersion;
            set {
                availableFirmwareVersion = value;
                OnPropertyChanged("AvailableFirmwareVersion");
            }
        }

        public string Owner {
            get => owner;
            set {
                owner = value;
                OnPropertyChanged("Owner");
            }
        }

        public string User {
            get => user;
            set {
                user = value;
                OnPropertyChanged("User");
            }
        }

        public string Telephone {
            get => telephone;
            set {
                telephone = value;
                OnPropertyChanged("Telephone");
            }
        }

        /// <summary>
        /// Set by UpgradeFirmware and mirrored from the models by PropertyChangedHandler; cleared
        /// when overall progress reaches 100 or an upgrade status reads Complete.
        /// </summary>
        public bool DownloadInProgress {
            get => downloadInProgress;
            set {
                downloadInProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadInProgress"));
            }
        }

        public bool ImportInProgress {
            get => importInProgress;
            set {
                importInProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImportInProgress"));
            }
        }

        /// <summary>
        /// Unlike the other properties, replacing Settings raises no change notification.
        /// </summary>
        public AppSettings Settings {
            get => settings;
            set {
                settings = value;
            }
        }

        public int FileDownloadProgress {
            get => fileDownloadProgress;
            set {
                fileDownloadProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileDownloadProgress"));
            }
        }

        /// <summary>
        /// PropertyChangedHandler sets DownloadComplete once this value reaches exactly 100.
        /// </summary>
        public int OverallDownloadProgress {
            get => overallDownloadProgress;
            set {
                overallDownloadProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OverallDownloadProgress"));
            }
        }

        public bool DownloadMode {
            get => downloadMode;
            set {
                downloadMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadMode"));
            }
        }

        public string LogRange {
            get => logRange;
            set {
                logRange = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LogRange"));
            }
        }

        public int DateSearchStartFile {
            get => dateSearchStartFile;
            set {
                dateSearchStartFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchStartFile"));
            }
        }

        public int DateSearchEndFile {
            get => dateSearchEndFile;
            set {
                dateSearchEndFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchEndFile"));
            }
        }

        public int NumberOfSessions {
            get => numberOfSessions;
            set {
                numberOfSessions = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NumberOfSessions"));
            }
        }

        /// <summary>
        /// Set to true only by PropertyChangedHandler when overall progress reaches 100; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool DownloadComplete {
            get => downloadComplete;
            set {
                downloadComplete = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadComplete"));
            }
        }

        public CultureInfo CsvCulture {
            get => csvCulture;
            set {
                csvCulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CsvCulture"));
            }
        }

        /// <summary>
        /// Read straight from I2DataModel; the change event for it is re-raised when that model
        /// reports CalibrationVerificationResults.
        /// </summary>
        public CalibrationVerificationResults CalVerificationResults { get => I2DataModel.CalibrationVerificationResults; }

        /// <summary>
        /// Read through to the database model; DatabasePropertyChangedHandler re-raises its change
        /// under this name.
        /// </summary>
        public List<string> SerialNumbersInDatabase { get => DatabaseDataModel.SerialNumbersInDatabase; }

        /*******************
        * Public functions *
        *******************/

        /// <summary>
        /// Disconnects from the selected device.
        /// </summary>
        public void DisconnectDevice() {
            // With no selected device, the device-specific teardown is skipped, but the shared
            // reset below still runs.
            if (SelectedDevice != null) {
                switch (SelectedDevice.DevType) {
                    case AccessibleDevice.DeviceType.DD:
                        I2DataModel.DisconnectDD();
                        break;

                    case AccessibleDevice.DeviceType.DA:
                        // The transmitter is disconnected before the DA link it talks through.
                        T2DataModel.DisconnectTransmitter();
                        T2DataModel.DisconnectDA();
                        break;

                    case AccessibleDevice.DeviceType.IS:
                        //Stop monitoring the locator connection
                        LocatorConnectionOperation = LocatorConnectionOp.Stop;
                        MonitorLocatorConnect();

                        // Close ResponseChecker
                        if (ISeriesDataModel.ResponseChecker != null) {
                            // The checker is stopped and dropped, so the next IS connect sets up a
                            // fresh one.
                            ISeriesDataModel.ResponseChecker.StopResponseChecking();
                            ISeriesDataModel.ResponseChecker = null;
                        }

                        // Exit must reach the locator while the link is still up.
                        ISeriesDataModel.CurrentLocator.disconnect();

                        //Remove the paired device from the device's list of Bluetooth devices.
                        if (selmedex.Properties.Settings.Default.UnpairBluetoothLocators) {
                            BluetoothManager.UnpairLocatorByName(SelectedDevice.BtName);
                        }

                        // The Bluetooth link is dropped only after the locator has been told to
                        // disconnect, and the pump stops after that.
                        BluetoothManager.DisconnectFromLocator();
                        timerISeries.Stop();
                        // These cached values are cleared so that SetLocatorIdentity sees a
                        // difference on the next connect; otherwise reconnecting to the same
                        // locator would leave Owner, User and Telephone empty after
                        // ClearDeviceProperties.
                        ISeriesDataModel.ContactName = string.Empty;
                        ISeriesDataModel.UserName = string.Empty;
                        ISeriesDataModel.ContactTelephone = string.Empty;
                        break;
                }
            }

            ClearDeviceProperties();
            SelectedDevice = null;
            // Assigning None clears AvailableFirmwareVersion and DownloadMode through the property
            // setter.
            ConnectionType = ConnectionType.None;
        }

        /// <summary>
        /// Connects to a device of the device list: an I2 (DD) or a T2 (DA) on its serial port, an
        /// I-series (IS) over Bluetooth by its name. The device becomes SelectedDevice; its model,
        /// serial number and version follow from the device's answer. A failed connect is undone.
        /// </summary>
        public bool ConnectDevice(AccessibleDevice device) {
            bool connected = false;
            // The device is selected before connecting, so identity and progress callbacks that
            // arrive during the connect have a device to update.
            SelectedDevice = device;

            switch (device.DevType) {
                case AccessibleDevice.DeviceType.DD:
                    // The simulator is used only when simulation is enabled and the device's port
                    // string matches the configured simulation port exactly.
                    bool simulation = simulationSettings.EnableSimulation && device.SerialPort == simulationSettings.SimulationSerialPort;
                    ConnectionType = ConnectionType.DD;
                    // The simulated port is in no registry, so only a real port is watched for removal.
                    if (!simulation) {
                        I2DataModel.SetupConnectionChecker();
                    }

                    I2DataModel.SetupResponseChecker();
                    // Connection string format is port, baud, parity, data bits, stop bits; for
                    // example, port COM3 gives "COM3,115200,n,8,1".
                    connected = I2DataModel.ConnectToLocator(device.SerialPort + ",115200,n,8,1", simulation);
                    break;

                case AccessibleDevice.DeviceType.DA:
                    ConnectionType = ConnectionType.DA;
                    T2DataModel.SetupConnectionChecker();
                    T2DataModel.SetupResponseChecker();
                    // DA devices run at 38400 baud, with the same parity and framing as DD
                    // devices.
                    connected = T2DataModel.ConnectToTransmitter(device.SerialPort + ",38400,n,8,1", false);
                    break;

                case AccessibleDevice.DeviceType.IS:
                    // The connection timer gives up if no identity arrives in time.
                    ISeriesConnectionFailed = false;
                    // The connect timer and the pump start before the Bluetooth connect, so a
                    // connect that never produces an identity is timed out, and any early messages
                    // are processed.
                    LocatorConnectionOperation = LocatorConnectionOp.Start;
                    MonitorLocatorConnect();
                    timerISeries.Start();
                    connected = BluetoothManager.ConnectToLocatorByName(device.BtName);
                    if (connected) {
                        // The response checker is set up only once the Bluetooth link is
                        // established.
                        ISeriesDataModel.SetupResponseChecker();
                    }
                    break;
            }

            // DisconnectDevice undoes whatever the failed branch set up, including the timers for
            // IS devices, and resets SelectedDevice and ConnectionType to null and None.
            if (!connected) {
                DisconnectDevice();
                MessageBox.Show(selmedex.StringTables.UiStrings.ConnectFail);
            }

            return connected;
        }

        /// <summary>
        /// Finds USB devices that are plugged into the computer, and updates the supplied list with the devices found.
        /// </summary>
        public void FindUsbDevices(ref List<AccessibleDevice> devices) {
            // Ports whose registry entries match these names are treated as I2 (DD) devices.
            List<string> ddNames = new List<string> { "DD Locator", "iCat Virtual" };
            List<string> i2Ports = comPortFinder.GetPortsFromRegistry(ddNames);
            // The simulation port is appended, so the simulator is listed alongside real I2
            // devices.
            if (simulationSettings.EnableSimulation) {
                i2Ports.Add(simulationSettings.SimulationSerialPort);
            }
            List<string> t2Ports = comPortFinder.GetPortsFromRegistry("Alrinor Transmitter");

            // Earlier USB entries are removed before the new scan results are added; Bluetooth
            // entries stay in the list.
            ClearUSBDevices(ref devices);

            // One counter is passed by ref through both calls, so the T2 scan starts from wherever
            // the I2 scan left it.
            int nextUsbId = 0;
            I2DataModel.FindUsbDevices(ref devices, i2Ports, ref nextUsbId);
            T2DataModel.FindUsbDevices(ref devices, t2Ports, ref nextUsbId);
        }

        /// <summary>
        /// Clears all USB devices from the list of devices.
        /// </summary>
        public void ClearUSBDevices(ref List<AccessibleDevice> devices) {
            // Entries are first marked null and then removed together, so the indexes do not shift
            // during the loop; entries that were already null are removed as well.
            for (int deviceIndex = 0; deviceIndex < devices.Count; deviceIndex++) {
                if (devices[deviceIndex].ConnType == AccessibleDevice.ConnectionType.USB) {
                    devices[deviceIndex] = null;
                }
            }

            devices.RemoveAll(x => x == null);
        }

        /// <summary>
        /// Invokes an event when the Bluetooth device discovery is complete.
        /// </summary>
        public void BluetoothDiscoveryComplete(object sender, EventArgs e) {
            // Re-raised with the controller as the sender, so subscribers need only this class.
            NotifyBluetoothDiscoveryComplete?.Invoke(this, new EventArgs());
        }

        public void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each call acts on LocatorConnectionOperation: Start restarts the timeout, Expired
        /// abandons an attempt that is still pending, and Stop ends monitoring.
        /// </summary>
        public void MonitorLocatorConnect() {
            //if an I series locator is connected, and the connection mechanism is notifying us that we are trying to
            //connect, restart the connection timer
            if (LocatorConnectionOperation == LocatorConnectionOp.Start) {
                ConnectionInProgress = true;
                // Stopping before starting makes the timer wait a full interval again, rather than
                // keep the time already counted.
                timerConnect.Stop();
                timerConnect.Start();
            }

            //If the timer has expired, there are no devices near by to connect to
            if (LocatorConnectionOperation == LocatorConnectionOp.Expired) {
                // For example, a timeout during an IS connect clears the flag, and
                // DisconnectDevice then sets Stop and calls back in here, which stops the timer;
                // because the flag is already false, that nested call cannot repeat the expiry
                // handling.
                if (ConnectionInProgress == true) {
                    ConnectionInProgress = false;
                    DisconnectDevice();
                    ISeriesConnectionFailed = true;
                }
            }

            // When DisconnectDevice has just switched the operation to Stop from inside the expiry
            // branch, this block runs a second time, which is harmless.
            if (LocatorConnectionOperation == LocatorConnectionOp.Stop) {
                ConnectionInProgress = false;
                timerConnect.Stop();
            }
        }

        /// <summary>
        /// Sets the device's identity information.
        /// </summary>
        public void SetLocatorIdentity(LocatorIdentity identity) {
            // Identity reports that arrive with no selected device are ignored.
            if (SelectedDevice != null) {
                SelectedDevice.Model = identity.modelType;
                SelectedDevice.SerialNumber = identity.serialNumber;
                SelectedDevice.SoftwareVersion = identity.firmwareVersion;
                // These numeric and date values are stored as strings formatted with ToString
                // under the current culture.
                SelectedDevice.CalDue = identity.calDueMonths.ToString();
                SelectedDevice.BatteryLevel = identity.batteryLevel.ToString();
                SelectedDevice.SystemTime = identity.dateAndTime.ToString();

                // The cached values on ISeriesDataModel are compared first, so Owner, User and
                // Telephone raise changes only when the locator reports something new.
                if (ISeriesDataModel.ContactName != identity.contactName) {
                    ISeriesDataModel.ContactName = identity.contactName;
                    Owner = identity.contactName;
                }

                if (ISeriesDataModel.UserName != identity.userName) {
                    ISeriesDataModel.UserName = identity.userName;
                    User = identity.userName;
                }

                if (ISeriesDataModel.ContactTelephone != identity.contactTelephone) {
                    ISeriesDataModel.ContactTelephone = identity.contactTelephone;
                    Telephone = identity.contactTelephone;
                }

                // The device's own fields were written directly, so a single SelectedDevice
                // notification tells bindings to re-read all of them.
                OnPropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// Sets the progress description and progress bar for locator firmware upgrade tracking.
        /// </summary>
        /// <param name="desc">The text description of the firmware upgrade progress.</param>
        /// <param name="percentage">The percentage of the firmware file transfer that has completed.</param>
        public void SetFirmwareProgress(string desc, int percentage) {
            FirmwareDownloadDescription = desc;
            FirmwareDownloadProgress = percentage;
        }

        /// <summary>
        /// Handles events sent from a transmitter.
        /// </summary>
        public void TransmitterEvent(CalbeRel.Transmitters.Feedback evt) {
            if (evt.type == CalbeRel.Transmitters.Feedback.Type.Information) {
                if (evt.message == "COMMIT_OK") {
                }
            }
        }

        /// <summary>
        /// Starts upgrading the device's firmware.
        /// </summary>
        public void UpgradeFirmware() {
            // SelectedDevice must be non-null here, because its type is read without a check.
            switch (SelectedDevice.DevType) {
                case AccessibleDevice.DeviceType.DD:
                    // The busy flag is raised before the call and cleared only if the upgrade
                    // fails to start; after a successful start, it stays set until an
                    // UpgradeStatus of Complete clears it.
                    DownloadInProgress = true;
                    if (!I2DataModel.UpgradeLocatorFirmware()) {
                        DownloadInProgress = false;
                    }
                    break;

                case AccessibleDevice.DeviceType.DA:
                    DownloadInProgress = true;
                    // The T2 image is read from T2.hex in the Firmware folder under the
                    // application base directory.
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "Firmware\\T2.hex";
                    if (!T2DataModel.DownloadFirmwareT2(SelectedDevice.SerialPort, filePath)) {
                        DownloadInProgress = false;
                    }
                    break;

                // Other device types have no upgrade path here, so the flag is simply cleared.
                default:
                    DownloadInProgress = false;
                    break;
            }
        }

        /// <summary>
        /// Loads the application settings from the settings file.  Sets the default settings if the file cannot be opened.
        /// </summary>
        public void LoadAppSettings() {
            try {
                // Loads into the existing settings instance by reference.
                AppSettings.Load(ref settings);
            } catch (Exception exc) {
                // The inner exception is shown when there is one, since it usually names the
                // actual load failure.
                MessageBox.Show("Error loading application settings : " + (exc.InnerException ?? exc).ToString());
            }
        }

        /// <summary>
        /// Asks the locator for the range of log files on the selected date.
        /// </summary>
        public void SearchForLogFilesOnDate(DateTime? selectedDate) {
            // A null date sends nothing; otherwise only the request is sent, and nothing is
            // returned to the caller.
            if (selectedDate.HasValue) {
                ISeriesDataModel.CurrentLocator.getFileRangeForDate(selectedDate.Value);
            }
        }

        /// <summary>
        /// Imports a log file into the database.
        /// </summary>
        public void ImportFileToDatabase(string fileName, CultureInfo culture) {
            DatabaseDataModel.ImportFileToDatabase(fileName, csvCulture);
        }

        /// <summary>
        /// Checks the import queue folder for new files and imports them into the database.
        /// </summary>
        /// <param name="culture">the user's selected culture</param>

        public void WorkerDbImporter(object culture) {
            // One QueueFile instance is reused to read every queue file.
            QueueFile queFile = new QueueFile();

            // The loop never exits; because the thread is a background thread, it ends with the
            // process.
            while (true) {
                System.Threading.Thread.Sleep(5000); //sleep for 5 seconds then check for files to import
                // Only .txt queue files are picked up; each one names a CSV file to import.
                string[] filePaths = System.IO.Directory.GetFiles(queueFileFolder + "\\", "*.txt");
                int filenameCount = filePaths.Length;

                if (filenameCount != 0) {
                    foreach (string fileName in filePaths) {
                        //read the queue file JSON content
                        if (queFile.Read(fileName)) {
                            //import exported CSV file to the database
                            DataInterface.ImportCsvFileToDatabase(queFile.FileNameToQueue, csvCulture);
                        }

                        //delete the queue file
                        try {
                            // Delete errors are swallowed; a queue file that cannot be deleted
                            // stays in the folder and is picked up again on the next pass.
                            System.IO.File.Delete(fileName);
                        } catch {
                        }
                    }

                    // The serial list is reloaded on the UI thread, as a finished download reloads it.
                    Application.Current.Dispatcher.Invoke(() => DatabaseDataModel.GetLocatorSerialNumbersFromDataBase());
                }
            }
        }

        /// <summary>
        /// Compares delegates by equality, meaning the same target and method, so callers can avoid
        /// subscribing the same handler twice.
        /// </summary>
        public bool IsEventHandlerRegistered(Delegate prospectiveHandler) {
            bool isRegistered = false;

            if (PropertyChanged != null) {
                foreach (Delegate existingHandler in PropertyChanged.GetInvocationList()) {
                    if (existingHandler == prospectiveHandler) {
                        isRegistered = true;
                        break;
                    }
                }
            }

            return isRegistered;
        }

        internal void UpdateUTCTimeZoneOnLocator(string selectedUTCTimeZone) {
            // The update runs on a thread-pool task and is not awaited, so this method returns at
            // once.
            System.Threading.Tasks.Task t = Task.Run(() => { I2DataModel.UpdateUTCTimeZoneOnLocator(selectedUTCTimeZone); });
        }

        internal void ImportFolderToDatabase(CultureInfo culture) {
            LogRetrievalDataModel.ImportFolderToDatabase(culture);
        }

        internal void RunCalibrationVerification() {
            // The verification runs on a thread-pool task; its results come back when I2DataModel
            // raises CalibrationVerificationResults.
            System.Threading.Tasks.Task t = Task.Run(() => { I2DataModel.Locator.startCalVerify(); });
        }

        internal void EnterDownloadMode() {
            // Any connection type other than ISeries takes the I2 path, so callers must be
            // connected to an IS or DD device.
            if (ConnectionType == ConnectionType.ISeries) {
                ISeriesDataModel.CurrentLocator.enterDownloadMode();
            } else {
                I2DataModel.Locator.enterLogDownloadMode();
                // Setting the model flag reaches the controller's DownloadInProgress through
                // PropertyChangedHandler, and only while a DD device is selected.
                I2DataModel.DownloadInProgress = true;
            }
        }

        internal void AbortDownload() {
            // For DA and None connections, this does nothing.
            switch (ConnectionType) {
                case ConnectionType.ISeries:
                    ISeriesDataModel.CurrentLocator.abortDownload();
                    break;

                case ConnectionType.DD:
                    // The locator is taken out of log download mode before the model flags are
                    // reset.
                    I2DataModel.Locator.exitLogDownloadMode();
                    I2DataModel.AbortDownload = true;
                    I2DataModel.DownloadInProgress = false;
                    I2DataModel.LogRetrievalMode = false;
                    break;
            }
        }

        /// <summary>
        /// Rescans for Bluetooth locators.
        /// </summary>
        internal void SearchForLocators(ref List<AccessibleDevice> accessibleDeviceList) {
            // Results arrive through BluetoothDiscoveryComplete, which raises
            // NotifyBluetoothDiscoveryComplete.
            BluetoothManager.SearchForLocators();
        }

        internal void SearchForLogFilesInDateRange(DateTime dateSearchFrom, DateTime dateSearchTo) {
            // The count arrives later, as a NumberOfSessions change that the handler copies into
            // NumberOfSessions.
            I2DataModel.GetNumberOfSessionsAvailable(dateSearchFrom, dateSearchTo);
        }

        /// <summary>
        /// Removes all information about the current selected device.
        /// </summary>
        internal void ClearDeviceProperties() {
            // Owner, User and Telephone raise change notifications, so bound fields clear right
            // away.
            SelectedDevice = null;
            Owner = string.Empty;
            User = string.Empty;
            Telephone = string.Empty;
        }

        /// <summary>
        /// Uploads the device's owner information to the device.
        /// </summary>
        internal void UpdateLocatorInformation(string owner, string url, string telephone, string emailAddress, string user) {
            // SelectedDevice must be non-null; device types other than DD and IS are ignored.
            switch (SelectedDevice.DevType) {
                case AccessibleDevice.DeviceType.DD:
                    List<Setting> settings = new List<Setting>();
                    // The JSON is built by concatenation; the same telephone value fills both the
                    // company and the user phone fields, and Info is always the fixed text
                    // Information.
                    string newOwnerData = "{\"CoName\":\"" + owner + "\"," +
                        "\"CoHlpURL\":\"" + url + "\"," +
                        "\"CoPhone\":\"" + telephone + "\"," +
                        "\"CoMail\":\"" + emailAddress + "\"," +
                        "\"UsName\":\"" + user + "\"," +
                        "\"UsPhone\":\"" + telephone + "\"," +
                        "\"Info\":\"Information\"}";
                    settings.Add(new Setting("LocInfo", newOwnerData));
                    // The call runs on the UI thread through Dispatcher.Invoke, which blocks the
                    // caller until it finishes.
                    Application.Current.Dispatcher.Invoke(() => I2DataModel.Locator.setInventory(settings));
                    break;

                case AccessibleDevice.DeviceType.IS:

                    // All settings needs to be set before Contact and User.
                    string dateNow = DateTime.Now.ToString("ddMMyy");
                    string timeNow = DateTime.Now.ToString("HHmmss");

                    // The commands run on a thread-pool task in a fixed order, with 2 s between
                    // them, so the whole sequence takes about 8 s and the caller does not wait for
                    // it.
                    Task t = Task.Run(() => {
                        ISeriesDataModel.CurrentLocator.setDate(dateNow);
                        Thread.Sleep(2000);
                        ISeriesDataModel.CurrentLocator.setTime(timeNow);
                        Thread.Sleep(2000);

                        // Contact name and user ID are sent upper-cased; the telephone number is
                        // sent as given.
                        ISeriesDataModel.CurrentLocator.setContactName(owner.ToUpper());
                        Thread.Sleep(2000);

                        ISeriesDataModel.CurrentLocator.setUserId(user.ToUpper());
                        Thread.Sleep(2000);

                        ISeriesDataModel.CurrentLocator.setTelephone(telephone);
                    });

                    break;
            }
        }

        internal void UpdateMaintenanceSettings(HealthCheckReminderMode mode) {
            // The enum is sent as its integer value in text form.
            List<Setting> settings = new List<Setting> { new Setting("HealthCheckReminderMode", ((int)mode).ToString()) };
            Application.Current.Dispatcher.Invoke(() => I2DataModel.Locator.setConfig(settings));
        }

        internal void UpdateAlertSettings(bool swingAlert, HazardStrike hazardMode) {
            // bool.ToString gives "True" or "False", so the value is lower-cased to "true" or
            // "false"; the hazard mode is sent as its integer value.
            List<Setting> settings = new List<Setting> { new Setting("SwingAlert", swingAlert.ToString().ToLower()),
                new Setting("HazardStrike", ((int)hazardMode).ToString() ) };
            Application.Current.Dispatcher.Invoke(() => I2DataModel.Locator.setConfig(settings));
        }

        internal void UpdateISeriesDateTime() {
            // Unlike UpdateLocatorInformation, these two commands go out straight away on the
            // caller's thread, with no delay between them.
            string dateNow = DateTime.Now.ToString("ddMMyy");
            string timeNow = DateTime.Now.ToString("HHmmss");

            // Date before time, otherwise date format is restored
            ISeriesDataModel.CurrentLocator.setDate(dateNow);
            ISeriesDataModel.CurrentLocator.setTime(timeNow);
        }

        internal void CreateIncidentReport(IncidentReport report) {
            // GetTempFileName creates an empty file with a unique name, which the report then
            // fills.
            string fileName = System.IO.Path.GetTempFileName();
            ResultCode resultCode = report.CreateReport(fileName);

            if (resultCode == ResultCode.Ok) {
                try {
                    // On success, the temporary file is handed to the external process, quoted,
                    // together with the UI language, and left in place for it; it is deleted only
                    // if the process fails to start.
                    Process.Start("dalnera.exe", "iseries_incident_report \"" + fileName + "\" " + selmedex.Properties.Settings.Default.Language);
                } catch (Exception error) {
                    ErrorLogger.Log("btnCreateIncRep_Click", ErrorLogger.LogType.Exception, error.Message);
                    MessageBox.Show(
                    error.Message, // The message in the dialog box: Exception message
                    selmedex.StringTables.UiStrings.Exception,    // The message box title
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                    DataInterface.DeleteTempFile(fileName);
                }
            }

            // With no schema or no logs, no report was written, so the temporary file is removed
            // after the message.
            if (resultCode == ResultCode.NoSchema) {
                MessageBox.Show(
                    selmedex.StringTables.UiStrings.NoSchema,    // The message in the dialog box: No schema
                    selmedex.StringTables.UiStrings.Error,           // The message box title
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                    );
                DataInterface.DeleteTempFile(fileName);
            }

            if (resultCode == ResultCode.NoLogs) {
                MessageBox.Show(
                    selmedex.StringTables.UiStrings.NoLogsQuery,    // The message in the dialog box: No logs to query
                    selmedex.StringTables.UiStrings.Error,           // The message box title
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                    );
                DataInterface.DeleteTempFile(fileName);
            }
        }

        internal void UploadCustomBluetoothStringToLocator(Selmedex.BluetoothFormatEditor.CustomBluetoothFormat format) {
            I2DataModel.UploadCustomBluetoothStringToLocator(format);
        }

        internal void UploadShieldSettingsToLocator(Selmedex.ShieldEditor.CustomShieldFormat format) {
            I2DataModel.UploadShieldSettingsToLocator(format);
        }

        /***************
        * Private code *
        ***************/

        private void ConnectionTimerExpiredEventHandler(object sender, object e) {
            // DispatcherTimer ticks on the UI thread; once ConnectionInProgress is false, later
            // ticks reach MonitorLocatorConnect and do nothing.
            LocatorConnectionOperation = LocatorConnectionOp.Expired;
            MonitorLocatorConnect();
        }

        /// <summary>
        /// Each case copies one model value into the matching controller property, so bindings need
        /// to watch only the controller.
        /// </summary>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "FileTransferProgress":
                    FirmwareDownloadProgress = I2DataModel.FileTransferProgress;
                    break;

                case "UpgradeStatus":
                    // Only the exact string "Complete" from the model that raised it clears the
                    // busy flag and resets the progress bar.
                    if ((sender is T2DataModel ? T2DataModel.UpgradeStatus : I2DataModel.UpgradeStatus) == "Complete") {
                        DownloadInProgress = false;
                        FirmwareDownloadProgress = 0;
                    }
                    break;

                case "FileDownloadProgress":
                    // Progress is copied only when the sender matches the kind of the selected
                    // device, so a model for a device that is not selected cannot overwrite it.
                    if ((sender is ISeriesDataModel) && SelectedDevice != null && SelectedDevice.DevType == AccessibleDevice.DeviceType.IS) {
                        FileDownloadProgress = ISeriesDataModel.FileDownloadProgress;
                    } else if ((sender is I2DataModel) && SelectedDevice != null && SelectedDevice.DevType == AccessibleDevice.DeviceType.DD) {
                        FileDownloadProgress = I2DataModel.FileDownloadProgress;
                    }
                    break;

                case "OverallDownloadProgress":
                    if ((sender is ISeriesDataModel) && SelectedDevice != null && SelectedDevice.DevType == AccessibleDevice.DeviceType.IS) {
                        OverallDownloadProgress = ISeriesDataModel.OverallDownloadProgress;
                    } else if (sender is LogRetrievalDataModel) {
                        OverallDownloadProgress = LogRetrievalDataModel.OverallDownloadProgress;
                    } else if ((sender is I2DataModel) && SelectedDevice != null && SelectedDevice.DevType == AccessibleDevice.DeviceType.DD) {
                        OverallDownloadProgress = I2DataModel.OverallDownloadProgress;
                    }

                    // The check uses the controller's value after the copy; for example, an I2
                    // download reaching 100 sets DownloadComplete and clears DownloadInProgress
                    // together.
                    if (OverallDownloadProgress == 100) {
                        DownloadComplete = true;
                        DownloadInProgress = false;
                    }
                    break;

                case "DownloadInProgress":
                    if ((sender is ISeriesDataModel) && SelectedDevice != null && SelectedDevice.DevType == AccessibleDevice.DeviceType.IS) {
                        DownloadInProgress = ISeriesDataModel.DownloadInProgress;
                    } else if ((sender is I2DataModel) && SelectedDevice != null && SelectedDevice.DevType == AccessibleDevice.DeviceType.DD) {
                        DownloadInProgress = I2DataModel.DownloadInProgress;
                    }
                    break;

                case "ImportInProgress":
                    ImportInProgress = LogRetrievalDataModel.ImportInProgress;
                    break;

                case "LogRetrievalMode":
                    DownloadMode = I2DataModel.LogRetrievalMode;
                    break;

                case "LocatorCommsMode":
                    if (ConnectionType == ConnectionType.ISeries) {
                        // For IS connections, being in download mode, searching or retrieving
                        // files all count as download mode; any other comms mode clears it.
                        if (ISeriesDataModel.LocatorCommsMode == LocatorCommsMode.InDownloadMode ||
                            ISeriesDataModel.LocatorCommsMode == LocatorCommsMode.Searching ||
                            ISeriesDataModel.LocatorCommsMode == LocatorCommsMode.RetrievingFiles) {
                            DownloadMode = true;
                        } else {
                            DownloadMode = false;
                        }
                    }
                    break;

                case "FileRange":
                    LogRange = ISeriesDataModel.FileRange;
                    break;

                case "LogsStartDate":
                case "LogsEndDate":
                    if (ConnectionType == ConnectionType.DD) {
                        // Formats both dates with the short date pattern of the current thread's
                        // culture and joins them with " - ".
                        LogRange = string.Format("{0} - {1}", I2DataModel.LogsStartDate.ToString("d", Thread.CurrentThread.CurrentCulture), I2DataModel.LogsEndDate.ToString("d", Thread.CurrentThread.CurrentCulture));
                    }
                    break;

                case "DateSearchStartFile":
                    if (ConnectionType == ConnectionType.ISeries) {
                        DateSearchStartFile = ISeriesDataModel.DateSearchStartFile;
                    }
                    break;

                case "DateSearchEndFile":
                    if (ConnectionType == ConnectionType.ISeries) {
                        DateSearchEndFile = ISeriesDataModel.DateSearchEndFile;
                    }
                    break;

                case "NumberOfSessions":
                    NumberOfSessions = I2DataModel.NumberOfSessions;
                    break;

                case "CalibrationVerificationResults":
                    // Re-raised under the controller's CalVerificationResults name, which reads
                    // through to the I2 model.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalVerificationResults"));
                    int i = I2DataModel.CalibrationVerificationResults.Phases.Count;
                    break;
            }
        }

        private void DatabasePropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "SerialNumbersInDatabase":
                    // Forwards only the serial number list; other database property changes are
                    // not passed on.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SerialNumbersInDatabase"));
                    break;
            }
        }

        private void WaitForSettingsResponse(ref bool settingsResponseFlag, int countLimit) {
            int count = 0;
            // Polls every 200 ms until the flag turns true or the limit is reached; with
            // countLimit 5, it sleeps at most five times, about 1 s. The flag can only change if
            // the referenced variable is written elsewhere meanwhile.
            while (settingsResponseFlag == false && count++ < countLimit) {
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Starts a thread to check for imported files from background services which are copied
        /// to a FIFO database import queue.  The imported files are read and imported into the database
        /// and the queue files deleted.
        /// </summary>
        private void StartDatabaseWorkerThread() {
            // A background thread does not keep the process alive, so the endless import loop ends
            // on exit.
            Thread workerDbThread = new Thread(WorkerDbImporter) {
                IsBackground = true
            };
            // The culture is passed as the thread's start parameter.
            workerDbThread.Start(csvCulture);
        }
    }
}
