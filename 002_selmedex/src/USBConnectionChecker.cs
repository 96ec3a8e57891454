using Selmedex.DataModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;
using System.Management;

namespace Selmedex
{
    /// <summary>
    /// Checks for active device connection via USB, raises a UsbConnection event when connection check has stopped
    /// </summary>
    public class USBConnectionChecker
    {
        /// <summary>
        /// This list is cleared by every SetDevice call, so subscribers must attach after
        /// SetDevice.
        /// </summary>
        public event EventHandler ConnectionEvent;

        private ComPortFinder portFinder;
        private AccessibleDevice connectedDevice;
        private bool terminateConnectionChecking = false;
        private bool connectionCheckingRunning = false;
        private volatile int checkingGeneration = 0;

        /// <summary>
        /// Singleton pattern, lazy instantiation
        /// </summary>
        private static readonly Lazy<USBConnectionChecker> Lazy =
            new Lazy<USBConnectionChecker>(() => new USBConnectionChecker());

        public static USBConnectionChecker Instance
        {
            get { return Lazy.Value; }
        }

        /// <summary>
        /// Private constructor to prevent more than one instance. 
        /// </summary>
        private USBConnectionChecker()
        {
        }

        /// <summary>
        /// This must be called before StartCheckingConnection. Otherwise the task dereferences a
        /// null portFinder and a null connectedDevice.
        /// </summary>
        public void SetDevice(AccessibleDevice device)
        {
            portFinder = new ComPortFinder();
            connectedDevice = device;
            ConnectionEvent = null;
        }
        /// <summary>
        /// Creates a task to check for device existing in device list. If device is not found uses raises a 
        /// USBConnectionEvent with state "Disconnected"
        /// </summary>
        public void StartCheckingConnection()
        {
            // Check connection until the device is lost or checking is stopped
            if (!connectionCheckingRunning)
            {
                connectionCheckingRunning = true;
                terminateConnectionChecking = false;
                int generation = ++checkingGeneration;

                Task checkTask = Task.Run(() =>
                {
                    // Waits 1 s before the first scan, which gives the newly opened device time to
                    // appear in the registry.
                    System.Threading.Thread.Sleep(1000);

                    bool deviceExists = true;

                    // The loop ends after reporting one disconnection, so it raises at most one
                    // event per start.
                    while (deviceExists && !terminateConnectionChecking && generation == checkingGeneration)
                    {
                        List<string> devicePorts = null;

                        // find ports for DD locators
                        List<string> standardDriverNames = new List<string> { "DD Locator", "iCat Virtual" };
                        devicePorts = portFinder.GetPortsFromRegistry(standardDriverNames);

                        List<string> alvetraTransmitterPortNames = portFinder.GetPortsFromRegistry("Alrinor Transmitter");

                        // Construct new list of ports to search for selected port
                        List<AccessibleDevice> currentDevices = new List<AccessibleDevice>();
                        int tempId = 0;
                        AddPortsToList(devicePorts, currentDevices, AccessibleDevice.DeviceType.DD, ref tempId);
                        AddPortsToList(alvetraTransmitterPortNames, currentDevices, AccessibleDevice.DeviceType.DA, ref tempId);

                        
                        // The device is matched by port name only. Any locator or transmitter now
                        // on the same COM port counts as still connected.
                        deviceExists = false;

                        foreach(AccessibleDevice device in currentDevices)
                        {
                            if(device.SerialPort == this.connectedDevice.SerialPort)
                            {
                                deviceExists = true;
                                break;
                            }
                        }

                        // If the device was not found, raise a disconnected event.
                        if (!deviceExists && !terminateConnectionChecking && generation == checkingGeneration)
                        {
                            USBConnectionEventArgs connectionArgs = new USBConnectionEventArgs
                            {
                                ConnectionState = "Disconnected"
                            };

                            ConnectionEvent?.Invoke(this, connectionArgs);
                            MessageBox.Show(String.Format("Lost Connection to {0}", connectedDevice.SerialPort));
                        }

                        // Waits 400 ms between scans, so a lost port is noticed within about 0.4 s
                        // plus the scan time.
                        System.Threading.Thread.Sleep(400);
                    }

                    // Reset for the next thread
                    if (generation == checkingGeneration)
                    {
                        terminateConnectionChecking = false;
                        connectionCheckingRunning = false;
                    }
                });
            }
        }

        /// <summary>
        /// The running flag is cleared at once, so a Start call made before the old task notices
        /// termination launches a new loop. The old loop then ends without reporting.
        /// </summary>
        public void StopConnectionChecking()
        {
            terminateConnectionChecking = true;
            connectionCheckingRunning = false;
        }

        /// <summary>
        /// Numbering continues through the ref counter across calls. A null port list adds nothing.
        /// </summary>
        private static int AddPortsToList(List<string> ports, List<AccessibleDevice> devices, AccessibleDevice.DeviceType type, ref int id)
        {
            if (ports != null)
            {
                foreach (string port in ports)
                {
                    AccessibleDevice device = new AccessibleDevice
                    {
                        DevType = type,
                        ConnType = AccessibleDevice.ConnectionType.USB,
                        SerialNumber = string.Empty,
                        SerialPort = port,
                        Id = "USB" + id++
                    };

                    devices.Add(device);
                }
            }

            return id;
        }

    }
}
