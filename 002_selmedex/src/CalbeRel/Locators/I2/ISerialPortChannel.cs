/*
 * Serial channel contract: Connect takes a single port setup string, and outgoing data leaves as
 * byte arrays through a handler that can be connected and reset.
 */
using CalbeRel.Locators.I2.Csv;
using System;

namespace CalbeRel.Locators.I2
{
    public interface ISerialPortChannel
    {
        void EnableDtr();
        void EnableRts();
        bool PortOpened();
        void ConnectDataOutputEventHandler(Action<byte[]> handler);
        void ResetDataOutputEventHandler();
        bool Connect(string portSetup);
        void DataInputCallback(byte[] msg);
        void Close();
    }
}
