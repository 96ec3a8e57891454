/*
 * Stands in for a serial port with no hardware behind it. Write turns outgoing text into Latin-1
 * bytes and hands them to the subscribers of DataOutputEventHandler. Incoming bytes arrive through
 * DataInputCallback, are kept in ReceivedData and announced through DataReceived, whose handler
 * then calls ReadExisting. Port settings are only checked for being present, and DTR and RTS are
 * stored as flags. Nothing is received while the port is closed.
 */
using Selmedex.Interfaces;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels;
using Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace Selmedex.Simulations.I2.SimulatedSerialPort
{
    public class SimulatedSerialPort : ISerialPort, ISimulatedSerialPort
    {
        bool portOpened = false;
        List<string> incomingMessages = new List<string>();
        public delegate void DataOutputDelegate(byte[] data);

        public SimulatedSerialPort()
        {
            SerialPorts = new List<string>();
            Response = string.Empty;
            ReceivedData = string.Empty;
            PortName = string.Empty;
        }

        public DataOutputDelegate DataOutputEventHandler { get; set; }
        public SerialDataReceivedEventHandler DataReceived { get; set; }
        public List<string> SerialPorts { get; set; }
        public string Response { get; set; }
        public string ReceivedData { get; set; }
        public List<string> IncomingMessages
        {
            get => incomingMessages;
            private set => incomingMessages = value;
        }
        public bool EnableDtr { get; set; }
        public bool EnableRts { get; set; }
        public string PortName { get; set; }
        public string SessionNumber { get; private set; }

        public void OpenPort(string selectedSerialPort, string selectedBaudRate, 
            string selectedNumberOfDataBits, string selectedNumberOfStopBits, string selectedParityType, 
            string selectedHandshakeMethod)
        {
            // The port opens only if all six settings are non-empty and it is currently closed.
            // Any other call, including a second OpenPort while open, leaves the port closed.
            if (
                (selectedSerialPort != null && selectedSerialPort != String.Empty)
                &&
                (selectedBaudRate != null && selectedBaudRate != String.Empty)
                &&
                (selectedNumberOfDataBits != null && selectedNumberOfDataBits != String.Empty)
                &&
                (selectedNumberOfStopBits != null && selectedNumberOfStopBits != String.Empty)
                &&
                (selectedParityType != null && selectedParityType != String.Empty)
                &&
                (selectedHandshakeMethod != null && selectedHandshakeMethod != String.Empty)
                &&
                (portOpened == false)
                )
            {
                portOpened = true;
                SetDtr(true);
                // Enable RTS to receive data
                SetRts(true);

            }
            else
            {
                portOpened = false;
            }
        }
        public void ConnectDataReadingHandler(Action<object, SerialDataReceivedEventArgs> action)
        {
            // Handlers accumulate until ResetHandlers drops them all.
            DataReceived += new SerialDataReceivedEventHandler(action);
        }

        public bool PortOpened()
        {
            return portOpened;
        }

        /// <summary>
        /// Each character goes out as one Latin-1 byte, so binary packets pass unchanged.
        /// </summary>
        public void Write(string data)
        {
            byte[] output = Encoding.GetEncoding(28591).GetBytes(data);
            DataOutputEventHandler?.Invoke(output);
        }
        /// <summary>
        /// Returns the SerialPorts list itself, not a copy.
        /// </summary>
        public List<string> FindPorts()
        {
            return SerialPorts;
        }

        /// <summary>
        /// Returns the last received text without clearing it, so a second call gives the same
        /// text.
        /// </summary>
        public string ReadExisting()
        {
            return ReceivedData;
        }

        //https://social.msdn.microsoft.com/Forums/windows/en-US/01a8296f-54f3-4e8f-9c52-f5ad174ac947/rts-and-dtr-behaviour-in-uwp?forum=wpdevelop
        public void SetDtr(bool enabled = false)
        {
            EnableDtr = enabled;
        }
        public void SetRts(bool enabled = false)
        {
            EnableRts = enabled;
        }

        public void ClosePort()
        {
            portOpened = false;
        }

        public void ConnectDataOutputHandler(Action<byte[]> action)
        {
            DataOutputEventHandler += new DataOutputDelegate(action);
        }

        /// <summary>
        /// Subscribers receive null event arguments, so a handler must not read e.
        /// </summary>
        public void DataInputCallback(byte[] msg)
        {
            if (PortOpened())
            {
                // Latin-1 maps each byte to one character from 0 to 255, so binary file-transfer
                // packets survive the conversion to string.
                ReceivedData = Encoding.GetEncoding(28591).GetString(msg);

                DataReceived?.Invoke(this, null);
            }
        }

        public void ResetHandlers()
        {
            DataOutputEventHandler = null;
            DataReceived = null;
        }

        /// <summary>
        /// The setting text is not read; the port opens whatever its state, and the method always
        /// returns true.
        /// </summary>
        public bool Connect(string portSetting)
        {
            portOpened = true;
            SetDtr(true);
            SetRts(true);

            return true;
        }

        /// <summary>
        /// The checksum covers Response alone and is appended as two hex digits; the length then
        /// counts everything between STX and ETX. For Response "ab", "ab,XX" is 5 long, and adding
        /// 5 for the "0010," prefix gives 10, so the frame is STX "0010,ab,XX" ETX.
        /// </summary>
        private void WrapMessage()
        {
            byte checkSum = 0;
            CheckSumCalculator calc = new CheckSumCalculator();
            calc.CalculateCheckSum(Response, ref checkSum);
            Response = Response + "," + checkSum.ToString("X2");

            string messageLength = (Response.Length + 5).ToString("D4");
            Response = MessagePacket.STX.ToString() + messageLength + "," + Response + MessagePacket.ETX.ToString();
        }
    }
}
