using System;
using System.Collections.Generic;
using CalbeRel.LocatorUtils;

namespace CalbeRel.LocatorCommunications
{
    /// <summary>
    /// One discovered device. The name is as reported at discovery, and the address is what connect
    /// and unpair use.
    /// </summary>
    public class BluetoothLocatorIdentity
    {
        public string name { set; get; }
        public string address { set; get; }
    }

    /// <summary>
    /// Owns one library client, so only one locator link is active per instance.
    /// </summary>
    public class BluetoothLocatorManager : ICommsChannel
    {
        public delegate void NotifyConnectEventHandler();
        public delegate void NotifyDisconnectEventHandler();
        public delegate void NotifyDataReceivedEventHandler(byte[] data);

        /// <summary>
        /// Callback notify of bluetooth-discovery search complete
        /// </summary>
        public event EventHandler NotifyDiscoveryComplete;

        /// <summary>
        /// Callback notify when locator data is received
        /// </summary>
        public event NotifyDataReceivedEventHandler NotifyDataReceived;

        /// <summary>
        /// Callback notify of locator connection loss
        /// </summary>
        public event NotifyDisconnectEventHandler NotifyDisconnect;

        /// <summary>
        /// Callback notify of locator connection
        /// </summary>       
        public event NotifyConnectEventHandler NotifyConnect;

        /// <summary>
        /// Filled only by discovery completion, and read for name-to-address lookups.
        /// </summary>
        public List<BluetoothLocatorIdentity> locatorList = new List<BluetoothLocatorIdentity>();

        private wcl.wclAPI wclAPI;
        private wcl.wclBluetoothDiscovery wclBluetoothDiscovery;
        private wcl.wclClient wclClient;
        private wcl.wclAuthenticator wclAuthenticator;

        

        protected const int RECEIVE_BUFFER_SIZE = 200000;
        protected byte[] receiveBuffer = new byte[RECEIVE_BUFFER_SIZE];
        protected int receiveInputPointer = 0;
        protected System.Threading.Mutex receiveBufferMutex = new System.Threading.Mutex();


        //  Constructor
        public BluetoothLocatorManager()
        {
            wclAPI = new wcl.wclAPI();
            wclBluetoothDiscovery = new wcl.wclBluetoothDiscovery();
            wclClient = new wcl.wclClient();
            wclAuthenticator = new wcl.wclAuthenticator();

            // dynamic event handlers (not auto generated, but dynamically instead)
            wclBluetoothDiscovery.OnDiscoveryStarted += new wcl.wclBluetoothDiscoveryStartedEventHandler(wclBluetoothDiscovery_OnDiscoveryStarted);
            wclBluetoothDiscovery.OnDiscoveryComplete += new wcl.wclBluetoothDiscoveryCompleteEventHandler(wclBluetoothDiscovery_OnDiscoveryComplete);
            wclClient.OnDisconnect += new EventHandler(wclClient_OnDisconnect);
            wclClient.OnData += new wcl.wclDataEventHandler(wclClient_OnData);
            wclClient.OnConnect += new wcl.wclConnectEventHandler(wclClient_OnConnect);
            
            //  Load the Bluetooth interface
            wclAPI.Load();
        }


        //  Destructor
        ~BluetoothLocatorManager()
        {
            // This runs on the finalizer thread, so the client and API objects may be disconnected
            // and unloaded from there.
            UnloadBluetooth();

            try
            {
                UnloadBluetooth();
            }
            catch
            {
                //  Do nothing here
            }
        }


        //  Load the bluetooth adapter
        public void LoadBluetooth()
        {
            // Load is also called by the constructor. Here any exception is swallowed, while in
            // the constructor it would propagate.
            try
            {
                //  Check if the bluetooth adapter is working
                wclAPI.Load();
            }
            catch
            {
                //  Do nothing here
            }
        }


        //  Unload the bluetooth adapter
        public void UnloadBluetooth()
        {
            // Exceptions are swallowed, so a failed disconnect or unload leaves the caller
            // uninformed.
            try
            {
                //  I guess it's safe to assume the wcl disconnects gracefully
                wclClient.Disconnect();

                //  Unload the bluetoth stack
                wclAPI.Unload();
            }
            catch
            {
                //  Do nothing here
            }
        }


