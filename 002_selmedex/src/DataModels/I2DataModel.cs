/*
 * Drives one I2 locator from the desktop side. It opens a real or simulated serial link and logs
 * on, reads inventory, configuration, fault codes and calibration date into the four sub-models,
 * and writes settings, files, firmware and a converted logo image. It also downloads logged
 * sessions into the database. Requests go out through the II2Locator object, and replies come back
 * asynchronously through LocatorCommandResponseEvent and LocatorEvent, which store the payload and
 * then set a flag or response enum. The code that sent a request polls that value with
 * Thread.Sleep for a bounded time, usually about 10 s, so each flag must be reset before its
 * request is sent. Long sequences run on Task.Run threads, and the bindable properties raise
 * PropertyChanged for the WPF views.
 */
using CalbeRel.Locators.I2;
using CalbeRel.Locators.I2.Csv;
using CalbeRel.LocatorCommunications;
using Selmedex.BluetoothFormatEditor;
using Selmedex.Enumerations;
using Selmedex.Models.DDLocator.Configuration;
using Selmedex.Simulations.I2.SimulatedSerialPort;
using LocatorsI2.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using selmedex.Properties;
using Selmedex.ShieldEditor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Setting = CalbeRel.Transmitters.Setting;
using UnixTime = CalbeRel.Locators.I2.Csv.UnixTime;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Selmedex.DataModels
{
    public class I2DataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Owning device controller. Its SelectedDevice, BluetoothManager and connection state are
        /// read and updated throughout, so both constructors need a non-null one.
        /// </summary>
        private DeviceController model;
        private BluetoothLocatorManager bluetoothManager;
        /// <summary>
        /// Replaced by ConnectToLocator on every connect and set to null by DisconnectLocator, so
        /// after a disconnect LocatorSerial must not be used until the next connect assigns a fresh
        /// port.
        /// </summary>
        private Selmedex.Interfaces.ISerialPort locatorSerial = new CalbeRel.Locators.I2.SerialPortChannel();
        /// <summary>
        /// A single locator object lives as long as this model; reconnecting rewires its handlers
        /// rather than creating a new one.
        /// </summary>
        private II2Locator locator = new CalbeRel.Locators.I2.Locator("Locator1", 10000, false);
        private string upgradeStatus = string.Empty;
        /// <summary>
        /// Holds the last image loaded by LoadImage, always in Bgr32, for ConvertToDDNativeImage to
        /// read its size and pixels.
        /// </summary>
        private BitmapSource bitmap;

        private string availableFirmwareVersion;

        /// <summary>
        /// Both point at shared singletons once SetupConnectionChecker or SetupResponseChecker has
        /// run; DisconnectDD sets them back to null when it stops them.
        /// </summary>
        private USBConnectionChecker connectionChecker;
        private DeviceResponseChecker responseChecker;

        /// <summary>
        /// Both start as DateTime.MinValue and are filled from the Get_LogHdr reply; GetAllFiles
        /// uses them as its search range.
        /// </summary>
        private DateTime logsStartDate = new DateTime();
        private DateTime logsEndDate = new DateTime();

        private int downloadProgress = 0;
        private string downloadMessage = string.Empty;
        private int fileTransferProgress = 0;
        /// <summary>
        /// Created on the first simulated connect and kept, together with simulatedPort, so later
        /// simulated connects reuse the same simulated locator.
        /// </summary>
        private SimulationController controller = null;
        private SimulatedSerialPort simulatedPort;
        /// <summary>
        /// These response fields form the handshake with LocatorCommandResponseEvent. A requester
        /// sets one to NONE, sends the request, and polls until the handler writes another value or
        /// the wait count runs out, so NONE after the loop means no usable reply arrived.
        /// </summary>
        private Selmedex.Enumerations.LogSessionsQueryResponse logSessionQueryResponse = Selmedex.Enumerations.LogSessionsQueryResponse.NONE;
        private int numberOfSessions = 0;
        private Selmedex.Enumerations.LogNextSessionQueryResponse logNextSessionQueryResponse = Selmedex.Enumerations.LogNextSessionQueryResponse.NONE;
        private Selmedex.Enumerations.LogOpenSessionQueryResponse logOpenSessionQueryResponse = Selmedex.Enumerations.LogOpenSessionQueryResponse.NONE;

        private Selmedex.Enumerations.LogNextEntryQueryResponse logNextEntryQueryResponse = Selmedex.Enumerations.LogNextEntryQueryResponse.NONE;
        /// <summary>
        /// Set by the handler when any finalize reply arrives; FinalizeLogQuery clears it before
        /// each request so only a fresh reply ends its wait.
        /// </summary>
        private bool logQueryFinalised = false;

        private CalibrationVerificationResults calibrationVerificationResults = new CalibrationVerificationResults();

        private string logNames = string.Empty;
        /// <summary>
        /// ID of the session being downloaded, passed to the database import together with that
        /// session's rows.
        /// </summary>
        private string currentSessionID = string.Empty;
        private int numberOfRecordsInCurrentSession = 0;
        /// <summary>
        /// Only one of logHeader and logRow holds data at a time: the handler empties the other
        /// when it stores an entry, and logEntryType says which one the download loop should
        /// decode.
        /// </summary>
        private string logHeader = string.Empty;
        private string logRow = string.Empty;
        private Selmedex.Enumerations.LogEntryType logEntryType = Selmedex.Enumerations.LogEntryType.NONE;
        private bool downloadinProgress = false;
        private bool downloadComplete = false;
        private int overallDownloadProgress = 0;
        private int fileDownloadProgress = 0;
        private int currentSessionCount = 0;
        /// <summary>
        /// Filled from the Data object of each next-session reply, mapping session ID to its record
        /// count; each reply replaces the whole dictionary rather than adding to it.
        /// </summary>
        private Dictionary<string, int> currentSessionList = new Dictionary<string, int>();

        private bool logRetrievalMode = false;
        /// <summary>
        /// Set false by DownloadFirmwareI2 before a transfer and true by LocatorEvent on
        /// FILEWRITE_FIN; the reboot task waits on it.
        /// </summary>
        private bool firmwareFilesTransferred = false;

        /// <summary>
        /// Filename for the native file made from the user's image
        /// </summary>
        private string logoFileName = string.Empty;

        /// <summary>
        /// Abort the download of data from the locator.
        /// </summary>
        private bool abortDownload = false;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves bluetoothManager null and logoFileName empty. The two-argument constructor is the
        /// one that sets the temporary logo path used by UpgradeLocatorFile.
        /// </summary>
        public I2DataModel(DeviceController model)
        {
            this.model = model;
            I2ConfigurationDataModel = new I2LocatorConfigurationDataModel();
            I2InventoryDataModel = new I2LocatorInventoryDataModel();
            I2SystemDataModel = new I2LocatorSystemDataModel();
            I2CalibrationDataModel = new I2LocatorCalibrationDataModel();

            bluetoothManager = null;
            InventoryChunk = new List<Setting>();
            ConfigChunk = new List<Setting>();
            // Registers for calibration verification results on the locator object created with
            // the field; ConnectToLocator registers the same handler again after it clears the
            // locator's handlers.
            Locator.AddCalibrationVerificationResultsEventHandler(LocatorCalVerificationResultsEvent);
        }

        public I2DataModel(DeviceController model, BluetoothLocatorManager bluetoothManager)
        {
            this.model = model;
            I2ConfigurationDataModel = new I2LocatorConfigurationDataModel();
            I2InventoryDataModel = new I2LocatorInventoryDataModel();
            I2CalibrationDataModel = new I2LocatorCalibrationDataModel();
            I2SystemDataModel = new I2LocatorSystemDataModel();

            this.bluetoothManager = bluetoothManager;
            InventoryChunk = new List<Setting>();
            ConfigChunk = new List<Setting>();
            Locator.AddCalibrationVerificationResultsEventHandler(LocatorCalVerificationResultsEvent);
            // Path.GetTempPath ends with a directory separator, so plain concatenation places
            // logo.nat directly in the temp folder.
            logoFileName = Path.GetTempPath() + "logo.nat";
        }

        /// <summary>
        /// Provides the configurations of I2.
        /// </summary>
        public I2LocatorConfigurationDataModel I2ConfigurationDataModel { get; set; }

        /// <summary>
        /// Provides the Inventories of I2.
        /// </summary>
        public I2LocatorInventoryDataModel I2InventoryDataModel { get; set; }

        /// <summary>
        /// Provides the calibration data of I2
        /// </summary>
        public I2LocatorCalibrationDataModel I2CalibrationDataModel { get; set; }

        /// <summary>
        /// Provides the logs of I2
        /// </summary>
        public I2LocatorSystemDataModel I2SystemDataModel { get; set; }

        /// <summary>
        /// Direct access to the serial port of I2
        /// </summary>
        public Selmedex.Interfaces.ISerialPort LocatorSerial
        {
            get
            {
                return locatorSerial;
            }
            set
            {
                locatorSerial = value;
            }
        }

        /// <summary>
        /// Handle to the I2 object
        /// </summary>
        public II2Locator Locator
        {
            get
            {
                return locator;
            }
            set
            {
                locator = value;
            }
        }

        /// <summary>
        /// Status of a firmware upgrade of the I2
        /// </summary>
        public string UpgradeStatus
        {
            set
            {
                upgradeStatus = value;
                OnPropertyChanged("UpgradeStatus");
            }
            get
            {
                return upgradeStatus;
            }
        }

        /// <summary>
        /// Notices concering the status of the locator as reported.
        /// </summary>
        public string NoticeMessage { get; private set; }

        /// <summary>
        /// Progress state of file transfer
        /// </summary>
        public int FileTransferProgress
        {
            // Only DisplayFileTransferProgress writes this, driven by FILEWRITE_PROG feedback in
            // LocatorEvent.
            private set
            {
                fileTransferProgress = value;
                OnPropertyChanged("FileTransferProgress");
            }

            get
            {
                return fileTransferProgress;
            }
        }

        /// <summary>
        /// The Locator has confirmed that the logout command received.
        /// </summary>
        public bool LogoutSuccessful { get; set; }

        /// <summary>
        /// The Locator has confirmed that the login command received.
        /// </summary>
        public bool LoginSuccessful { get; set; }

        /// <summary>
        /// The Locator has confirmed that the enquiry command received.
        /// </summary>
        public bool EnquiryResponseReceived { get; set; }

        /// <summary>
        /// Retrieved settings from the Locator
        /// </summary>
        public List<Setting> InventoryChunk { get; set; }

        /// <summary>
        /// The Locator has confirmed that a GetInventory command has been received.
        /// </summary>
        public bool GetInventoryResponseReceived { get; set; }

        /// <summary>
        /// The Locator has confirmed that a SetInventory command has been received.
        /// </summary>
        public bool SetInventoryResponseReceived { get; set; }

        /// <summary>
        /// Retrieved configuration from the Locator
        /// </summary>
        public List<Setting> ConfigChunk { get; private set; }

        /// <summary>
        /// The Locator has confirmed that a GetConfiguration command has been received.
        /// </summary>
        public bool ConfigurationResponseReceived { get; set; }

        /// <summary>
        /// The Locator has returned the calibration date
        /// </summary>
        public bool GetCalibrationDateResponseReceived { get; set; }

        /// <summary>
        /// The Locator has returned the latest fault code
        /// </summary>
        public bool GetLatestFaultCodeResponseRecieved { set; get; }

        public string AvailableFirmwareVersion
        {
            get
            {
                return availableFirmwareVersion;
            }
            set
            {
                availableFirmwareVersion = value;
                OnPropertyChanged("AvailableFirmwareVersion");
            }
        }

        /// <summary>
        /// The Get_LogHdr reply writes the backing field directly and raises this same property
        /// name, so this setter is not the only path that changes the value.
        /// </summary>
        public DateTime LogsStartDate
        {
            set
            {
                logsStartDate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LogsStartDate"));
            }
            get
            {
                return logsStartDate;
            }
        }

        public DateTime LogsEndDate
        {
            set
            {
                logsEndDate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LogsEndDate"));
            }
            get
            {
                return logsEndDate;
            }
        }

        /// <summary>
        /// Written from background tasks both as a running total while pages arrive and as a final
        /// count, so bound views see every intermediate step.
        /// </summary>
        public int NumberOfSessions
        {
            set
            {
                numberOfSessions = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NumberOfSessions"));
            }
            get
            {
                return numberOfSessions;
            }
        }

        public CalibrationVerificationResults CalibrationVerificationResults
        {
            set
            {
                calibrationVerificationResults = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalibrationVerificationResults"));
            }
            get
            {
                return calibrationVerificationResults;
            }
        }

        public bool DownloadInProgress
        {
            set
            {
                downloadinProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadInProgress"));
            }
            get
            {
                return downloadinProgress;
            }
        }

        public bool DownloadComplete
        {
            set
            {
                downloadComplete = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadComplete"));
            }
            get
            {
                return downloadComplete;
            }
        }

        /// <summary>
        /// Raises the event only when the value actually changes, so repeated reports of the same
        /// percent do not reach the view; most other setters here raise on every assignment.
        /// </summary>
        public int OverallDownloadProgress
        {
            set
            {
                if (overallDownloadProgress != value)
                {
                    overallDownloadProgress = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OverallDownloadProgress"));
                }
            }
            get
            {
                return overallDownloadProgress;
            }
        }

        /// <summary>
        /// Set by the view to stop a download. GetFilesWithinDateRange checks it only between steps
        /// and clears it itself once it has stopped, so the next download starts normally.
        /// </summary>
        public bool AbortDownload
        {
            set
            {
                abortDownload = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AbortDownload"));
            }
            get
            {
                return abortDownload;
            }
        }

        /// <summary>
        /// Turned on by the Get_LogHdr reply once the log date range is known; nothing in this
        /// class turns it off.
        /// </summary>
        public bool LogRetrievalMode
        {
            set
            {
                logRetrievalMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LogRetrievalMode"));
            }
            get
            {
                return logRetrievalMode;
            }
        }

        /// <summary>
        /// Percent of the current session's records decoded so far; it follows the same change-only
        /// rule as OverallDownloadProgress.
        /// </summary>
        public int FileDownloadProgress
        {
            set
            {
                if (fileDownloadProgress != value)
                {
                    fileDownloadProgress = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileDownloadProgress"));
                }
            }
            get
            {
                return fileDownloadProgress;
            }
        }

        /// <summary>
        /// Sends these five keys with empty values for the locator to fill. The reply reaches
        /// LocatorCommandResponseEvent, which replaces InventoryChunk with the returned list and
        /// sets GetInventoryResponseReceived, so callers clear that flag before calling, as
        /// ReadLocatorDetails does.
        /// </summary>
        public void GetInventory()
        {
            InventoryChunk.Clear();
            InventoryChunk.Add(new Setting("Dev", string.Empty));
            InventoryChunk.Add(new Setting("S/N", string.Empty));
            InventoryChunk.Add(new Setting("Firmware", string.Empty)); //sysFirmware
            InventoryChunk.Add(new Setting("LocInfo", string.Empty));
            InventoryChunk.Add(new Setting("TimeZone", string.Empty));
    
            Locator.getInventory(InventoryChunk);
        }

        /// <summary>
        /// Sends the given settings as they are; the locator's Set_Configuration reply only shows a
        /// message box.
        /// </summary>
        public void SetConfiguration(List<Setting> configChunk)
        {
            locator.setConfig(configChunk);
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Offers the files of the Firmware folder beside the executable for download once the four
        /// required upgrade files are present. Returns false when a file is missing or the user
        /// answers No; otherwise returns DownloadFirmwareI2's result, which only means the transfer
        /// was started.
        /// </summary>
        public virtual bool UpgradeLocatorFirmware()
        {
            string firmwareDir = AppDomain.CurrentDomain.BaseDirectory + "Firmware";
            string firmwareBinPath = string.Empty;
            string firmwareInfPath = string.Empty;
            string dspPath = string.Empty;
            string dspInfPath = string.Empty;
            // Directory.GetFiles throws if the Firmware folder is missing. The filter tests
            // Contains on the full path, so any file whose path includes either name is left out
            // of the list.
            string[] files = Directory.GetFiles(firmwareDir);
            List<string> fileNameList = new List<string>();
            foreach (string s in files)
            {
                if (s.Contains("FirmwareVersions.xml") == false && s.Contains("T2.hex") == false)
                {
                    fileNameList.Add(s);
                }
            }

            firmwareBinPath = firmwareDir + "\\fw.bin";
            firmwareInfPath = firmwareDir + "\\fw.inf";
            dspPath = firmwareDir + "\\defdsp.img";
            dspInfPath = firmwareDir + "\\dsp.inf";

            // The four required files have fixed names inside the Firmware folder, and all four
            // must exist before anything is offered.
            bool filesExist = CheckFirmwareFilesExist(firmwareBinPath, firmwareInfPath, dspPath, dspInfPath);

            if (filesExist)
            {
                // The prompt lists full paths one per line, including extra files that will be
                // copied to the locator's root rather than to the upgrade folder.
                string message = "Download the following firmware?" + Environment.NewLine + Environment.NewLine;
                foreach (string s in fileNameList)
                {
                    message += s + Environment.NewLine;
                }

                if (System.Windows.MessageBox.Show(message, "Firmware Download", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    return DownloadFirmwareI2(firmwareDir, fileNameList);
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each file to its destination on the locator: fw.inf, fw.bin, defdsp.img and dsp.inf
        /// go under upgrade\\, and any other file keeps its name at the root. For example, a source
        /// path ending in fw.bin becomes upgrade\\fw.bin and readme.txt stays readme.txt. The name
        /// match is exact and case-sensitive.
        /// </summary>
        public bool DownloadFirmwareI2(string filePath, List<string> fileNames)
        {
            UpgradeStatus = string.Empty;
            List<FileTransferPair> fileTransferPair = new List<CalbeRel.Locators.I2.FileTransferPair>();
            Task checkTask;

            foreach (string srcPath in fileNames)
            {
                string fileName = Path.GetFileName(srcPath);
                if (fileName == "fw.inf" || fileName == "fw.bin" || fileName == "defdsp.img" || fileName == "dsp.inf")
                {
                    fileTransferPair.Add(new FileTransferPair(srcPath, "upgrade\\" + fileName));
                }

                else
                {
                    fileTransferPair.Add(new FileTransferPair(srcPath, fileName));
                }
            }

            // Cleared before writeFile so a true left over from an earlier transfer cannot trigger
            // the reboot early.
            firmwareFilesTransferred = false;
            Locator.writeFile(fileTransferPair);
            // The task polls once a second with no time limit and reboots the locator only after
            // LocatorEvent has seen FILEWRITE_FIN; the method itself returns true at once without
            // waiting for it.
            checkTask = Task.Run(() =>
            {
                while (firmwareFilesTransferred == false)
                {
                    Thread.Sleep(1000);
                }

                Locator.Reboot();
            });

            return true;
        }

        /// <summary>
        /// Stops USB polling, closes the port and the locator thread, then detaches all handlers,
        /// swallowing any exception raised while closing. Afterwards locatorSerial is null, so
        /// ConnectToLocator must run before the port is used again.
        /// </summary>
        public void DisconnectLocator()
        {
            if (connectionChecker != null)
            {
                connectionChecker.StopConnectionChecking();
            }

            try
            {
                if (LocatorSerial.PortOpened())
                {
                    LocatorSerial.ClosePort();
                }

                Locator.StopThread();
            }

            catch
            {
            }

            // Runs outside the try, so the handlers are cleared and the thread stop is requested
            // even when closing the port threw.
            if (Locator != null)
            {
                Locator.SetHandlersToNull();
                Locator.StopThread();
            }

            if (locatorSerial != null)
            {
                LocatorSerial.ResetHandlers();
                locatorSerial = null;
            }
        }

        /// <summary>
        /// Joins a new port (e.g. "COM3,115200,n,8,1") to the locator, or with simulation the
        /// simulated port whose controller answers as a locator, then logs on and enquires. The
        /// handlers of an earlier connection are replaced. The result is that of the port's Connect.
        /// </summary>
        public bool ConnectToLocator(string portSetup, bool simulation)
        {
            if (simulation)
            {
                // One simulated locator for the run: its controller answers while the program lives.
                if (controller == null)
                {
                    simulatedPort = new SimulatedSerialPort();
                    controller = new SimulationController(simulatedPort, new Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.SimulatedDataModel(),
                        Selmedex.Simulations.I2.SimulatedSerialPort.UnixTime.Instance, new CheckSumCalculator());
                }

                // The same simulated port is reused across connects, so its old output handler is
                // removed before ConnectDataOutputHandler attaches the new one; otherwise data
                // could be delivered twice.
                simulatedPort.DataOutputEventHandler = null;
                LocatorSerial = simulatedPort;
            }
            else
            {
                // A new real port is built on each connect, since DisconnectLocator drops the
                // previous one.
                LocatorSerial = new CalbeRel.Locators.I2.SerialPortChannel();
            }

            Locator.SetHandlersToNull();
            // SetupHandlers gives the locator the port's DataInputCallback for outgoing data, and
            // ConnectDataOutputHandler routes the port's incoming data to the locator's
            // dataInputCallback. Both directions are wired before Connect opens the port.
            Locator.SetupHandlers(LocatorSerial.DataInputCallback, LocatorCommandResponseEvent, LocatorEvent, (name, constants) => { });
            Locator.AddCalibrationVerificationResultsEventHandler(LocatorCalVerificationResultsEvent);
            LocatorSerial.ConnectDataOutputHandler(Locator.dataInputCallback);
            bool ok = LocatorSerial.Connect(portSetup);
            // The locator thread is started whatever Connect returned.
            Locator.StartThread();

            if (ok)
            {
                // Both flags are cleared before logIn and enquiry, so only the handler's replies
                // to these two requests can make them true.
                LoginSuccessful = false;
                EnquiryResponseReceived = false;
                Locator.logIn(string.Empty, string.Empty);
                Locator.enquiry();
                // ReadLocatorDetails runs on a pool thread because it can block for about 20 s
                // while waiting on two replies.
                Task.Run(() => ReadLocatorDetails());
            }

            return ok;
        }

        /// <summary>
        /// Reads the inventory, configuration, latest fault code and calibration date of a newly
        /// connected locator for the Manage Device panel, each reply awaited for up to 10 s.
        /// </summary>
        private void ReadLocatorDetails()
        {
            // Inventory is read before configuration so that I2InventoryDataModel.UTCTimeZone is
            // already set when DisplayDDConfig shifts the health check date. If a wait times out,
            // that step's display is skipped, but the next request is still sent.
            int i = 0;
            GetInventoryResponseReceived = false;
            GetInventory();
            while (!GetInventoryResponseReceived && i++ < 1000)
            {
                Thread.Sleep(10);
            }
            if (GetInventoryResponseReceived)
            {
                DisplayInventory();
            }

            i = 0;
            ConfigurationResponseReceived = false;
            GetDDConfig();
            while (!ConfigurationResponseReceived && i++ < 1000)
            {
                Thread.Sleep(10);
            }
            if (ConfigurationResponseReceived)
            {
                DisplayDDConfig();
            }

            // These two replies are not awaited here; LocatorCommandResponseEvent writes their
            // results straight into the system and calibration sub-models.
            GetLatestFaultCode();
            GetDDCalibrationData();
        }

        public void DisplayFileTransferProgress(string desc, int percentage)
        {
            FileTransferProgress = percentage;
        }

        /// <summary>
        /// Reads device and serial number from InventoryChunk, which at this point is the list
        /// returned by the Get_Inventory reply, then parses LocInfo into owner and contact details.
        /// </summary>
        public void DisplayInventory()
        {
            I2InventoryDataModel.Device = GetSettingsValue("Dev", InventoryChunk);
            I2InventoryDataModel.SerialNumber = GetSettingsValue("S/N", InventoryChunk);
            GetLocatorInformation();
        }

        /// <summary>
        /// Appends one USB entry per port name, with an empty serial number. The ids continue from
        /// id, and id is advanced: with id 2 and ports COM3 and COM4 the entries are USB2 and USB3,
        /// and id ends at 4. A null port list leaves both the list and id unchanged.
        /// </summary>
        public void FindUsbDevices(ref List<AccessibleDevice> accessibleDeviceList, List<string> ports, ref int id)
        {
            if (ports != null)
            {
                foreach (string portName in ports)
                {
                    AccessibleDevice d = new AccessibleDevice();
                    d.DevType = AccessibleDevice.DeviceType.DD;
                    d.ConnType = AccessibleDevice.ConnectionType.USB;
                    d.SerialNumber = string.Empty;
                    d.SerialPort = portName;
                    d.Id = "USB" + id++;
                    accessibleDeviceList.Add(d);
                }
            }
        }

        /// <summary>
        /// Handles the locator command response event
        /// </summary>
        /// <param name="response"></param>
        public void LocatorCommandResponseEvent(I2MessageResponse response)
        {
            // In the enquiry, inventory and configuration branches the payload is stored before
            // the flag is set, so a caller that sees the flag can read the payload at once.
            switch (response.msgType)
            {
                case MessageTracker.MessageType.Logout:
                    LogoutSuccessful = true;
                    break;
                case MessageTracker.MessageType.Login:
                    LoginSuccessful = true;
                    break;
                case MessageTracker.MessageType.Enquiry:
                    // Enquiry replies come in two shapes: a notice text, or a settings list that
                    // fills the version fields and copies the device identity into
                    // model.SelectedDevice for the device list.
                    if (response.dataType == I2MessageResponse.Type.Notice)
                    {
                        NoticeMessage = response.msgType.ToString() + ": " + response.data as string;
                        EnquiryResponseReceived = true;
                    }

                    else if (response.dataType == I2MessageResponse.Type.Settings)
                    {
                        List<Setting> settings = response.data as List<Setting>;
                        I2InventoryDataModel.Device = GetSettingsValue("Dev", settings);
                        I2InventoryDataModel.SerialNumber = GetSettingsValue("S/N", settings);
                        I2InventoryDataModel.LocatorBootloaderVersion = GetSettingsValue("BLFirmware", settings);
                        I2InventoryDataModel.LocatorFirmwareVersion = GetSettingsValue("Firmware", settings);
                        I2InventoryDataModel.LocatorDSPVersion = GetSettingsValue("DSPFirmware", settings);
                        // SysTime is in Unix seconds. If the reply lacks it, GetSettingsValue
                        // returns an empty string and uint.Parse throws.
                        I2InventoryDataModel.SystemTime = UnixTime.convertFromUnix(uint.Parse(GetSettingsValue("SysTime", settings))).ToString();
                        model.SelectedDevice.Model = I2InventoryDataModel.Device;
                        model.SelectedDevice.SerialNumber = I2InventoryDataModel.SerialNumber;
                        model.SelectedDevice.SoftwareVersion = I2InventoryDataModel.LocatorFirmwareVersion;
                        model.SelectedDevice.SystemTime = I2InventoryDataModel.SystemTime;
                        // Raised by name on the device controller so that views bound to
                        // SelectedDevice refresh.
                        model.OnPropertyChanged("SelectedDevice");
                        EnquiryResponseReceived = true;
                    }
                    break;

                case MessageTracker.MessageType.Get_Inventory:
                    if (response.dataType == I2MessageResponse.Type.Settings)
                    {
                        // The returned list replaces InventoryChunk, so the request list built by
                        // GetInventory is discarded here.
                        InventoryChunk = response.data as List<Setting>;
                        I2InventoryDataModel.Device = GetSettingsValue("Dev", InventoryChunk);
                        I2InventoryDataModel.SerialNumber = GetSettingsValue("S/N", InventoryChunk);
                        string timeZoneValue = GetSettingsValue("TimeZone", InventoryChunk);
                        // An empty TimeZone keeps the previous UTCTimeZone, and a non-numeric one
                        // throws from Int32.Parse.
                        if (timeZoneValue != string.Empty)
                        {
                            I2InventoryDataModel.UTCTimeZone = Int32.Parse(GetSettingsValue("TimeZone", InventoryChunk));
                        }
                        GetInventoryResponseReceived = true;
                    }
                    break;

                case MessageTracker.MessageType.Set_Inventory:
                    if (response.dataType == I2MessageResponse.Type.Settings)
                    {
                        SetInventoryResponseReceived = true;
                        System.Windows.MessageBox.Show("Settings Updated");
                    }
                    break;

                case MessageTracker.MessageType.Get_Configuration:
                    if (response.dataType == I2MessageResponse.Type.Settings)
                    {
                        // DisplayDDConfig reads this replaced list next.
                        ConfigChunk = response.data as List<Setting>;
                        ConfigurationResponseReceived = true;
                    }
                    break;

                case MessageTracker.MessageType.Get_LogHdr:
                    if (response.dataType == I2MessageResponse.Type.Settings)
                    {
                        List<Setting> settings = response.data as List<Setting>;
                        foreach (Setting setting in settings)
                        {
                            switch (setting.key)
                            {
                                case "StartDate":
                                    // TryParse writes straight into the backing fields. On failure
                                    // it stores DateTime.MinValue and raises no change.
                                    if (DateTime.TryParse(setting.value, out logsStartDate))
                                    {
                                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LogsStartDate"));
                                    }
                                    break;
                                case "EndDate":
                                    if (DateTime.TryParse(setting.value, out logsEndDate))
                                    {
                                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LogsEndDate"));
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Set after both dates have been handled, so a view that reacts to
                        // retrieval mode already sees the new range.
                        LogRetrievalMode = true;
                    }
                    break;

                /// Response to Request Log Sessions within a range
                case MessageTracker.MessageType.Request_Log_Sessions:
                    // Any number other than 0, 16 or 18 leaves the state at NONE, so the
                    // requesting loop waits its full ~10 s and then matches no case in its switch.
                    if (response.data is int)
                    {
                        switch ((int)response.data)
                        {
                            case 0:
                                logSessionQueryResponse = Selmedex.Enumerations.LogSessionsQueryResponse.SESSIONS_AVAILABLE;
                                break;
                            case 16: //Query already open
                                logSessionQueryResponse = Selmedex.Enumerations.LogSessionsQueryResponse.SESSION_QUERY_ALREADY_OPENED;
                                break;
                            case 18:
                                logSessionQueryResponse = Selmedex.Enumerations.LogSessionsQueryResponse.NO_SESSIONS_AVAILABLE;
                                break;
                        }
                    }
                    else if (response.data is string)
                    {
                        // A text reply counts only when it contains No Data Available; any other
                        // text leaves the state at NONE.
                        string sessions = response.data as string;
                        if (sessions.Contains("No Data Available"))
                        {
                            logSessionQueryResponse = Selmedex.Enumerations.LogSessionsQueryResponse.NO_SESSIONS_AVAILABLE;
                        }
                    }
                    break;

                /// Response to Request Next Log Session
                case MessageTracker.MessageType.Request_Next_Log_Session:
                    if (response.data is string)
                    {
                        // Replies containing End of File skip parsing and are handled after this
                        // block.
                        if (!(response.data as string).Contains("End of File"))
                        {
                            Dictionary<string, JToken> nextSession = new Dictionary<string, JToken>();
                            try
                            {
                                // A reply that is not JSON shows a message and leaves the
                                // dictionary empty, so nothing below changes and the waiting loop
                                // keeps seeing NONE.
                                nextSession = JsonConvert.DeserializeObject<Dictionary<string, JToken>>((response.data as string));
                            }

                            catch
                            {
                                System.Windows.MessageBox.Show("Error finding next log session");
                            }

                            if (nextSession.ContainsKey("ErrorNumber"))
                            {
                                // Only codes 0, 7 and 2 change the state. Other codes leave NONE,
                                // which the download loop treats as a failed query. int.Parse
                                // throws if ErrorNumber is not numeric.
                                switch (int.Parse(nextSession["ErrorNumber"].ToString()))
                                {
                                    case 0: //Session is available
                                        logNextSessionQueryResponse = Selmedex.Enumerations.LogNextSessionQueryResponse.SESSION_AVAILABLE;
                                        break;

                                    case 7: //No more sessions available
                                        logNextSessionQueryResponse = Selmedex.Enumerations.LogNextSessionQueryResponse.NO_MORE_SESSIONS_AVAILABLE;
                                        break;

                                    case 2: //No query already opened
                                        logNextSessionQueryResponse = Selmedex.Enumerations.LogNextSessionQueryResponse.QUERY_NOT_OPENED;
                                        break;
                                }
                            }

                            if (nextSession.ContainsKey("NextSessionByDateRange"))
                            {
                                LogNameConverter converter = new LogNameConverter();
                                currentSessionCount = int.Parse(nextSession["NextSessionByDateRange"].ToString());
                            }

                            if (nextSession.ContainsKey("Data"))
                            {
                                string sessionList = nextSession["Data"].ToString();
                                // Data holds a JSON object of session ID to record count, for
                                // example {"S1": 120, "S2": 56}. The download loops read its keys
                                // and values, and the counting loop reads its Count.
                                currentSessionList = JsonConvert.DeserializeObject<Dictionary<string, int>>(sessionList);
                            }

                            if (nextSession.ContainsKey("NumRecs"))
                            {
                                numberOfRecordsInCurrentSession = int.Parse(nextSession["NumRecs"].ToString());
                            }
                        }

                        string sessions = response.data as string;
                        if (sessions.Contains("End of File"))
                        {
                            // End of File ends both the session query and the paging loop that
                            // requests pages.
                            logSessionQueryResponse = Selmedex.Enumerations.LogSessionsQueryResponse.NO_SESSIONS_AVAILABLE;
                            logNextSessionQueryResponse = Selmedex.Enumerations.LogNextSessionQueryResponse.NO_MORE_SESSIONS_AVAILABLE;
                        }
                    }
                    break;

                case MessageTracker.MessageType.Request_Open_Log_Session:
                    if (response.data is string)
                    {
                        if (!(response.data as string).Contains("End of File"))
                        {
                            Dictionary<string, JToken> openLogSessionResponse = new Dictionary<string, JToken>();
                            try
                            {
                                // A parse failure is reported with the raw reply and the
                                // exception, and marks the open as DB_FAIL so the download loop
                                // stops waiting at once.
                                openLogSessionResponse = JsonConvert.DeserializeObject<Dictionary<string, JToken>>((response.data as string));
                            }

                            catch (Exception e)
                            {
                                string message = "Error opening log session" + Environment.NewLine + "Response:" + Environment.NewLine
                                                                                                               + (response.data as string) + Environment.NewLine;

                                message += "Message:" + (e.Message ?? "null") + Environment.NewLine;
                                message += "InnerException:" + (e.InnerException != null ? e.InnerException.ToString() : "null") + Environment.NewLine;

                                System.Windows.MessageBox.Show(message);
                                logOpenSessionQueryResponse = Selmedex.Enumerations.LogOpenSessionQueryResponse.DB_FAIL;
                            }

                            // Only codes 0, 2, 12 and 20 map to a result; any other code leaves
                            // NONE, and the open wait runs its full ~10 s.
                            if (openLogSessionResponse.ContainsKey("ErrorNumber"))
                            {
                                switch (int.Parse(openLogSessionResponse["ErrorNumber"].ToString()))
                                {
                                    case 0:
                                        logOpenSessionQueryResponse = Selmedex.Enumerations.LogOpenSessionQueryResponse.SUCCESS;
                                        break;

                                    case 2:
                                        logOpenSessionQueryResponse = Selmedex.Enumerations.LogOpenSessionQueryResponse.DISALLOWED;
                                        break;

                                    case 12: //Session information missing the specified key
                                        logOpenSessionQueryResponse = Selmedex.Enumerations.LogOpenSessionQueryResponse.MISSING_INFO;
                                        break;

                                    case 20: //Database failure
                                        logOpenSessionQueryResponse = Selmedex.Enumerations.LogOpenSessionQueryResponse.DB_FAIL;
                                        break;
                                }
                            }
                        }
                    }
                    break;

                case MessageTracker.MessageType.Request_Next_Log_Entry:
                    if (response.data is string)
                    {
                        if (!(response.data as string).Contains("End of File"))
                        {
                            Dictionary<string, JToken> logEntry = new Dictionary<string, JToken>();
                            try
                            {
                                logEntry = JsonConvert.DeserializeObject<Dictionary<string, JToken>>((response.data as string));
                            }

                            catch
                            {
                                System.Windows.MessageBox.Show("Error Retrieving LogEntry");
                            }

                            // Only 0 and 7 set the state. Any other code leaves NONE, which the
                            // entry loop treats as a timeout and stops reading that session.
                            if (logEntry.ContainsKey("ErrorNumber"))
                            {
                                switch (int.Parse(logEntry["ErrorNumber"].ToString()))
                                {
                                    case 0:
                                        logNextEntryQueryResponse = Selmedex.Enumerations.LogNextEntryQueryResponse.ENTRY_AVAILABLE;
                                        break;

                                    case 7:
                                        logNextEntryQueryResponse = Selmedex.Enumerations.LogNextEntryQueryResponse.NO_MORE_ENTRIES_AVAILABLE;
                                        break;
                                }
                            }

                            // The entry's Data is base64 text. Storing it in logHeader or logRow
                            // and clearing the other tells the download loop which decoder to
                            // apply.
                            if (logEntry.ContainsKey("NextLogEntry"))
                            {
                                switch (logEntry["NextLogEntry"].ToString())
                                {
                                    case "LogHdr": //!<  Log entry is a log header
                                        logHeader = logEntry["Data"].ToString();
                                        logRow = string.Empty;
                                        logEntryType = Selmedex.Enumerations.LogEntryType.HEADER;
                                        break;

                                    case "LogRow": //!<  Log entry is normal row (data)
                                        logRow = logEntry["Data"].ToString();
                                        logHeader = string.Empty;
                                        logEntryType = Selmedex.Enumerations.LogEntryType.ROW;
                                        break;

                                    default:
                                        logRow = string.Empty;
                                        logHeader = string.Empty;
                                        logEntryType = Selmedex.Enumerations.LogEntryType.NONE;
                                        break;
                                }
                            }
                        }

                        string entry = response.data as string;
                        // End of File ends the entry loop without touching the stored header or
                        // row.
                        if (entry.Contains("End of File"))
                        {
                            logNextEntryQueryResponse = Selmedex.Enumerations.LogNextEntryQueryResponse.NO_MORE_ENTRIES_AVAILABLE;
                        }
                    }
                    break;

                case MessageTracker.MessageType.Request_Finalize_Log_Query:
                    // Any finalize reply releases FinalizeLogQuery's wait; the content of the
                    // reply is not checked.
                    logQueryFinalised = true;
                    break;

                case MessageTracker.MessageType.GET_CALIBRECORDS:
                    Dictionary<string, JToken> response_dict = new Dictionary<string, JToken>();
                    try
                    {
                        // This data arrives already as a dictionary whose CalVerifyInfo value is
                        // itself a JSON object; LastGoodDate inside it is in Unix seconds.
                        response_dict = response.data as Dictionary<string, JToken>;
                        Dictionary<string, JToken> verificationInfoDict = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(response_dict["CalVerifyInfo"].ToString());
                        I2CalibrationDataModel.CalibrationVerificationDate = UnixTime.convertFromUnix(uint.Parse(verificationInfoDict["LastGoodDate"].ToString()));
                    }

                    catch
                    {
                        System.Windows.MessageBox.Show("Error Retrieving Last Cal Verify Data");
                    }

                    // Set even when parsing failed, so anything waiting on it stops waiting; the
                    // date then keeps its earlier value.
                    GetCalibrationDateResponseReceived = true;
                    break;

                case MessageTracker.MessageType.GET_FAULT_CODES:
                    response_dict = new Dictionary<string, JToken>();
                    try
                    {
                        response_dict = response.data as Dictionary<string, JToken>;
                        uint latestTime = 0;
                        if (response_dict.ContainsKey("FaultCodes"))
                        {
                            // Keeps the code of the entry with the largest Date. The comparison is
                            // strict, so the first of equal dates wins: dates 100, 250, 250 select
                            // the first 250. Because latestTime starts at 0, an entry dated 0 is
                            // never chosen, and an empty or absent list leaves LatestFaultCode as
                            // it was.
                            List<JToken> faultCodes = JsonConvert.DeserializeObject<List<JToken>>(response_dict["FaultCodes"].ToString());
                            foreach (JToken code in faultCodes)
                            {
                                Dictionary<string, JToken> codeLine = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(code.ToString());
                                uint time = uint.Parse(codeLine["Date"].ToString());
                                if (int.Parse(codeLine["Date"].ToString()) > latestTime)
                                {
                                    latestTime = time;
                                    I2SystemDataModel.LatestFaultCode = codeLine["Code"].ToString();
                                }
                            }
                        }
                    }

                    catch
                    {
                        System.Windows.MessageBox.Show("Error Retrieving Fault Codes");
                    }

                    GetLatestFaultCodeResponseRecieved = true;
                    break;

                case MessageTracker.MessageType.Set_UTC_TimeZone:
                    System.Windows.MessageBox.Show("UTC Time Zone Updated");
                    break;

                case MessageTracker.MessageType.Set_Configuration:
                    System.Windows.MessageBox.Show("Settings Updated");
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Scans the whole list, so the last matching key wins. A missing key gives an empty
        /// string, and a null list throws at the foreach. Key matching is exact and case-sensitive.
        /// </summary>
        public string GetSettingsValue(string key, List<Setting> settings)
        {
            string value = string.Empty;
            foreach (Setting setting in settings)
            {
                if (setting.key == key)
                {
                    value = setting.value;
                }
            }

            return value;
        }

        /// <summary>
        /// Requests these keys with empty values. The reply replaces ConfigChunk through
        /// LocatorCommandResponseEvent and sets ConfigurationResponseReceived, which the caller
        /// must clear first.
        /// </summary>
        public void GetConfiguration()
        {
            ConfigChunk.Clear();
            ConfigChunk.Add(new Setting("ServiceReminderMode", string.Empty));
            ConfigChunk.Add(new Setting("CalFailThresh", string.Empty));
            ConfigChunk.Add(new Setting("DefaultUnits", string.Empty));
            ConfigChunk.Add(new Setting("SwingAlert", string.Empty));
            ConfigChunk.Add(new Setting("SwingLimit", string.Empty));
            ConfigChunk.Add(new Setting("STFreq", string.Empty));
            ConfigChunk.Add(new Setting("SCFreq", string.Empty));
            ConfigChunk.Add(new Setting("DLFreq", string.Empty));
            ConfigChunk.Add(new Setting("CustStream", string.Empty));
            ConfigChunk.Add(new Setting("EventMap", string.Empty));
            ConfigChunk.Add(new Setting("CalibAlert", string.Empty));
            ConfigChunk.Add(new Setting("LiveSSI", string.Empty));
            ConfigChunk.Add(new Setting("Volume", string.Empty));
            ConfigChunk.Add(new Setting("Brightness", string.Empty));
            ConfigChunk.Add(new Setting("AutoDepth", string.Empty));
            ConfigChunk.Add(new Setting("CurrentUnits", string.Empty));
            ConfigChunk.Add(new Setting("HazardStrike", string.Empty));
            ConfigChunk.Add(new Setting("KeyClick", string.Empty));
            ConfigChunk.Add(new Setting("PeakHold", string.Empty));
            ConfigChunk.Add(new Setting("HealthCheckDate", string.Empty));
            ConfigChunk.Add(new Setting("HealthCheckReminderMode", string.Empty));
            ConfigChunk.Add(new Setting("CalCheck", string.Empty));
            Locator.getConfig(ConfigChunk);
        }

        /// <summary>
        /// Displays the configuration on the device configuration panel
        /// </summary>
        public void DisplayDDConfig()
        {
            I2ConfigurationDataModel.BluetoothName = GetSettingsValue("BTName", ConfigChunk);

            int modeInt;
            // Numeric settings are cast to their enums only when they parse; otherwise the model
            // keeps its earlier value. A number outside the enum's named values still casts
            // without error.
            if (int.TryParse(GetSettingsValue("HealthCheckReminderMode", ConfigChunk), out modeInt))
            {
                I2ConfigurationDataModel.HealthCheckReminderMode = (HealthCheckReminderMode)modeInt;
            }

            int hazardInt;
            if (int.TryParse(GetSettingsValue("HazardStrike", ConfigChunk), out hazardInt))
            {
                I2ConfigurationDataModel.HazardStrikeMode = (HazardStrike)hazardInt;
            }

            CsvManager manager = new CsvManager();
            string healthCheckString = GetSettingsValue("HealthCheckDate", ConfigChunk);

            uint healthCheckUnixTime = 0;
            // HealthCheckDate is in Unix seconds. The date is converted and then shifted by the
            // offset found at index UTCTimeZone in the CSV manager's table, so the inventory must
            // have been read first. The shifted value is the one the model keeps.
            if (uint.TryParse(healthCheckString, out healthCheckUnixTime))
            {
                DateTime healthCheckDate = UnixTime.convertFromUnix(uint.Parse(healthCheckString));
                I2ConfigurationDataModel.HealthCheckDate = DateTime.SpecifyKind(healthCheckDate, DateTimeKind.Utc);
                int timezone = I2InventoryDataModel.UTCTimeZone;
                healthCheckDate = healthCheckDate.AddSeconds(manager.UTCTimeZoneOffsetsInSeconds[timezone]);
                I2ConfigurationDataModel.HealthCheckDate = healthCheckDate;
            }

            bool calCheckEnabled;
            // bool.TryParse accepts only true or false, in any letter case; a value such as 1
            // leaves the model setting unchanged.
            if (bool.TryParse(GetSettingsValue("CalCheck", ConfigChunk), out calCheckEnabled))
            {
                I2ConfigurationDataModel.CalSafe = calCheckEnabled;
            }

            bool swingAlertEnabled;
            if (bool.TryParse(GetSettingsValue("SwingAlert", ConfigChunk), out swingAlertEnabled))
            {
                I2ConfigurationDataModel.SwingAlert = swingAlertEnabled;
            }
        }

        /// <summary>
        /// Stops the checkers and closes the link that matches the selected device's connection
        /// type, swallowing close errors on USB. It then tells the device controller to stop
        /// monitoring and marks the connection as none.
        /// </summary>
        public void DisconnectDD()
        {
            if (model.SelectedDevice.ConnType == AccessibleDevice.ConnectionType.USB)
            {
                if (connectionChecker != null)
                {
                    connectionChecker.StopConnectionChecking();
                    // The references are nulled so that later setups and DisconnectLocator can see
                    // that checking has stopped.
                    connectionChecker = null;
                }

                if (responseChecker != null)
                {
                    responseChecker.StopResponseChecking();
                    responseChecker = null;
                }

                try
                {
                    if (LocatorSerial.PortOpened())
                    {
                        LocatorSerial.ClosePort();
                    }
                }

                catch
                {
                }
            }

            else if (model.SelectedDevice.ConnType == AccessibleDevice.ConnectionType.BT)
            {
                if (responseChecker != null)
                {
                    responseChecker.StopResponseChecking();
                    responseChecker = null;
                }

                model.BluetoothManager.DisconnectFromLocator();
            }

            Locator.setReplyTimeout(10000);
            model.LocatorConnectionOperation = LocatorConnectionOp.Stop;
            model.MonitorLocatorConnect();
            model.ConnectionType = Selmedex.Enumerations.ConnectionType.None;

            // Unpairing uses SelectedDevice.BtName and runs for either connection type whenever
            // this setting is on.
            if (Settings.Default.UnpairBluetoothLocators == true)
            {
                model.BluetoothManager.UnpairLocatorByName(model.SelectedDevice.BtName);
            }
        }

        public void GetDDConfig()
        {
            GetConfiguration();
        }

        /// <summary>
        /// FILEWRITE_FIN completes any file write, including firmware and logo uploads, and
        /// releases the reboot wait in DownloadFirmwareI2. FILEWRITE_PROG updates the transfer
        /// percent, and notices are stored as text. Other Complete messages and other event types
        /// are ignored.
        /// </summary>
        public void LocatorEvent(Feedback evt)
        {
            switch (evt.type)
            {
                case Feedback.Type.Complete:
                    {
                        if (evt.message == "FILEWRITE_FIN")
                        {
                            UpgradeStatus = "Complete";
                            NoticeMessage = "File writing finished";
                            firmwareFilesTransferred = true;
                        }
                        break;
                    }

                case Feedback.Type.Notice:
                    NoticeMessage = evt.message;
                    break;

                case Feedback.Type.Progress:
                    if (evt.message == "FILEWRITE_PROG")
                    {
                        downloadProgress = evt.progressPercent;
                        DisplayFileTransferProgress(string.Empty, evt.progressPercent);
                    }
                    break;
            }
        }

        /// <summary>
        /// Shared by both checkers. Either failure disconnects the device through the controller
        /// and stops the other checker, so a lost USB link and a silent device both end all
        /// checking. Event arguments of any other type are ignored.
        /// </summary>
        public void ConnectionEvent(object sender, EventArgs e)
        {
            if (e is USBConnectionEventArgs)
            {
                USBConnectionEventArgs usbConnectionEventArgs = e as USBConnectionEventArgs;
                if (usbConnectionEventArgs.ConnectionState == "Disconnected")
                {
                    model.DisconnectDevice();

                    if (responseChecker != null)
                    {
                        responseChecker.StopResponseChecking();
                    }
                }
            }

            else if (e is DeviceResponseEventArgs)
            {
                DeviceResponseEventArgs deviceResponseEventArgs = e as DeviceResponseEventArgs;
                if (deviceResponseEventArgs.ResponseState == "No Response")
                {
                    model.DisconnectDevice();

                    if (connectionChecker != null)
                    {
                        connectionChecker.StopConnectionChecking();
                    }
                }
            }
        }

        internal void SetupConnectionChecker()
        {
            // Both checkers are shared singletons: SetDevice drops the connection checker's earlier
            // handlers, and the response checker's handler is removed before it is added again.
            connectionChecker = USBConnectionChecker.Instance;
            connectionChecker.SetDevice(model.SelectedDevice);
            connectionChecker.ConnectionEvent += new EventHandler(ConnectionEvent);
            // The handler is attached before checking starts, so even the first disconnect is
            // reported here.
            connectionChecker.StartCheckingConnection();
        }

        internal void SetupResponseChecker()
        {
            responseChecker = DeviceResponseChecker.Instance;
            responseChecker.ConnectPropertyHandler(model);
            responseChecker.ConnectionEvent -= ConnectionEvent;
            responseChecker.ConnectionEvent += new EventHandler(ConnectionEvent);
            // Checking starts last, after the handler is in place, so the first result is
            // delivered to ConnectionEvent.
            responseChecker.CheckDeviceResponse();
        }

        internal void UpdateUTCTimeZoneOnLocator(string selectedUTCTimeZone)
        {
            Locator.SetUTCTimeZone(selectedUTCTimeZone);
        }

        internal void UploadCustomBluetoothStringToLocator(CustomBluetoothFormat format)
        {
            // The format object builds the locator's string; this method only forwards it.
            string bluetoothFormatString = format.ConvertToLocatorFormatString();
            Locator.SetCustomBluetoothString(bluetoothFormatString);
        }

        /// <summary>
        /// Seeds a false entry for each lockout the full field list knows, with RTC mapped to
        /// RTCFailLockout and CAL to CalCheck. It then sets to true those lockouts present in the
        /// chosen format. For a format holding only CAL, the locator receives RTCFailLockout false
        /// and CalCheck true.
        /// </summary>
        internal void UploadShieldSettingsToLocator(CustomShieldFormat format)
        {
            List<Setting> cfgChunk = new List<Setting>();

            var fullFieldList = ShieldFieldList.GetFullFieldList();

            foreach (CustomShieldField field in fullFieldList.Fields)
            {
                switch (field.Name)
                {
                    case "RTC":
                        cfgChunk.Add(new Setting("RTCFailLockout", "false"));
                        break;
                    case "CAL":
                        cfgChunk.Add(new Setting("CalCheck", "false"));
                        break;
                    default:
                        break;
                }
            }

            foreach (CustomShieldField field in format.Fields)
            {
                if (field.Name == "RTC")
                {
                    ChangeSettingToLockout("RTCFailLockout", cfgChunk);
                }
                if (field.Name == "CAL")
                {
                    ChangeSettingToLockout("CalCheck", cfgChunk);
                }
            }

            locator.setConfig(cfgChunk);
        }

        internal void GetLatestFaultCode()
        {
            // The reply arrives as GET_FAULT_CODES in LocatorCommandResponseEvent, which keeps the
            // latest code.
            Locator.GetFaultCodes();
        }

        internal void GetDDCalibrationData()
        {
            // The reply arrives as GET_CALIBRECORDS in LocatorCommandResponseEvent, which sets the
            // verification date.
            Locator.GetLastCalVerificationDate();
        }

        internal void GetAllFiles(string fileTransferOwner)
        {
            // Uses the date range from the last log header reply; both dates are DateTime.MinValue
            // until Get_LogHdr has set them.
            GetFilesWithinDateRange(LogsStartDate, LogsEndDate, fileTransferOwner);
        }

        /// <summary>
        /// Counts the sessions in the range on a pool thread and returns at once, while
        /// NumberOfSessions updates as pages arrive. The session query waits about 10 s (100 checks
        /// of 100 ms) and each page about 10 s. The total is the sum of each page's Data entries:
        /// pages of 3 and 2 sessions give 5.
        /// </summary>
        internal void GetNumberOfSessionsAvailable(DateTime dateSearchFrom, DateTime dateSearchTo)
        {
            // Reset before the task starts so that a reply to an earlier query cannot satisfy this
            // wait.
            logSessionQueryResponse = Selmedex.Enumerations.LogSessionsQueryResponse.NONE;
            Task checkTask = Task.Run(() =>
            {
                Locator.getLogSessions(dateSearchFrom, dateSearchTo);
                int i = 0;
                while (logSessionQueryResponse == Selmedex.Enumerations.LogSessionsQueryResponse.NONE && i++ < 100)
                {
                    Thread.Sleep(100); //sometimes 2nd query times out. sendquery in driver code.
                }

                switch (logSessionQueryResponse)
                {
                    case Selmedex.Enumerations.LogSessionsQueryResponse.SESSIONS_AVAILABLE: //Some sessions are available
                        {
                            NumberOfSessions = 0;
                            logNames = string.Empty;
                            logNextSessionQueryResponse = Selmedex.Enumerations.LogNextSessionQueryResponse.NONE;
                            // Each page request resets the state to NONE first. The loop ends on
                            // NO_MORE_SESSIONS_AVAILABLE, QUERY_NOT_OPENED or a timeout, each
                            // after a finalize.
                            while (logNextSessionQueryResponse != Selmedex.Enumerations.LogNextSessionQueryResponse.NO_MORE_SESSIONS_AVAILABLE)
                            {
                                logNextSessionQueryResponse = Selmedex.Enumerations.LogNextSessionQueryResponse.NONE;
                                Locator.getNextLogSession();
                                i = 0;
                                while (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.NONE && i++ < 1000)
                                {
                                    Thread.Sleep(10);
                                }
                                if (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.SESSION_AVAILABLE)
                                {
                                    NumberOfSessions += currentSessionList.Count;
                                }

                                else if (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.QUERY_NOT_OPENED)//Shouldn't happen
                                {
                                    FinalizeLogQuery();
                                    break;
                                }

                                else if (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.NONE)//Shouldn't happen
                                {
                                    FinalizeLogQuery();
                                    break;
                                }

                                else if (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.NO_MORE_SESSIONS_AVAILABLE)
                                {
                                    FinalizeLogQuery();
                                    break;
                                }
                            }

                            break;
                        }

                    case Selmedex.Enumerations.LogSessionsQueryResponse.NO_SESSIONS_AVAILABLE:
                        NumberOfSessions = 0;
                        FinalizeLogQuery();
                        break;

                    case Selmedex.Enumerations.LogSessionsQueryResponse.SESSION_QUERY_ALREADY_OPENED:
                        FinalizeLogQuery();
                        break;
                }

                // Finalizes once more whichever case ran, including when the sessions query gave
                // no answer at all.
                FinalizeLogQuery();
            });
        }

        /// <summary>
        /// Downloads logged sessions in two phases on a pool thread. First it pages through the
        /// session query to collect each session ID and its expected record count. Then it opens
        /// each session, reads entries until none remain, decodes them and imports the rows.
        /// transfererName is stored in each session's header record.
        /// </summary>
        internal void GetFilesWithinDateRange(DateTime dateSearchFrom, DateTime dateSearchTo, string transfererName)
        {
            logSessionQueryResponse = Selmedex.Enumerations.LogSessionsQueryResponse.NONE;
            Task checkTask = Task.Run(() =>
            {
                // DownloadComplete is bound to the view, so it is changed on the UI dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DownloadComplete = false;
                });

                //Set up the sessions to look through.
                List<string> sessionNames = new List<string>();
                // Parallel lists: the same index in each describes the same session, and
                // sessionIndex later reads both.
                List<int> sessionEntryNumbers = new List<int>();

                Locator.getLogSessions(dateSearchFrom, dateSearchTo);
                int i = 0;

                // Same ~10 s wait as in GetNumberOfSessionsAvailable. With no answer, the switch
                // below matches no case and only the closing finalize runs.
                while (logSessionQueryResponse == Selmedex.Enumerations.LogSessionsQueryResponse.NONE && i++ < 100)
                {
                    Thread.Sleep(100); //sometimes 2nd query times out. sendquery in driver code.
                }
                // Abort is checked after the session query wait and cleared, so the next download
                // is not stopped at once.
                if (AbortDownload)
                {
                    AbortDownload = false;
                    FinalizeLogQuery();
                    DownloadComplete = true;
                    return;
                }

                switch (logSessionQueryResponse)
                {
                    case Selmedex.Enumerations.LogSessionsQueryResponse.SESSIONS_AVAILABLE: //Some sessions are available
                        {
                            NumberOfSessions = 0;
                            logNames = string.Empty;
                            logNextSessionQueryResponse = Selmedex.Enumerations.LogNextSessionQueryResponse.NONE;
                            // Abort is checked only between pages, so a page request already sent
                            // still completes.
                            while (logNextSessionQueryResponse != Selmedex.Enumerations.LogNextSessionQueryResponse.NO_MORE_SESSIONS_AVAILABLE && AbortDownload == false)
                            {
                                logNextSessionQueryResponse = Selmedex.Enumerations.LogNextSessionQueryResponse.NONE;
                                Locator.getNextLogSession();
                                i = 0;
                                while (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.NONE && i++ < 1000)
                                {
                                    Thread.Sleep(10);
                                }

                                if (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.SESSION_AVAILABLE)
                                {
                                    foreach (string sessionID in currentSessionList.Keys)
                                    {
                                        sessionNames.Add(sessionID);
                                        sessionEntryNumbers.Add(currentSessionList[sessionID]);
                                    }
                                }

                                else if (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.QUERY_NOT_OPENED)//Shouldn't happen
                                {
                                    FinalizeLogQuery();
                                    break;
                                }

                                else if (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.NONE)//Shouldn't happen
                                {
                                    FinalizeLogQuery();
                                    break;
                                }

                                else if (logNextSessionQueryResponse == Selmedex.Enumerations.LogNextSessionQueryResponse.NO_MORE_SESSIONS_AVAILABLE)
                                {
                                    logQueryFinalised = false;
                                    FinalizeLogQuery();
                                    i = 0;
                                    while (logQueryFinalised == false && i++ < 1000)
                                    {
                                        Thread.Sleep(10);
                                    }

                                    break;
                                }
                            }

                            //Now Download all of the sessions found
                            int numberOfSessions = sessionNames.Count;
                            // The published count of sessions to download. numberOfSessions is at
                            // least 1 whenever the loop body runs, so the progress division below
                            // never divides by zero.
                            NumberOfSessions = numberOfSessions;
                            int currentSessionNumber = 0;
                            for (int sessionIndex = 0; sessionIndex < sessionNames.Count; sessionIndex++)
                            {
                                // Abort is honoured only before the next session is opened; a
                                // session that is already open is read to its end.
                                if (AbortDownload)
                                {
                                    break;
                                }

                                logOpenSessionQueryResponse = Selmedex.Enumerations.LogOpenSessionQueryResponse.NONE;
                                i = 0;
                                currentSessionID = sessionNames[sessionIndex];
                                // currentSessionID is set before the open so that the import uses
                                // the same ID.
                                Locator.openQueryForSession(sessionNames[sessionIndex]);
                                while (logOpenSessionQueryResponse == Selmedex.Enumerations.LogOpenSessionQueryResponse.NONE && i++ < 1000)
                                {
                                    Thread.Sleep(10);
                                }

                                switch (logOpenSessionQueryResponse)
                                {
                                    case Selmedex.Enumerations.LogOpenSessionQueryResponse.SUCCESS: //Session opened, now get all the records

                                        // Each entry request resets the state and then waits up to
                                        // 2000 checks of 5 ms, about 10 s. A timeout leaves NONE
                                        // and ends this session with the rows read so far.
                                        logNextEntryQueryResponse = Selmedex.Enumerations.LogNextEntryQueryResponse.NONE;
                                        SessionID headerRecord = new SessionID();
                                        headerRecord.TransferredBy = transfererName;
                                        // The header's transfer time is the local time at which
                                        // the session was opened, stored in Unix seconds.
                                        headerRecord.TransferDateAndTime = UnixTime.convertToUnix(DateTime.Now);

                                        List<LogEntry> rows = new List<LogEntry>();
                                        int numberOfRecordsDownloaded = 0;

                                        while (logNextEntryQueryResponse != Selmedex.Enumerations.LogNextEntryQueryResponse.NO_MORE_ENTRIES_AVAILABLE)
                                        {
                                            logNextEntryQueryResponse = Selmedex.Enumerations.LogNextEntryQueryResponse.NONE;
                                            Locator.getNextLogEntry();
                                            i = 0;
                                            while (logNextEntryQueryResponse == Selmedex.Enumerations.LogNextEntryQueryResponse.NONE && i++ < 2000)
                                            {
                                                Thread.Sleep(5);
                                            }

                                            if (logNextEntryQueryResponse == Selmedex.Enumerations.LogNextEntryQueryResponse.NONE)
                                            {
                                                break;
                                            }

                                            if (logNextEntryQueryResponse == Selmedex.Enumerations.LogNextEntryQueryResponse.ENTRY_AVAILABLE)
                                            {
                                                switch (logEntryType)
                                                {
                                                    case Selmedex.Enumerations.LogEntryType.HEADER:
                                                        headerRecord.ConvertFromBase64(logHeader);
                                                        break;
                                                    case Selmedex.Enumerations.LogEntryType.ROW:
                                                        // A row entry is base64 holding whole 56-byte
                                                        // records. For 120 decoded bytes the loop copies
                                                        // offsets 0 and 56, stores two records and leaves
                                                        // the last 8 bytes unused; the same logBytes array
                                                        // is refilled for each record.
                                                        int SizeOfLine = 56;
                                                        int offSet = 0;
                                                        byte[] allLogBytes = Convert.FromBase64String(logRow);
                                                        byte[] logBytes = new byte[SizeOfLine];
                                                        while (!(offSet + SizeOfLine > allLogBytes.Length))
                                                        {
                                                            Array.Copy(allLogBytes, offSet, logBytes, 0, SizeOfLine);
                                                            LogEntry singleRow = new LogEntry();
                                                            singleRow.ReadLogEntryFromByteArray(logBytes);
                                                            rows.Add(singleRow);
                                                            offSet += SizeOfLine;
                                                            numberOfRecordsDownloaded++;
                                                        }

                                                        break;
                                                    case Selmedex.Enumerations.LogEntryType.NONE:
                                                        break;
                                                }
                                            }
                                            // Per-session progress compares the records decoded
                                            // with the count from the session list: 28 of 56 gives
                                            // 50. A session listed with 0 records leaves the value
                                            // as it was.
                                            if (sessionEntryNumbers[sessionIndex] > 0)
                                            {
                                                FileDownloadProgress = (numberOfRecordsDownloaded * 100) / sessionEntryNumbers[sessionIndex];
                                            }
                                        }

                                        // The query is finalized before the import, and rows are
                                        // written only when at least one record was decoded.
                                        FinalizeLogQuery();
                                        if (rows.Count > 0)
                                        {
                                            DataInterface.ImportI2DataToDatabase(headerRecord, rows, currentSessionID);
                                        }
                                        currentSessionNumber++;
                                        break;

                                    // Every failed or unanswered open also finalizes and counts
                                    // the session as handled, so overall progress can still reach
                                    // 100.
                                    case Selmedex.Enumerations.LogOpenSessionQueryResponse.NONE:
                                        FinalizeLogQuery();
                                        currentSessionNumber++;
                                        break;

                                    case Selmedex.Enumerations.LogOpenSessionQueryResponse.DB_FAIL:
                                        FinalizeLogQuery();
                                        currentSessionNumber++;
                                        break;

                                    case Selmedex.Enumerations.LogOpenSessionQueryResponse.MISSING_INFO:
                                        FinalizeLogQuery();
                                        currentSessionNumber++;
                                        break;

                                    case Selmedex.Enumerations.LogOpenSessionQueryResponse.DISALLOWED:
                                        FinalizeLogQuery();
                                        currentSessionNumber++;
                                        break;
                                }

                                // Integer percentage of sessions handled: with 4 sessions, after
                                // the third it is 300 / 4 = 75. At 100, DownloadComplete is raised
                                // on the dispatcher before the closing block raises it again.
                                OverallDownloadProgress = (currentSessionNumber * 100) / numberOfSessions;

                                if (OverallDownloadProgress == 100)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        DownloadComplete = true;
                                    });
                                }
                            }

                            // AbortDownload is cleared here, as at the earlier check, so the next
                            // download starts normally.
                            if (AbortDownload)
                            {
                                AbortDownload = false;
                                FinalizeLogQuery();
                                DownloadComplete = true;
                            }

                            break;
                        }

                    case Selmedex.Enumerations.LogSessionsQueryResponse.NO_SESSIONS_AVAILABLE:
                        FinalizeLogQuery();
                        break;

                    case Selmedex.Enumerations.LogSessionsQueryResponse.SESSION_QUERY_ALREADY_OPENED:
                        FinalizeLogQuery();
                        break;
                }

                //All else fails, it is possible that the For Loop didn't execute and the finalise was not called.
                FinalizeLogQuery();

                //Update the GUI that the download is complete.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DownloadComplete = true;
                    DownloadInProgress = false;
                });
            });
        }

        /// <summary>
        /// Converts the chosen image, or the bundled start-up image when useFactoryImage is true,
        /// into the native file at logoFileName and sends it to the locator as logo.nat. Completion
        /// arrives as FILEWRITE_FIN in LocatorEvent, the same event the firmware upload waits on.
        /// </summary>
        internal void UpgradeLocatorFile(string logoImageFileName, bool useFactoryImage = false)
        {
            PrepareNativeImage(logoImageFileName, useFactoryImage);
            List<FileTransferPair> pairs = new List<FileTransferPair>()
            {
                new FileTransferPair(logoFileName, "logo.nat")
            };
            Locator.writeFile(pairs);
        }

        internal void LocatorCalVerificationResultsEvent(CalibrationVerificationResults results)
        {
            // Registered on the locator in the constructors and on each connect; the property
            // setter raises the change for views.
            CalibrationVerificationResults = results;
        }

        /// <summary>
        /// Keeps the top 5 bits of red, the top 6 of green and the top 5 of blue from each Bgr32
        /// pixel read as a little-endian uint, with blue in bits 0-7, green in 8-15 and red in
        /// 16-23. For 0x00FF8040, red 0xFF gives 31, green 0x80 gives 32 and blue 0x40 gives 8,
        /// packed as 31&lt;&lt;11 | 32&lt;&lt;5 | 8 = 0xFC08. size must not exceed either array's
        /// length.
        /// </summary>
        protected static void ConvertPixelsToRGB565(int size, uint[] pixels, ushort[] pixelsOut)
        {
            ushort red, green, blue;

            for (var i = 0; i < size; i++)
            {
                /// Pixel format according to WIC::GUID_WICPixelFormat32bppBGR
                /// That is, four bytes: blue, green, red, and alpha (not used - the LCD doesn't support alpha blending)
                /// the byte order in memory - little endian
                red = (ushort)((pixels[i] >> 19) & 0x1f);
                green = (ushort)((pixels[i] >> 10) & 0x3F);
                blue = (ushort)((pixels[i] >> 3) & 0x1f);

                /// Convert to 16-bit rgb565
                pixelsOut[i] = (ushort)((red << 11) | (green << 5) | blue);
            }
        }

        /// <summary>
        /// A null name returns without touching the output file. The method is virtual, so a
        /// subclass can replace how the native logo file is produced.
        /// </summary>
        protected virtual void PrepareNativeImage(string logoImageFileName, bool useFactoryImage = false)
        {
            if (logoImageFileName == null)
            {
                return;
            }

            ConvertToDDNativeImage(logoImageFileName, logoFileName, useFactoryImage);
        }

        /// <summary>
        /// Writes an eight-byte header: the letters N and I, then width, height and the fixed magic
        /// value, each as two bytes with the high byte first. A 240 by 240 image gives the width
        /// and height bytes 0x00 0xF0.
        /// </summary>
        private static void WriteHeader(ushort width, ushort height, BinaryWriter bw)
        {
            ushort magic = 0x2565;

            bw.Write((byte)'N');
            bw.Write((byte)'I');
            bw.Write((byte)((width >> 8) & 0xff));
            bw.Write((byte)(width & 0xff));
            bw.Write((byte)((height >> 8) & 0xff));
            bw.Write((byte)(height & 0xff));
            bw.Write((byte)((magic >> 8) & 0xff));
            bw.Write((byte)(magic & 0xff));
        }

        /// <summary>
        /// Asks before replacing an existing output file and returns false if the user declines.
        /// The image is loaded at 240 by 240 in Bgr32, and each pixel is converted to RGB565 and
        /// written after the header as two bytes in the machine's byte order. A 240 by 240 logo
        /// makes 8 + 57600 × 2 = 115208 bytes. Any exception is shown to the user and gives false.
        /// </summary>
        private bool ConvertToDDNativeImage(string inputFileName, string outputNativeFileName, bool useFactoryImage = false)
        {
            if (File.Exists(outputNativeFileName))
            {
                if (MessageBox.Show("Overwrite file?\n" + outputNativeFileName, "File Exists", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            try
            {
                if (!useFactoryImage)
                {
                    LoadImage(inputFileName);
                }

                else
                {
                    LoadImage("Images\\Start_up_Screen.png");
                }

                // The ushort casts match the two-byte header fields; LoadImage fixes both sizes at
                // 240, which fits.
                var width = (ushort)bitmap.PixelWidth;
                var height = (ushort)bitmap.PixelHeight;

                var size = bitmap.PixelWidth * bitmap.PixelHeight;

                var pixels = new uint[size];
                var pixelsOut = new ushort[size];

                // The stride is the width times 4 because LoadImage guarantees Bgr32, which has
                // four bytes per pixel.
                bitmap.CopyPixels(pixels, bitmap.PixelWidth * 4 /* 4 bytes per pixel */, 0);
                ConvertPixelsToRGB565(size, pixels, pixelsOut);

                var bw = new BinaryWriter(File.Open(outputNativeFileName, FileMode.Create));
                WriteHeader(width, height, bw);

                for (var j = 0; j < size; j++)
                {
                    var bytes = BitConverter.GetBytes(pixelsOut[j]);
                    bw.Write(bytes, 0, 2);
                }

                bw.Close();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error occurred while converting\n\n" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Setting both decode sizes scales the picture to exactly 240 by 240 without keeping its
        /// aspect ratio. DelayCreation defers decoding until a pixel property is first read. Any
        /// format other than Bgr32 is converted so that CopyPixels yields the layout
        /// ConvertPixelsToRGB565 expects.
        /// </summary>
        private void LoadImage(string imageFileName)
        {
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.Default;
            img.CreateOptions = BitmapCreateOptions.DelayCreation;
            img.DecodePixelWidth = 240;  //Since this is for native files, this parameter must be 240
            img.DecodePixelHeight = 240; //Since this is for native files, this parameter must be 240
            img.UriSource = new Uri(imageFileName, UriKind.RelativeOrAbsolute);
            img.EndInit();

            bitmap = img;

            if (bitmap.Format != PixelFormats.Bgr32)
            {
                bitmap = new FormatConvertedBitmap(bitmap, PixelFormats.Bgr32, null, 0);
            }
        }

        /// <summary>
        /// Gets the locator information from locator and assigns it to the respective variables.
        /// </summary>
        private void GetLocatorInformation()
        {
            string locInfoString = GetSettingsValue("LocInfo", InventoryChunk);
            // LocInfo is a JSON object with company and user details. An empty LocInfo or one
            // missing a key leaves the inventory values as they were.
            Dictionary<string, JToken> jsonContent = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(locInfoString);

            // Owner, user and telephone are also copied to the device controller; the e-mail
            // address and help URL stay in the inventory model only.
            if (LocatorInformationValid(jsonContent))
            {
                I2InventoryDataModel.Owner = jsonContent["CoName"].ToString();
                model.Owner = I2InventoryDataModel.Owner;
                I2InventoryDataModel.User = jsonContent["UsName"].ToString();
                model.User = I2InventoryDataModel.User;
                I2InventoryDataModel.Telephone = jsonContent["CoPhone"].ToString();
                model.Telephone = I2InventoryDataModel.Telephone;
                I2InventoryDataModel.EmailAddress = jsonContent["CoMail"].ToString();
                I2InventoryDataModel.Url = jsonContent["CoHlpURL"].ToString();
            }
        }

        private bool LocatorInformationValid(Dictionary<string, JToken> jsonContent)
        {
            // All five keys must be present; if any one is missing, none of the values is copied.
            return jsonContent != null &&
                   jsonContent.ContainsKey("CoName") &&
                   jsonContent.ContainsKey("UsName") &&
                   jsonContent.ContainsKey("CoPhone") &&
                   jsonContent.ContainsKey("CoMail") &&
                   jsonContent.ContainsKey("CoHlpURL");
        }

        /// <summary>
        /// Polls every 200 ms up to countLimit times, so a limit of 50 gives about 10 s. It returns
        /// on timeout without saying so, and the caller must check the flag afterwards.
        /// </summary>
        private void WaitForSettingsResponse(ref bool settingsResponseFlag, int countLimit)
        {
            int i = 0;
            while (!settingsResponseFlag && i++ < countLimit)
            {
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Blocks the calling thread; it is called only from the pool threads of the two log tasks.
        /// The flag is cleared before the request so that an earlier reply cannot end this wait.
        /// The wait is at most 1000 checks of 10 ms, and a missing reply is not reported.
        /// </summary>
        private void FinalizeLogQuery()
        {
            /// Finalize the log query
            int i = 0;
            logQueryFinalised = false;
            Locator.finalizeLogQuery();
            i = 0;
            while (logQueryFinalised == false && i++ < 1000)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Check to see if firmware files exist.
        /// </summary>
        /// <param name="firmwareBinPath"></param>
        /// <param name="firmwareInfPath"></param>
        /// <param name="dspPath"></param>
        /// <param name="dspInfPath"></param>
        /// <returns></returns>
        private bool CheckFirmwareFilesExist(string firmwareBinPath, string firmwareInfPath, string dspPath, string dspInfPath)
        {
            bool finalResult;
            bool fileResult1 = true;
            bool fileResult2 = true;
            bool fileResult3 = true;
            bool fileResult4 = true;

            // Each file is checked even after an earlier one is missing, so the user sees every
            // missing path in one attempt, one message box each.
            if (!File.Exists(firmwareBinPath))
            {
                MessageBox.Show("Cannot find the supporting file:\n\n" + firmwareBinPath);
                fileResult1 = false;
            }

            if (!File.Exists(firmwareInfPath))
            {
                MessageBox.Show("Cannot find the supporting file:\n\n" + firmwareInfPath);
                fileResult2 = false;
            }

            if (!File.Exists(dspPath))
            {
                MessageBox.Show("Cannot find the supporting file:\n\n" + dspPath);
                fileResult3 = false;
            }

            if (!File.Exists(dspInfPath))
            {
                MessageBox.Show("Cannot find the supporting file:\n\n" + dspInfPath);
                fileResult4 = false;
            }

            finalResult = fileResult1 && fileResult2 && fileResult3 && fileResult4;
            return finalResult;
        }

        /// <summary>
        /// Sets the first setting with the given key to true and stops. A key that is not in the
        /// list is ignored, so only lockouts that UploadShieldSettingsToLocator seeded from the
        /// full field list can be enabled.
        /// </summary>
        private void ChangeSettingToLockout(string settingName, List<Setting> settings)
        {
            for (int i = 0; i < settings.Count; i++)
            {
                if (settings[i].key == settingName)
                {
                    settings[i].value = "true";
                    return;
                }
            }
        }
    }
}
