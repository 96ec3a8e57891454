/*
 * Simulated serial port contract. It declares the same thirteen methods as ISerialPort without
 * inheriting from it, and adds properties that expose its state: the received data, the response,
 * the incoming message list, the port list and a session number. DTR and RTS can be set through
 * both properties and methods.
 */
using Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Selmedex.Simulations.I2.SimulatedSerialPort
{
    public interface ISimulatedSerialPort
    {
        /// <summary>
        /// This handler is typed with the SimulatedSerialPort class's own DataOutputDelegate, while
        /// ConnectDataOutputHandler takes an Action&lt;byte[]&gt;.
        /// </summary>
        SimulatedSerialPort.DataOutputDelegate DataOutputEventHandler { get; set; }
        SerialDataReceivedEventHandler DataReceived { get; set; }
        bool EnableDtr { get; set; }
        bool EnableRts { get; set; }
        /// <summary>
        /// IncomingMessages and SessionNumber are get-only; every other property can also be set
        /// from outside.
        /// </summary>
        List<string> IncomingMessages { get; }
        string PortName { get; set; }
        string ReceivedData { get; set; }
        string Response { get; set; }
        List<string> SerialPorts { get; set; }
        string SessionNumber { get; }
        void ClosePort();
        bool Connect(string portSetting);
        void ConnectDataOutputHandler(Action<byte[]> action);
        void ConnectDataReadingHandler(Action<object, SerialDataReceivedEventArgs> action);
        void DataInputCallback(byte[] msg);
        List<string> FindPorts();
        void OpenPort(string selectedSerialPort, string selectedBaudRate, string selectedNumberOfDataBits, string selectedNumberOfStopBits, string selectedParityType, string selectedHandshakeMethod);
        bool PortOpened();
        string ReadExisting();
        void ResetHandlers();
        void SetDtr(bool enabled = false);
        void SetRts(bool enabled = false);
        void Write(string data);
    }
}
