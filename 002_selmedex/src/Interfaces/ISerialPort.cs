/*
 * Serial port contract with two ways to open: OpenPort takes each setting as its own string, and
 * Connect takes a single setting string. Incoming data reaches a System.IO.Ports data-received
 * callback or is read with ReadExisting, and outgoing bytes go through an output handler.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Selmedex.Interfaces
{
    public interface ISerialPort
    {
        void OpenPort(string selectedSerialPort, string selectedBaudRate, string selectedNumberOfDataBits, string selectedNumberOfStopBits, string selectedParityType, string selectedHandshakeMethod);

        bool PortOpened();

        void Write(string data);

        List<string> FindPorts();

        string ReadExisting();

        /// <summary>
        /// SetDtr and SetRts pass false when called without an argument.
        /// </summary>
        void SetDtr(bool enabled = false);

        void SetRts(bool enabled = false);

        void ConnectDataReadingHandler(Action<object, SerialDataReceivedEventArgs> action);

        void ConnectDataOutputHandler(Action<byte[]> action);

        void ResetHandlers();

        void ClosePort();

        void DataInputCallback(byte[] obj);

        bool Connect(string portSetting);
    }
}
