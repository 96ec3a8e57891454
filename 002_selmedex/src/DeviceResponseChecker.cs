using Selmedex.DataModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;

namespace Selmedex
{
    /// <summary>
    /// Passive class to check for responses from a device connected over USB or BT. 
    /// Will broadcast a DeviceResponseEventArgs if no response received within 10s of activation.
    /// </summary>
    public class DeviceResponseChecker
    {
        /// <summary>
        /// The sender is the checker itself, and the args are a DeviceResponseEventArgs whose
        /// ResponseState is "No Response".
        /// </summary>
        public event EventHandler ConnectionEvent;

        private bool deviceResponseCheckRunning = false;
        private bool terminateDeviceResponseChecking = false;
        private bool deviceResponseReceived = false;

        /// <summary>
        /// Singleton pattern, lazy instantiation
        /// </summary>
        private static readonly Lazy<DeviceResponseChecker> Lazy =
            new Lazy<DeviceResponseChecker>(() => new DeviceResponseChecker());

        public static DeviceResponseChecker Instance
        {
            get { return Lazy.Value; }
        }

        /// <summary>
        /// Private constructor to prevent more than one instance. 
        /// </summary>
        private DeviceResponseChecker()
        {
        }

        /// <summary>
        /// The supplier must be a DeviceController, because PropertyChangedHandler casts the sender
        /// to that type.
        /// </summary>
        public void ConnectPropertyHandler(INotifyPropertyChanged propertySupplier)
        {
            // Removed first, so connecting once per device connection attaches it only once.
            propertySupplier.PropertyChanged -= PropertyChangedHandler;
            propertySupplier.PropertyChanged += PropertyChangedHandler;
        }

        /// <summary>
        /// Start device response checking thread
        /// </summary>
        public void CheckDeviceResponse()
        {
            // Create a counter to check for response over next 10s
            if (!deviceResponseCheckRunning)
            {
                deviceResponseCheckRunning = true;
                deviceResponseReceived = false;
                terminateDeviceResponseChecking = false;

                Task checkTask = Task.Run(() =>
                {

                    int counter = 0;

                    // 100 sleeps of 100 ms give a window of about 10 s. StopResponseChecking ends
                    // the wait within about 100 ms.
                    while (!terminateDeviceResponseChecking && counter < 100)
                    {
                        System.Threading.Thread.Sleep(100);
                        counter++;
                    }

                    // If a termination request has not been received then inform listeners
                    // that there has been no response from the device.

                    if (!terminateDeviceResponseChecking && !deviceResponseReceived)
                    {
                        DeviceResponseEventArgs responseArgs = new DeviceResponseEventArgs
                        {
                            ResponseState = "No Response"
                        };
                        ConnectionEvent?.Invoke(this, responseArgs);
                        // This blocks the background task until the user dismisses it. The task is
                        // not on the UI thread, so the box has no owner window.
                        MessageBox.Show("No Response from device");
                    }

                    deviceResponseReceived = false;
                    deviceResponseCheckRunning = false;
                    terminateDeviceResponseChecking = false;
                });
            }
        }

        public void StopResponseChecking()
        {
            terminateDeviceResponseChecking = true;
        }

        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;

            switch (propertyName)
            {
                case "SelectedDevice":
                    bool foundDevice = false;

                    // A device counts as responding only if it has a non-empty serial number.
                    // Selecting a device without one clears any earlier response.
                    if ((sender as DeviceController).SelectedDevice != null)
                    {
                        string serialNumber = (sender as DeviceController).SelectedDevice.SerialNumber;
                        if (serialNumber != null && serialNumber != string.Empty)
                        {
                            foundDevice = true;
                        }
                    }

                    // When the newly connected device has responded, the SelectedDevice will 
                    // have a value.
                    deviceResponseReceived = foundDevice;
                    break;

                default:
                    break;
            }
        }
    }
}