        //  Begin a search for locators.  Stop after the time in SearchSeconds has elapsed  unless
        //  the search is stopped earlier.
        //
        public void SearchForLocators(Byte searchSeconds)
        {
            int Result;
            wcl.wclBluetoothRadio Radio;
            
            Radio = GetSelectedRadio();

            // With no radio present the call returns quietly and no discovery-complete event will
            // follow.
            if (Radio == null)
                return;

            Result = wclBluetoothDiscovery.Discovery(Radio, searchSeconds);

            // WCL_E_DISCOVERY_ACTIVE is the one code not shown. Every other code, including
            // success, goes through wclShowError.
            if (Result != wcl.wclErrors.WCL_E_DISCOVERY_ACTIVE)
            {
                wcl.wclErrors.wclShowError(Result);
            }
        }

        public void SearchForLocators()
        {
            int Result;
            wcl.wclBluetoothRadio Radio;

            Radio = GetSelectedRadio();

            if (Radio == null)
                return;

            Result = wclBluetoothDiscovery.Discovery(Radio);

            if (Result != wcl.wclErrors.WCL_E_DISCOVERY_ACTIVE)
            {
                wcl.wclErrors.wclShowError(Result);
            }
        }


        // try to connect to a specific locator, by name (DD-xxxx)
        public bool ConnectToLocatorByName(string locatorName)
        {
            string locatorAddress = GetBluetoothAddress(locatorName);
            bool success = ConnectToLocatorByAddress(locatorAddress);
            return (success);
        }


        // try to connect to a specific locator, by address (1A:b2:0c:d3:7c:03)
        public bool ConnectToLocatorByAddress( string locatorAddress)
        {
            int Result;
            bool success = false;
            wcl.wclBluetoothRadio Radio;
            
            Radio = GetSelectedRadio();

            if (Radio != null)
            {
                // Any existing link is dropped before the client parameters are changed, so that
                // Connect starts fresh.
                wclClient.Disconnect();
                
                try
                {
                    wclClient.BluetoothParams.Address = locatorAddress;
                    wclClient.BluetoothParams.Radio = Radio;
                    wclClient.BluetoothParams.Service = wcl.wclUUIDs.SerialPortServiceClass_UUID;
                    // The client read buffer matches RECEIVE_BUFFER_SIZE, so one delivered block
                    // stays within what the local buffer can take from offset zero.
                    wclClient.Buffers.ReadBuffer = RECEIVE_BUFFER_SIZE;
                    wclClient.Transport = wcl.wclTransport.wclTransportBluetooth;

                    // Pairing runs before every connect attempt. Its result and any exception are
                    // ignored, so Connect is tried even if pairing fails.
                    PairDevice(locatorAddress);
                    
                    // Only WCL_E_SUCCESS counts as connected. Any other code is shown to the user
                    // and reported as false.
                    Result = wclClient.Connect();
                    if (Result == wcl.wclErrors.WCL_E_SUCCESS)
                    {
                        success = true;
                    }
                    else
                    {
                        wcl.wclErrors.wclShowError(Result);
                        success = false;
                    }


                }
                catch (System.Exception)
                {
                    success = false;
                }
            }

            return (success);
        }


        //  Disconnect from the locator softly if WCL doesn't respond
        public void DisconnectFromLocator()
        {
            try
            {
                wclClient.Disconnect();
            }
            catch
            {
                //  Do nothing here
            }
        }

        public bool UnpairLocatorByName(string locatorName)
        {
            bool success;
            // An empty name is rejected early. A name not in locatorList still reaches
            // UnpairDevice with an empty address.
            if (locatorName == String.Empty) return (false);

            string bluetoothAddress = GetBluetoothAddress(locatorName);
            success = UnpairDevice(bluetoothAddress);
            return (success);
        }


        // write a buffer out to the serial port
        public bool writeToChannel(byte[] data)
        {
            bool success = false;

            try
            {
                // Exceptions are swallowed and reported as false. A null data argument also ends
                // up as false, because of data.Length.
                wclClient.Write(data, (uint)(data.Length));
                success = true;
            }
            catch
            {
                //  Do nothing here - let it fail silently
            }

            return (success);
        }


