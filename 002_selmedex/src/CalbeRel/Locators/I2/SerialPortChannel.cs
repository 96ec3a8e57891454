/*
 * Wraps a serial port so callers can open it from a comma-separated setup string or from separate
 * setting names, write raw bytes, and receive incoming bytes through a delegate. The constructor
 * hooks the port's DataReceived event to Receive. Receive reads every byte buffered at that moment
 * and passes the array to whatever DataOutputEventHandler holds. A handler must therefore be
 * attached before data arrives, or the bytes are read and dropped. Writes go through
 * DataInputCallback, which does nothing while the port is closed. FindPorts asks a ComPortFinder
 * for port names by driver name.
 */
using Selmedex.DataModels;
using Selmedex.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace CalbeRel.Locators.I2
{
    public class SerialPortChannel : SerialPort, Selmedex.Interfaces.ISerialPort
    {
        ///http://zone.ni.com/reference/en-XX/help/371361J-01/lvcomm/com_fundamentals/
        public delegate void DataOutputDelegate(byte[] data);
        /// <summary>
        /// This is a multicast delegate: each Connect...Handler call adds one more target, and
        /// every target receives the same byte array.
        /// </summary>
        public SerialPortChannel.DataOutputDelegate DataOutputEventHandler { get; set; }

        public bool Connect(string portSetup)
        {
            try
            {
                ///connect to specific serial port
                string[] portSetupTokens = portSetup.Split(',');
                // The expected form is name,baud,parity,databits,stopbits. For example,
                // "COM3,9600,n,8,1" gives COM3 at 9600 baud, no parity, 8 data bits and one stop
                // bit.
                this.PortName = portSetupTokens[0];
                this.BaudRate = Convert.ToInt32(portSetupTokens[1]);
                this.Handshake = Handshake.None;

                // Parity letters other than n, e or o fall back to no parity rather than failing.
                switch (portSetupTokens[2].ToLower())
                {
                    case "n":
                        this.Parity = Parity.None;
                        break;
                    case "e":
                        this.Parity = Parity.Even;
                        break;
                    case "o":
                        this.Parity = Parity.Odd;
                        break;
                    default:
                        this.Parity = Parity.None;
                        break;
                }

                this.DataBits = Convert.ToInt32(portSetupTokens[3]);

                // Stop-bit tokens other than 0, 1 or 2 fall back to one stop bit.
                switch (portSetupTokens[4].ToLower())
                {
                    case "0":
                        this.StopBits = StopBits.None;
                        break;
                    case "1":
                        this.StopBits = StopBits.One;
                        break;
                    case "2":
                        this.StopBits = StopBits.Two;
                        break;
                    default:
                        this.StopBits = StopBits.One;
                        break;
                }

                // A read or write that waits longer than 400 ms throws TimeoutException.
                this.ReadTimeout = 400;
                this.WriteTimeout = 400;

                this.Open();
            }
            catch (Exception ex)
            {
                // Every failure ends here, such as fewer than five tokens, a non-numeric baud rate
                // or a port that cannot be opened. The caller only sees false.
                Console.WriteLine("  Exception in Serial port settings:  " + ex.Message);
                return false;
            }
            return true;
        }

        public SerialPortChannel()
        {
            ///attach your function to 'DataReceived' event of serial port
            this.DataReceived += new SerialDataReceivedEventHandler(Receive);
        }

        public void DataInputCallback(byte[] msg)
        {
            // Bytes sent while the port is closed are dropped without notice, and write errors are
            // only logged to the console.
            if (this.IsOpen == true)
            {
                try
                {
                    this.Write(msg, 0, msg.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("  Exception in Serial port write:  " + ex.Message);
                }
            }
        }

        public bool PortOpened()
        {
            return this.IsOpen;
        }

        public void ConnectDataOutputEventHandler(Action<byte[]> handler)
        {
            DataOutputEventHandler += new DataOutputDelegate(handler);
        }

        public void ResetDataOutputEventHandler()
        {
            DataOutputEventHandler = null;
        }

        public void SetDtr(bool flag)
        {
            this.DtrEnable = flag;
        }

        public void SetRts(bool flag)
        {
            this.RtsEnable = flag;
        }

        public List<string> FindPorts()
        {
            ComPortFinder portFinder = new ComPortFinder();

            List<string> alvetraTransmitterPortNames = portFinder.GetPortsFromRegistry("Alrinor Transmitter");
            List<string> standardDriverNames = new List<string> { "DD Locator", "iCat Virtual" };

            // Only ports matching the two listed driver names are returned.
            List<string> alvetraLocatorPortNames = portFinder.GetPortsFromRegistry(standardDriverNames);

            return alvetraLocatorPortNames;
        }

        /// <summary>
        /// This acts as a toggle: a closed port is configured and opened, while an open port is
        /// closed and the arguments are ignored. The enum strings must be member names such as
        /// "One", "Even" or "None"; otherwise Enum.Parse throws and the exception reaches the
        /// caller.
        /// </summary>
        public void OpenPort(string selectedSerialPort, string selectedBaudRate, string selectedNumberOfDataBits, string selectedNumberOfStopBits, string selectedParityType, string selectedHandshakeMethod)
        {
            // Open the port.
            if (!IsOpen)
            {
                PortName = selectedSerialPort;
                BaudRate = Convert.ToInt32(selectedBaudRate);
                DataBits = Convert.ToInt16(selectedNumberOfDataBits);
                StopBits = (StopBits)Enum.Parse(typeof(StopBits), selectedNumberOfStopBits);
                Handshake = (Handshake)Enum.Parse(typeof(Handshake), selectedHandshakeMethod);
                Parity = (Parity)Enum.Parse(typeof(Parity), selectedParityType);
                Open();
            }
            else
            {
                Close();
            }
        }

        public void ClosePort()
        {
            Close();
        }

        /// <summary>
        /// This clears only the byte-array delegate; handlers added through
        /// ConnectDataReadingHandler stay attached to DataReceived.
        /// </summary>
        public void ResetHandlers()
        {
            DataOutputEventHandler = null;
        }

        public void ConnectDataReadingHandler(Action<object, SerialDataReceivedEventArgs> action)
        {
            // Receive was subscribed in the constructor and runs first, so by the time this
            // handler runs, the bytes present at that moment have already been read.
            DataReceived += new SerialDataReceivedEventHandler(action);
        }

        public void ConnectDataOutputHandler(Action<byte[]> action)
        {
           DataOutputEventHandler += new DataOutputDelegate(action);
        }

        /// <summary>
        /// Custom destructor, to ensure that the serial port is closed:
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void Receive(object sender, SerialDataReceivedEventArgs e)
        {
            // DataReceived is raised on a secondary thread, so every delegate target runs there
            // and not on the UI thread.
            byte[] data = new byte[BytesToRead];
            Read(data, 0, data.Length);
            DataOutputEventHandler?.Invoke(data);
        }

        /// <summary>
        /// Appends one tab-separated, millisecond-stamped line to a per-day file in the current
        /// working directory.
        /// </summary>
        private void DebugLog(string data)
        {   
            //Define variables
            string time = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff");
            string fileName = "serial_" + DateTime.Now.ToString("dd_MM_yyyy") + ".txt";

            TextWriter tw = new StreamWriter(fileName, true);

            // write a line of text to the file  
            tw.WriteLine(time + "\t" + data);

            // close the stream  
            tw.Close();
        }

        /// <summary>
        /// The explicit ISerialPort members forward to the inherited SerialPort methods.
        /// </summary>
        void ISerialPort.Write(string data) => Write(data);

        string ISerialPort.ReadExisting() => ReadExisting();
    }
}
