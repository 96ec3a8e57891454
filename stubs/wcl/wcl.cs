// Stand-in for the commercial "wcl" Bluetooth library, which is not served here. It holds only the members
// that BluetoothLocatorManager calls. There is one radio; discovery finds the stand-in devices put into
// wclStandIn.Devices (e.g. the stand-in I-series locator of stubs/IseriesLocator); pairing and connecting
// succeed; Write hands the bytes to the connected device and its replies come back through OnData on the
// writing thread, which is the thread that reads the channel. What a device sends unasked (e.g. the
// I-series continuous strings) is collected every few milliseconds through the SynchronizationContext that
// was current at Connect (the program's UI thread, which also pumps the channel), so OnData never races
// the reader; with no context there, it comes on a pool thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace wcl
{
    /// <summary>A device that the stand-in radio can find and talk to.</summary>
    public interface IwclStandInDevice
    {
        string Name { get; }
        string Address { get; }
        /// <summary>Takes the bytes written to the device and returns what it sends back (may be empty).</summary>
        byte[] Receive(byte[] data);
        /// <summary>Returns what the device sends unasked by now (may be empty).</summary>
        byte[] Transmit();
    }

    public static class wclStandIn
    {
        public static readonly List<IwclStandInDevice> Devices = new List<IwclStandInDevice>();
        public static readonly List<string> Paired = new List<string>();

        internal static IwclStandInDevice Find(string address)
        {
            lock (Devices) return Devices.Find(d => d.Address == address);
        }
    }

    public static class wclErrors
    {
        public const int WCL_E_SUCCESS = 0;
        public const int WCL_E_DISCOVERY_ACTIVE = 1;
        public const int WCL_E_NOT_FOUND = 2;

        public static void wclShowError(int result)
        {
            if (result != WCL_E_SUCCESS) Console.WriteLine("wcl error " + result);
        }
    }

    public static class wclUUIDs
    {
        public static readonly Guid SerialPortServiceClass_UUID = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public enum wclTransport { wclTransportBluetooth }

    public class wclAPI
    {
        public int Load() { return wclErrors.WCL_E_SUCCESS; }
        public int Unload() { return wclErrors.WCL_E_SUCCESS; }
    }

    public class wclAuthenticator { }

    public class wclBluetoothRadio
    {
        public void Assign(wclBluetoothRadio radio) { }
    }

    public class wclBluetoothRadios
    {
        private readonly List<wclBluetoothRadio> radios = new List<wclBluetoothRadio>();
        public int Count { get { return radios.Count; } }
        public wclBluetoothRadio this[int index] { get { return radios[index]; } }
        internal void Add(wclBluetoothRadio radio) { radios.Add(radio); }
    }

    public class wclBluetoothDevicePINRequestEventArgs : EventArgs
    {
        public string PIN { get; set; }
    }

    public delegate void wclBluetoothDevicePINRequestEventHandler(object sender, wclBluetoothDevicePINRequestEventArgs e);

    public class wclBluetoothDevice
    {
        public string Address { get; set; }
        public event wclBluetoothDevicePINRequestEventHandler OnPINRequest;

        public int GetName(wclBluetoothRadio radio, ref string name)
        {
            IwclStandInDevice device = wclStandIn.Find(Address);
            if (device == null) return wclErrors.WCL_E_NOT_FOUND;
            name = device.Name;
            return wclErrors.WCL_E_SUCCESS;
        }

        public int Pair(wclBluetoothRadio radio)
        {
            if (wclStandIn.Find(Address) == null) return wclErrors.WCL_E_NOT_FOUND;
            wclBluetoothDevicePINRequestEventArgs args = new wclBluetoothDevicePINRequestEventArgs();
            if (OnPINRequest != null) OnPINRequest(this, args);
            lock (wclStandIn.Paired) if (!wclStandIn.Paired.Contains(Address)) wclStandIn.Paired.Add(Address);
            return wclErrors.WCL_E_SUCCESS;
        }

        public int Unpair(wclBluetoothRadio radio)
        {
            lock (wclStandIn.Paired) return wclStandIn.Paired.Remove(Address) ? wclErrors.WCL_E_SUCCESS : wclErrors.WCL_E_NOT_FOUND;
        }
    }

    public class wclBluetoothDevices
    {
        private readonly List<wclBluetoothDevice> devices = new List<wclBluetoothDevice>();
        public uint Count { get { return (uint)devices.Count; } }
        public wclBluetoothDevice this[uint index] { get { return devices[(int)index]; } }
        internal void Add(wclBluetoothDevice device) { devices.Add(device); }
    }

    public class wclBluetoothDiscoveryStartedEventArgs : EventArgs
    {
        public wclBluetoothRadio Radio { get; internal set; }
    }

    public class wclBluetoothDiscoveryCompleteEventArgs : EventArgs
    {
        public wclBluetoothDevices Devices { get; internal set; }
        public wclBluetoothRadio Radio { get; internal set; }
    }

    public delegate void wclBluetoothDiscoveryStartedEventHandler(object sender, wclBluetoothDiscoveryStartedEventArgs e);
    public delegate void wclBluetoothDiscoveryCompleteEventHandler(object sender, wclBluetoothDiscoveryCompleteEventArgs e);

    public class wclBluetoothDiscovery
    {
        public event wclBluetoothDiscoveryStartedEventHandler OnDiscoveryStarted;
        public event wclBluetoothDiscoveryCompleteEventHandler OnDiscoveryComplete;

        public int EnumRadios(wclBluetoothRadios radios)
        {
            // This stub always reports exactly one radio; the real EnumRadios lists the Bluetooth
            // radios actually installed, so with no hardware it finds none.
            radios.Add(new wclBluetoothRadio());
            return wclErrors.WCL_E_SUCCESS;
        }

        public int Discovery(wclBluetoothRadio radio)
        {
            return Discovery(radio, 10);
        }

        /// <summary>Finds every stand-in device at once and reports them through OnDiscoveryComplete.</summary>
        public int Discovery(wclBluetoothRadio radio, byte seconds)
        {
            // The seconds argument is ignored here: started and complete are both raised, and
            // every device in wclStandIn.Devices is reported, before this call returns. A real
            // discovery searches the air for the given time and reports through
            // OnDiscoveryComplete only when that search ends.
            if (OnDiscoveryStarted != null) OnDiscoveryStarted(this, new wclBluetoothDiscoveryStartedEventArgs { Radio = radio });
            wclBluetoothDevices found = new wclBluetoothDevices();
            lock (wclStandIn.Devices)
                foreach (IwclStandInDevice device in wclStandIn.Devices)
                    found.Add(new wclBluetoothDevice { Address = device.Address });
            if (OnDiscoveryComplete != null) OnDiscoveryComplete(this, new wclBluetoothDiscoveryCompleteEventArgs { Devices = found, Radio = radio });
            return wclErrors.WCL_E_SUCCESS;
        }
    }

    public class wclBluetoothParams
    {
        public string Address { get; set; }
        public wclBluetoothRadio Radio { get; set; }
        public Guid Service { get; set; }
    }

    public class wclBuffers
    {
        public uint ReadBuffer { get; set; }
    }

    public class wclConnectEventArgs : EventArgs
    {
        public int Error { get; internal set; }
    }

    public class wclDataEventArgs : EventArgs
    {
        public byte[] Data { get; internal set; }
    }

    public delegate void wclConnectEventHandler(object sender, wclConnectEventArgs e);
    public delegate void wclDataEventHandler(object sender, wclDataEventArgs e);

    public class wclClient
    {
        private const int POLL_MSEC = 20;

        private IwclStandInDevice connected;
        private Timer poll;

        public wclBluetoothParams BluetoothParams { get; } = new wclBluetoothParams();
        public wclBuffers Buffers { get; } = new wclBuffers();
        public wclTransport Transport { get; set; }

        public event wclConnectEventHandler OnConnect;
        public event EventHandler OnDisconnect;
        public event wclDataEventHandler OnData;

        public int Connect()
        {
            IwclStandInDevice device = wclStandIn.Find(BluetoothParams.Address);
            if (device == null) return wclErrors.WCL_E_NOT_FOUND;
            connected = device;
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            poll = new Timer(state => context.Post(s => Deliver(device), null), null, POLL_MSEC, POLL_MSEC);
            if (OnConnect != null) OnConnect(this, new wclConnectEventArgs());
            return wclErrors.WCL_E_SUCCESS;
        }

        private void Deliver(IwclStandInDevice device)
        {
            if (connected != device) return;
            byte[] data = device.Transmit();
            if (data != null && data.Length > 0 && OnData != null) OnData(this, new wclDataEventArgs { Data = data });
        }

        public int Disconnect()
        {
            if (connected == null) return wclErrors.WCL_E_SUCCESS;
            poll.Dispose();
            connected = null;
            if (OnDisconnect != null) OnDisconnect(this, EventArgs.Empty);
            return wclErrors.WCL_E_SUCCESS;
        }

        public int Write(byte[] data, uint size)
        {
            if (connected == null) throw new InvalidOperationException("not connected");
            byte[] sent = new byte[size];
            Array.Copy(data, sent, size);
            byte[] reply = connected.Receive(sent);
            if (reply != null && reply.Length > 0 && OnData != null) OnData(this, new wclDataEventArgs { Data = reply });
            return wclErrors.WCL_E_SUCCESS;
        }
    }
}