        //  Read a buffer from the serial port
        public bool readFromChannel( out byte[] data)
        {
            bool success = false;

            //  Create a new data array large enough for the data accumulated
            data = new byte[receiveInputPointer];

            try
            {
                Buffer.BlockCopy((Array)receiveBuffer, 0, (Array)data, 0, receiveInputPointer);

                //  Set up for the next block
                receiveInputPointer = 0;

                success = true;
            }
            catch
            {
                //  Do nothing here - let it fail silently
            }

            return (success);
        }
        


        //----------------------------------------------------------------------
        //  WCL BLUETOOTH EVENTS  - DISCOVERY PROCESS
        //----------------------------------------------------------------------

        private void wclBluetoothDiscovery_OnDiscoveryStarted(object sender,wcl.wclBluetoothDiscoveryStartedEventArgs e)
        {
        }


        // this is where the output occurs..extracts the list of found locators and sends it
        // via a delegate event to the main form listbox
        private void wclBluetoothDiscovery_OnDiscoveryComplete(object sender,wcl.wclBluetoothDiscoveryCompleteEventArgs e)
        {
            uint Index;
            wcl.wclBluetoothDevice Device;
            string DeviceName = String.Empty;

            if (e.Devices != null)
            {
                // The list is only replaced when the library reports a device collection. A null
                // collection leaves the earlier results in place, yet subscribers are still
                // notified.
                locatorList.Clear();
                for (Index = 0; Index < e.Devices.Count; Index++)
                {
                    BluetoothLocatorIdentity bli = new BluetoothLocatorIdentity();
                    
                    Device = e.Devices[Index];
                    // DeviceName is shared across iterations, so a device whose name lookup does
                    // not set it would keep the previous device's name.
                    Device.GetName(e.Radio, ref DeviceName);

                    bli.name = DeviceName;
                    bli.address = Device.Address;

                    // Names of two or more characters starting with "DD" in any case are kept. The
                    // length check stops Substring from throwing on shorter names.
                    if (DeviceName.Length > 1 && 
                       (   DeviceName.Substring(0,2).ToUpper()=="DD"))
                    {
                        locatorList.Add(bli);
                    }

                    // Names of seven or more characters starting with "ISERIES" in any case are
                    // kept as well. A name can't satisfy both prefixes, so no device is added
                    // twice here.
                    if (DeviceName.Length > 6 && 
                        (DeviceName.Substring(0, 7).ToUpper() == "ISERIES"))
                    {
                        locatorList.Add(bli);
                    }
                }
            }

            if( NotifyDiscoveryComplete != null) NotifyDiscoveryComplete(this, new EventArgs() );
        }


        // Fired when the client application is connected to the server.
        //        sender: Object - Object that fires the event
        //        e: wclConnectEventArgs - Object that contains the event data
        //---------------------------------------------------------------------
        private void wclClient_OnConnect(object sender, wcl.wclConnectEventArgs e)
        {
            if (NotifyConnect != null) NotifyConnect();
        }


        // Fired when the client application is disconnected from the server.
        //        sender: Object - Object that fires the event
        //        e: EventArgs - Object that contains the event data
        //---------------------------------------------------------------------
        private void wclClient_OnDisconnect(object sender, EventArgs e)
        {
            if (NotifyDisconnect != null) NotifyDisconnect();
        }

