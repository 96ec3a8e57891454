/*
 * Connects delegate-based callers to a serial line. `connect` parses a comma-separated setup
 * string, applies it and opens the port. `dataInputCallback` writes byte arrays to the line, and
 * the `DataReceived` handler reads whatever bytes are buffered and passes them to
 * `DataOutputEventHandler`. `Open` keeps its own reference to the base stream and suppresses that
 * stream's finalizer, and `Dispose` closes the stream and re-registers it before the base disposal
 * runs. Writes only go out after a successful `connect`.
 */
using System;
using System.IO;
using System.IO.Ports;

namespace CalbeRel.Transmitters
{
    public class SerialPortChannel : SerialPort
    {
        public delegate void DataOutputDelegate(byte[] data);

        /// <summary>
        /// Captured in `Open` so `Dispose` can close the stream itself; it stays null until `Open`
        /// succeeds.
        /// </summary>
        private Stream theBaseStream;
        /// <summary>
        /// Receives each chunk read in `receive`; while null, received bytes are read and
        /// discarded.
        /// </summary>
        public DataOutputDelegate DataOutputEventHandler;

        public SerialPortChannel()
        {
            // Subscribing here routes all received data through `receive` for the object's whole
            // life.
            DataReceived += new SerialDataReceivedEventHandler(receive);
        }

        ~SerialPortChannel()
        {
            if (IsOpen)
            {
                Close();
            }
        }

        // port setup string: name,baud,parity,databits,stopbits
        public bool connect(string portSetup)
        {
            try
            {
                // Example "COM3,9600,n,8,1" gives port COM3, 9600 baud, no parity, 8 data bits and
                // one stop bit; fewer than five parts throws, and the catch returns false.
                string[] parts = portSetup.Split(',');
                PortName = parts[0];
                BaudRate = Convert.ToInt32(parts[1]);
                Handshake = Handshake.None;
                // Parity letters are case-insensitive, and anything other than n, e or o falls
                // back to no parity.
                switch (parts[2].ToLower())
                {
                    case "n":
                        Parity = Parity.None;
                        break;
                    case "e":
                        Parity = Parity.Even;
                        break;
                    case "o":
                        Parity = Parity.Odd;
                        break;
                    default:
                        Parity = Parity.None;
                        break;
                }
                DataBits = Convert.ToInt32(parts[3]);
                // Unrecognised stop-bit values default to one; "0" maps to StopBits.None, which
                // SerialPort rejects by throwing, so `connect` returns false.
                switch (parts[4].ToLower())
                {
                    case "0":
                        StopBits = StopBits.None;
                        break;
                    case "1":
                        StopBits = StopBits.One;
                        break;
                    case "2":
                        StopBits = StopBits.Two;
                        break;
                    default:
                        StopBits = StopBits.One;
                        break;
                }
                // Both values are milliseconds and bound how long a blocking read or write may
                // wait.
                ReadTimeout = 200;
                WriteTimeout = 50;
                // This calls the hiding `Open` below, which swallows failures, so success is
                // reported through IsOpen rather than an exception.
                Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine("  Exception in Serial port settings:  " + ex.Message);
                return false;
            }
            return IsOpen;
        }

        /// <summary>
        /// Has the `DataOutputDelegate` signature, so it can be wired to another component's
        /// output; write failures are logged, not thrown.
        /// </summary>
        public void dataInputCallback(byte[] msg)
        {
            if (IsOpen)
            {
                try
                {
                    Write(msg, 0, msg.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("  Exception in Serial port write:  " + ex.Message);
                }
            }
        }

        private void receive(object sender, SerialDataReceivedEventArgs e)
        {
            // The buffer is sized from BytesToRead at the moment the event fires, so one burst may
            // arrive over several calls.
            byte[] data = new byte[BytesToRead];
            Read(data, 0, data.Length);
            if (DataOutputEventHandler != null)
            {
                DataOutputEventHandler(data);
            }
        }

        /// <summary>
        /// Hides SerialPort.Open: failures are swallowed and callers must check IsOpen.
        /// </summary>
        public new void Open()
        {
            try
            {
                base.Open();
                theBaseStream = BaseStream;
                // Keeps the stream's own finalizer from running independently; `Dispose`
                // re-registers it after closing.
                GC.SuppressFinalize(BaseStream);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Calls Dispose(true) directly without suppressing this object's finalizer, so the
        /// finalizer still runs later.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Container != null)
            {
                Container.Dispose();
            }
            try
            {
                // If `Open` never succeeded, `theBaseStream` is null; the exception is swallowed
                // so `base.Dispose` still runs.
                if (theBaseStream.CanRead)
                {
                    theBaseStream.Close();
                    GC.ReRegisterForFinalize(theBaseStream);
                }
            }
            catch
            {
            }
            base.Dispose(disposing);
        }
    }
}
