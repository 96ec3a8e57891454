/*
 * Partial data model for a T2 transmitter reached over a serial port. It holds the transmitter
 * library objects, upgrade status and the device details read back, and raises PropertyChanged for
 * the bindable ones. The DeviceController passed to the constructor receives device details and
 * firmware progress. Its DisconnectDevice is called when the USB or response checker reports a
 * lost device. DownloadFirmwareT2 reads a hex file, reopens the port at 38400 baud, reboots the
 * PIC and transfers the image. Feedback handlers turn boot loader and transmitter events into
 * progress text, message boxes and UpgradeStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Selmedex.DataModels
{
    using CalbeRel.Transmitters;
    using global::Transmitters.Interface;

    public partial class T2DataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Controller that owns the selected device and connection type. This model writes device
        /// details and firmware progress into it.
        /// </summary>
        private DeviceController dataModel;

        private string currentFirmwareVersion;
        /// <summary>
        /// Held so DisconnectDA and ConnectionEvent can stop checking. Both fields point at shared
        /// Instance objects set by the Setup methods.
        /// </summary>
        private USBConnectionChecker connectionChecker;
        private DeviceResponseChecker responseChecker;

        public T2DataModel(DeviceController m)
        {
            this.dataModel = m;
        }

        #region Transmitters Library Variables 
        
        /// <summary>
        /// Boot loader that DownloadFirmwareT2 uses to send the hex image after the PIC reboots.
        /// </summary>
        PicAn1310 bootLoader = new PicAn1310();

        IT2Transmitter t2 = new CalbeRel.Transmitters.T2Transmitter(true);
        /// <summary>
        /// DisconnectTransmitter sets this channel to null, and SelfTestT2 checks for null before
        /// using it.
        /// </summary>
        SerialPortChannel transmitterSerial = new CalbeRel.Transmitters.SerialPortChannel();

        /// <summary>
        /// Set to true once an enquiry reply has been parsed and its values copied to the device.
        /// </summary>
        bool enquiryResponseReceived = false;
        /// <summary>
        /// Holds the latest GetSettings reply. Each reply replaces the list instead of adding to
        /// it.
        /// </summary>
        List<Setting> settingsChunk = new List<Setting>();
        /// <summary>
        /// Holds the latest Enquiry reply, and stays null until one arrives.
        /// </summary>
        List<Setting> enquiryList = null;

        string upgradeStatus = String.Empty;

        public IT2Transmitter T2
        {
            get { return t2; }
            set { t2 = value; }
        }

        public SerialPortChannel TransmitterSerial
        {
            get { return transmitterSerial; }
            set { transmitterSerial = value; }
        }

        public bool EnquiryResponseReceived
        {
            get { return enquiryResponseReceived; }
            set { enquiryResponseReceived = value; }
        }

        public string UpgradeStatus
        {
            get { return upgradeStatus; }
            set
            {
                upgradeStatus = value;
                this.OnPropertyChanged("UpgradeStatus");
            }
        }
        string availableFirmwareVersion = String.Empty;

        public string AvailableFirmwareVersion
        {
            get { return availableFirmwareVersion; }

            set
            {
                availableFirmwareVersion = value;
                this.OnPropertyChanged("AvailableFirmwareVersion");
            }
        }

        public string CurrentFirmwareVersion
        {
            get { return currentFirmwareVersion; }
            set
            {
                currentFirmwareVersion = value;
                this.OnPropertyChanged("CurrentFirmwareVersion");
            }
        }

        string model = String.Empty;

        public string Model
        {
            get { return model; }
            set
            {
                model = value;
                this.OnPropertyChanged("Model");
            }
        }

        string serialNumber = String.Empty;

        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                serialNumber = value;
                this.OnPropertyChanged("SerialNumber");
            }
        }

        #endregion

        #region Self-Test Variables

        public bool Test01Result { get; set; }
        public bool Test02Result { get; set; }
        public bool Test03Result { get; set; }
        public bool Test04Result { get; set; }

        #endregion

        public int DownloadProgress { get; set; }
        public int VerifyProgress { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void DisconnectTransmitter()
        {
            // Handlers are cleared before the port closes so no callbacks arrive during teardown.
            T2.ResetEventHandlers();
            if (TransmitterSerial != null)
            {
                TransmitterSerial.DataOutputEventHandler = null;
            }

            // If the channel is already null, reading IsOpen throws and the empty catch absorbs
            // it, so calling this twice is harmless. The channel is nulled only when closing
            // doesn't throw.
            try
            {
                if (TransmitterSerial.IsOpen)
                    TransmitterSerial.Close();

                TransmitterSerial = null;
            }
            catch
            { }
        }

        public void DisconnectDA()
        {
            // Checkers and the port are handled only for USB devices. For every connection type
            // the controller's device properties, selected device and connection type are then
            // cleared. SelectedDevice must be non-null on entry.
            if (this.dataModel.SelectedDevice.ConnType == AccessibleDevice.ConnectionType.USB)
            {
                if (this.connectionChecker != null)
                {
                    this.connectionChecker.StopConnectionChecking();
                    // Nulled after stopping so ConnectionEvent's null tests skip a checker that
                    // has already stopped.
                    this.connectionChecker = null;
                }

                if (this.responseChecker != null)
                {
                    this.responseChecker.StopResponseChecking();
                    this.responseChecker = null;
                }

                try
                {
                    if (this.TransmitterSerial.IsOpen)
                        this.TransmitterSerial.Close();
                }
                catch
                { }
            }

            dataModel.ClearDeviceProperties();
            dataModel.SelectedDevice = null;
            this.dataModel.ConnectionType = Enumerations.ConnectionType.None;
        }

        /// <summary>
        /// Progress updates the progress text, e.g. "Writing 40%". Error resets the bar to 0, and
        /// messages containing "2760" are not shown to the user.
        /// </summary>
        public void T2BootLoaderEvent(Feedback evt)
        {
            if (evt.type == Feedback.Type.Progress)
            {

                // The bar gets the same percentage that is appended to the text.
                dataModel.SetFirmwareProgress(evt.message + " " + evt.progressPercent.ToString() + "%", evt.progressPercent);
            }
            else if (evt.type == Feedback.Type.Error)
            {
                dataModel.SetFirmwareProgress("Progress", 0);

                if (!evt.message.Contains("2760"))
                {
                    System.Windows.MessageBox.Show(evt.message);
                }
            }
            else if (evt.type == Feedback.Type.Control)
            {
                // firmware download has completed
                if (evt.message == "UPGRADE_COMPLETE")
                {
                    this.UpgradeStatus = "Complete";
                }
            }
        }

        #region Public methods

        public void SelfTestT2()
        {
            // Needs an open channel. Otherwise it tells the user and returns without touching the
            // transmitter.
            if (TransmitterSerial == null || TransmitterSerial.IsOpen == false)
            {
                System.Windows.MessageBox.Show("Transmitter port not open.  Select a product and connect in the Product pane on the left.");
                return;
            }

            // Reboots with false before the self-test, whereas DownloadFirmwareT2 passes true
            // before its transfer. Results come back as a SelfTest response.
            PicAn1310.rebootPic(TransmitterSerial, false);
            this.T2.performSelfTest();
        }

        /// <summary>
        /// Polls every 200 ms until the flag is true or countLimit polls have passed, so the
        /// longest wait is countLimit times 200 ms: 25 gives 25 sleeps, or 5 seconds. A limit of
        /// zero or less returns at once. The flag is read through the reference on each loop, so it
        /// blocks the calling thread.
        /// </summary>
        public void WaitForSettingsResponse(ref bool settingsResponseFlag, int countLimit)
        {
            int count = 0;
            while (!settingsResponseFlag && count++ < countLimit)
            {
                Thread.Sleep(200);
            }
        }

        #endregion

        public bool DownloadFirmwareT2(string portSetting, string firmwarePath)
        {
            // Cleared first so a Complete status left by an earlier upgrade doesn't show for this
            // one.
            UpgradeStatus = String.Empty;
            HexFile currentFirmware = new HexFile();
            bool fileRead = currentFirmware.readFile(firmwarePath);
            bool ok = false;

            // Returns true only when the file was read and the port reopened. The result of
            // transferFirmware doesn't affect the return value, and completion is reported later
            // through feedback.
            if (fileRead)
            {
                this.DisconnectTransmitter();
                // Fixed line settings are appended to the port name. For example, COM3 becomes
                // COM3,38400,n,8,1.
                ok = this.ConnectToTransmitter(portSetting + ",38400,n,8,1", true);
                
                if (ok)
                {
                    // The boot loader transfer follows the reboot with true on the newly opened
                    // channel.
                    PicAn1310.rebootPic(this.transmitterSerial, true);
                    bootLoader.transferFirmware(currentFirmware, false);
                }
            }

            return ok;
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null && PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void FindUsbDevices(ref List<AccessibleDevice> accessibleDeviceList, List<string> ports, ref int id)
        {          
            // Adds one USB DA device per port name, with an empty serial number, and numbers the
            // Ids from the shared counter. Starting at id 3 with COM4 and COM5 gives USB3 and USB4
            // and leaves id at 5. A null list adds nothing and leaves id unchanged.
            if (ports != null)
            {
                foreach (string port in ports)
                {
                    AccessibleDevice accessibleDevice = new AccessibleDevice()
                    {
                        DevType = AccessibleDevice.DeviceType.DA,
                        ConnType = AccessibleDevice.ConnectionType.USB,
                        SerialNumber = string.Empty,
                        SerialPort = port,
                        Id = "USB" + id++.ToString()
                    };

                    accessibleDeviceList.Add(accessibleDevice);
                }
            }
        }

        public void ConnectionEvent(object sender, EventArgs e)
        {
            // When either checker reports a loss, the device is disconnected through the
            // controller and the other checker is stopped. States are matched by the exact strings
            // Disconnected and No Response, and any other state or event type is ignored.
            if (e is USBConnectionEventArgs)
            {
                USBConnectionEventArgs usb = e as USBConnectionEventArgs;
                if (usb.ConnectionState == "Disconnected")
                {
                    this.dataModel.DisconnectDevice();

                    if (this.responseChecker != null)
                    {
                        this.responseChecker.StopResponseChecking();
                    }
                }
            }
            else if (e is DeviceResponseEventArgs)
            {
                DeviceResponseEventArgs dev = e as DeviceResponseEventArgs;
                if (dev.ResponseState == "No Response")
                {
                    this.dataModel.DisconnectDevice();

                    if (this.connectionChecker != null)
                    {
                        this.connectionChecker.StopConnectionChecking();
                    }
                }
            }
        }

        /// <summary>
        /// Instance is shared. SetDevice drops the handlers of earlier setups.
        /// </summary>
        internal void SetupConnectionChecker()
        {
            this.connectionChecker = USBConnectionChecker.Instance;
            this.connectionChecker.SetDevice(this.dataModel.SelectedDevice);
            this.connectionChecker.ConnectionEvent += this.ConnectionEvent;
            // Checking starts only after the handler is attached, so a disconnect reported at once
            // is still seen.
            this.connectionChecker.StartCheckingConnection();
        }

        /// <summary>
        /// Instance is shared, so the handler is removed before it is added again. The checker
        /// reads device properties from dataModel.
        /// </summary>
        internal void SetupResponseChecker()
        {
            this.responseChecker = DeviceResponseChecker.Instance;
            this.responseChecker.ConnectPropertyHandler(dataModel);
            this.responseChecker.ConnectionEvent -= this.ConnectionEvent;
            this.responseChecker.ConnectionEvent += this.ConnectionEvent;
            // Started last, once the controller and handler are in place.
            this.responseChecker.CheckDeviceResponse();
        }

        # region T2 Interface events
        void TransmitterCommandResponseEvent(T2MessageResponse response)
        {
            // Dispatch uses both message type and payload kind, so a known type with a different
            // payload kind is ignored.
            if (response.msgType == MessageTracker.MessageType.Enquiry &&
                response.dataType == T2MessageResponse.Type.keyValueList)
            {
                enquiryList = (List<Setting>)response.data;

                foreach (Setting setting in enquiryList)
                {
                    // Each known key updates both this model and the controller's selected device,
                    // which must be non-null. Unknown keys are skipped.
                    switch (setting.key)
                    {
                        case "FwVer":
                            this.CurrentFirmwareVersion = setting.value;
                            this.dataModel.SelectedDevice.SoftwareVersion = this.CurrentFirmwareVersion;
                            break;

                        case "Model":
                            this.Model = setting.value;
                            this.dataModel.SelectedDevice.Model = this.Model;
                            break;

                        case "Serial":
                            this.SerialNumber = setting.value;
                            this.dataModel.SelectedDevice.SerialNumber = this.SerialNumber;
                            break;
                    }
                }

                // Set only after every setting is applied, so code waiting on this flag sees
                // complete device details.
                this.EnquiryResponseReceived = true;
                this.dataModel.OnPropertyChanged("SelectedDevice");
            }
            else if (response.msgType == MessageTracker.MessageType.GetSettings &&
                response.dataType == T2MessageResponse.Type.keyValueList)
            {
                settingsChunk = (List<Setting>)response.data;
            }
            else if (response.msgType == MessageTracker.MessageType.SetSettings &&
                response.dataType == T2MessageResponse.Type.keyValueList)
            {
                //do nothing
            }
            else if (response.msgType == MessageTracker.MessageType.GetUserInfo &&
                response.dataType == T2MessageResponse.Type.text)
            {
                string result = (string)response.data;
            }
            else if (response.msgType == MessageTracker.MessageType.SelfTest &&
                response.dataType == T2MessageResponse.Type.keyValueList)
            {
                List<Setting> testSettings = (List<Setting>)response.data;
                string message = "Self-Test results:\n\n";
                string logMessage = "Transmitter self-test complete. ";

                foreach (Setting setting in testSettings)
                {
                    // Only the exact value "1" counts as PASS, and anything else, including empty,
                    // is FAIL. For example, a key with value 1 adds the line key: PASS.
                    string valString = (setting.value == "1") ? "PASS" : "FAIL";

                    message += setting.key + ": " + valString + "\n";
                    logMessage += setting.key + ":" + valString + ".  ";
                }

                // The box title is the message type's name.
                System.Windows.MessageBox.Show(message, response.msgType.ToString());
            }
        }

        /// <summary>
        /// Only Control "COMMIT_OK" marks completion. Every non-Control feedback is shown in a
        /// message box.
        /// </summary>
        void TransmitterEvent(Feedback evt)
        {
            if (evt.type == Feedback.Type.Control)
            {
                // firmware download has completed
                if (evt.message == "COMMIT_OK")
                {
                    this.UpgradeStatus = "Complete";
                }
            }
            else
            {
                // Progress, error and any other non-control feedback is shown as a blocking
                // message box.
                System.Windows.MessageBox.Show(evt.message);
            }
        }
        #endregion
    }
}