        // Fired when the client application receives a data from the server.
        //        sender: Object - Object that fires the event
        //        e: wclDataEventArgs - Object that contains the event data         
        //---------------------------------------------------------------------
        private void wclClient_OnData(object sender, wcl.wclDataEventArgs e)
        {
            // if the receive buffer is near full, then just scroll it back to the start
            if (receiveInputPointer + e.Data.Length >= RECEIVE_BUFFER_SIZE)
            {
                // A block that would reach or pass the buffer end restarts at offset zero, so
                // bytes not yet taken by readFromChannel are overwritten. With 199,990 bytes held
                // and a 20-byte block, 199,990 + 20 = 200,010 >= 200,000, so the block lands at 0
                // and the pointer ends at 20.
                receiveInputPointer = 0;
            }
            // A single block of 200,000 bytes or more still makes this copy throw, because it
            // cannot fit even from offset zero.
            Buffer.BlockCopy(e.Data, 0, receiveBuffer, receiveInputPointer, e.Data.Length);

            // The pointer always marks the end of buffered data, which is the count
            // readFromChannel hands out next.
            receiveInputPointer += e.Data.Length;
            // Each subscriber gets the same block that was just buffered, so the data is seen both
            // through this event and through the next readFromChannel.
            if (NotifyDataReceived != null) { NotifyDataReceived(e.Data); }

            if (DataOutputEventHandler != null)
            {
                // This delegate is a plain public field rather than an event, so any holder can
                // replace or clear it. It receives the same block as NotifyDataReceived.
                DataOutputEventHandler(e.Data);
            }
        }

        private void Device_OnPINRequest(object sender, wcl.wclBluetoothDevicePINRequestEventArgs e)
        {
            e.PIN = "12345";
        }


        //  Pair a device in the indicated address to the selected radio
        //  
        private void PairDevice(string devAddress)
        {
            int result;
            
            try
            {
                wcl.wclBluetoothRadio Radio = GetSelectedRadio();
                wcl.wclBluetoothDevice Device = new wcl.wclBluetoothDevice();
                Device.Address = devAddress;
                // The handler answers the PIN request with a fixed value for every device being
                // paired.
                Device.OnPINRequest += Device_OnPINRequest;

                result = Device.Pair(Radio);
            }
            catch (Exception)
            {
            }
        }

        // unpair the indicated device
        private bool UnpairDevice(string devAddress)
        {
            int result;

            try
            {
                wcl.wclBluetoothRadio Radio = GetSelectedRadio();
                wcl.wclBluetoothDevice Device = new wcl.wclBluetoothDevice();
                Device.Address = devAddress;
              

                // Any result other than WCL_E_SUCCESS, or any exception, is reported as false.
                result = Device.Unpair(Radio);

                if (result != wcl.wclErrors.WCL_E_SUCCESS)
                {
                    return (false);
                }
            }
            catch (Exception)
            {
                return (false);
            }

            return (true);
        }

        


        // get the bluetooth radio object that the PC is using--presumably there's
        // only one
        private wcl.wclBluetoothRadio GetSelectedRadio()
        {
            wcl.wclBluetoothRadio RadioRef;
            wcl.wclBluetoothRadios Radios = new wcl.wclBluetoothRadios();
            RadioRef = null;

            // just check for any radios...don't know/care about paired
            if (wclBluetoothDiscovery.EnumRadios(Radios) == wcl.wclErrors.WCL_E_SUCCESS && Radios.Count != 0)
            {
                RadioRef = new wcl.wclBluetoothRadio();
                // Assign fills a separate radio object from the enumerated entry.
                RadioRef.Assign(Radios[0]);
            }

            return (RadioRef);
        }


        // look up the address that matches the name...locatorList is populated
        // when a discovery event occurs..searchForLocators() must be called
        // to get this initialized
        private string GetBluetoothAddress(string name)
        {
            // Matching is exact and case-sensitive, and the first entry with that name wins. The
            // list is only filled by a finished discovery.
            foreach (BluetoothLocatorIdentity bli in locatorList)
            {
                if (name == bli.name)
                {
                    return (bli.address);
                }
            }

            // An empty string stands for "not found". Callers pass it on to connect or unpair
            // without checking it first.
            return ("");
        }







        public delegate void DataOutputDelegate(byte[] data);

        // ==========================
        // This routine is an output callback method for the DataLogger---it sends the outputstream back
        // out over bluetooth. 
        // ==========================
        public void dataInputCallback(byte[] data)
        {
            try
            {
                // Logger output is written as is, and failures are dropped without any report to
                // the logger.
                wclClient.Write(data, (uint)data.Length);
            }
            catch
            {
                //  Do nothing on error here simply discard output
            }
        }


        public DataOutputDelegate DataOutputEventHandler;





    }
}
