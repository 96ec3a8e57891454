/*
 * Plays the device side of the serial protocol. Incoming text arrives through the port's data
 * event, is serialised by dataReadingMutex and passed to ReceiveIncomingMessage. That method
 * either routes a protocol 001 message by keyword to a reply builder or a data model, or switches
 * into file-transfer mode and answers binary packets with acknowledgements. Each reply is left in
 * messageToWrite, and a background task sends and clears it, holding readyToWrite so that nothing
 * goes out while a message is being handled. UnixTime converts between Unix seconds and DateTime.
 */
using Selmedex.Interfaces;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels;
using Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

// https://stackoverflow.com/questions/38288231/c-sharp-using-mutex-in-an-event-handler LOCK

namespace Selmedex.Simulations.I2.SimulatedSerialPort
{
    public class SimulationController
    {
        private ISimulatedSerialPort comPort;
        private ITimeConverter<uint, DateTime> timeConverter;
        private ICheckSumCalculator checkSumCalculator;

        /// <summary>
        /// Becomes FILETRANSFER on a protocol 002 message and returns to NONE on an EXIT packet.
        /// While it is FILETRANSFER, every incoming message is read as a binary packet.
        /// </summary>
        private TransferMode mode = TransferMode.NONE;
        private Mutex readyToWrite = new Mutex();
        private string messageToWrite = string.Empty;

        private byte[] operationCode = new byte[2];
        private byte[] payload = new byte[2];
        private byte[] fileLength = new byte[4];
        private Mutex dataReadingMutex = new Mutex();

        public SimulationController(ISimulatedSerialPort comPort, SimulatedDataModel model, 
            ITimeConverter<uint, DateTime> timeConverter, ICheckSumCalculator calc, int sleepTimeMs = 100, bool startTask = true)
        {
            this.comPort = comPort;
            Model = model;
            this.timeConverter = timeConverter;
            this.checkSumCalculator = calc;

            this.comPort.ConnectDataReadingHandler(this.SerialDataReceivedEventHandler);

            if (startTask)
            {
                // The loop never ends and polls every sleepTimeMs. A pending reply waits one more
                // sleepTimeMs under the lock before it is written, so with the default of 100 ms a
                // reply goes out roughly 100 to 200 ms after it is built. With startTask false
                // nothing is sent, and the latest reply stays readable through MessageToWrite.
                Task transmitDataTask = Task.Run(() =>
                {
                    while (true)
                    {
                        // When ready to transmit
                        if (messageToWrite != string.Empty)
                        {
                            // Locks
                            readyToWrite.WaitOne();                     // Prevent reading when transmitting
                            Thread.Sleep(sleepTimeMs);
                            comPort.Write(messageToWrite);
                            messageToWrite = string.Empty;
                            readyToWrite.ReleaseMutex();
                            // Unlocks
                        }
                        Thread.Sleep(sleepTimeMs);
                    }
                });
            }
        }
        public TransferMode Mode { get => mode; }
        public SimulatedDataModel Model { get; set; }
        protected string MessageToWrite { get => messageToWrite; }

        /// <summary>
        /// The third comma-separated field is the message ID and the fourth is the protocol.
        /// Messages with fewer than four fields, or with a protocol other than 001 or 002, produce
        /// no new reply.
        /// </summary>
        public void ReceiveIncomingMessage(string ic)
        {
            // Called from DataReceivedEventHandler

            readyToWrite.WaitOne();

            // Released in finally, so a message that throws cannot leave the writer blocked.
            try
            {
                if (mode != TransferMode.FILETRANSFER)
                {
                    string[] splitted = ic.Split(',');
                    if (splitted.Length > 3)
                    {
                        string messageID = splitted[2];
                        string protocol = splitted[3];
                        if (protocol == "001")
                        {
                            mode = TransferMode.PROTOCOL;
                            InterpretProtocolMessage(ic, messageID);

                            mode = TransferMode.NONE;
                        }
                        else if (protocol == "002")
                        {
                            mode = TransferMode.FILETRANSFER;
                            // Setup File Transfer mode that can receive my messages
                            messageToWrite = "62509," + messageID + ",001,001,000,";
                            this.WrapMessage();
                        }
                    }
                }
                else
                {
                    this.InterpretFileTransferMessage(ic);
                }
            }
            finally
            {
                // Release lock
                readyToWrite.ReleaseMutex();
            }
        }

        /// <summary>
        /// Keywords are tested in order against the whole message text and the first match wins.
        /// Logon must be tested before Log because it contains Log, and a logging message whose
        /// text contains Inv or Cfg goes to those models instead. The data models write their reply
        /// into messageToWrite through the ref argument.
        /// </summary>
        protected void InterpretProtocolMessage(string ic, string messageID)
        {
            if (ic.Contains("Logon"))
            {
                // The Logon reply carries 00000 in its first field and announces 62509, the value
                // that begins every later reply.
                messageToWrite = "00000," + messageID + ",001,001,000,{\"Session\":62509}";
            }
            else if (ic.Contains("Enq"))
            {
                messageToWrite = "62509," + messageID + ",001,001,000,{\"Dev\":\"" + Model.Inventory.DeviceType +
                    "\",\"S/N\":\"" + Model.Inventory.SerialNumber +
                    "\",\"Firmware\":\"" + Model.Inventory.Firmware +
                    "\",\"DSPFirmware\":\"" + Model.Inventory.DSPFirmware +
                    "\",\"SysTime\":" + timeConverter.ConvertTo(Model.Inventory.SysTime) + "}";
            }
            else if (ic.Contains("Logoff"))
            {
                messageToWrite = "62509," + messageID + ",001,001,000,";
            }
            else if (ic.Contains("Inv"))
            {
                Model.Inventory.HandleInventoryMessage(ic, ref messageToWrite, timeConverter);
            }
            else if (ic.Contains("Cfg"))
            {
                Model.Configuration.HandleConfigurationMessage(ic, ref messageToWrite, timeConverter);
            }
            else if (ic.Contains("\"Mod\":\"Cal\""))
            {
                Model.Calibration.HandleCalibrationMessage(ic, ref messageToWrite, timeConverter);
            }
            else if (ic.Contains("Log"))
            {
                Model.Logging.HandleLoggingMessage(ic, ref messageToWrite, timeConverter);
            }
            else if (ic.Contains("Reboot"))
            {
                messageToWrite = "62509," + messageID + ",001,001,000,";
            }
            // Every protocol reply is framed here while readyToWrite is still held, so the writer
            // task never sends an unframed one.
            this.WrapMessage();
        }

        public enum TransferMode
        {
            NONE,
            PROTOCOL,
            FILETRANSFER,
        };

        /// <summary>
        /// Each member's position gives its opcode value: WRITEREQUEST 2, DATA 3, ACKNOWLEDGEMENT
        /// 4, EXIT 6.
        /// </summary>
        public enum FileTransferOpCode
        {
            NONE,
            READREQUEST,
            WRITEREQUEST,
            DATA,
            ACKNOWLEDGEMENT,
            ERROR,
            EXIT,
        }

        /// <summary>
        /// Packet fields are little-endian 16-bit values read from the Latin-1 bytes, one byte per
        /// character. Input shorter than four bytes throws.
        /// </summary>
        private void InterpretFileTransferMessage(string ic)
        {
            byte[] bytes = Encoding.GetEncoding(28591).GetBytes(ic);
            // Only write request, data and exit packets get an answer; a read request or any other
            // opcode leaves messageToWrite as it was. A DATA packet 03 00 02 00 05 00 is answered
            // with 04 00 02 00 05 00, echoing bytes 4 and 5. A DATA packet shorter than six bytes
            // throws.
            UInt16 operationCode = BitConverter.ToUInt16(bytes, 0);
            UInt16 payload = BitConverter.ToUInt16(bytes, 2);
            // 0x0001 Read request (RRQ)
            // 0x0002 Write request (WRQ)
            // 0x0003 Data(DATA)
            // 0x0004 Acknowledgment(ACK)
            // 0x0005 Error(ERROR)
            if (operationCode == (UInt16)FileTransferOpCode.WRITEREQUEST)
            {
                // WRITE REQUEST
                this.CreateAcknowledgement(0);
            }
            else if (operationCode == (UInt16)FileTransferOpCode.DATA)
            {
                // WRITE DATA
                UInt16 writeDataPayload = BitConverter.ToUInt16(bytes, 4);
                // Send back
                this.CreateAcknowledgement(writeDataPayload);
            }
            else if (operationCode == (UInt16)FileTransferOpCode.EXIT)
            {
                // WRITE END
                this.CreateAcknowledgement(0);
                // Returning to NONE after the exit acknowledgement means the next message is
                // parsed as protocol text again.
                mode = TransferMode.NONE;
            }
        }

        /// <summary>
        /// Builds a six-byte acknowledgement of opcode 4, then 2, then the echoed value. It is
        /// stored as Latin-1 text without the STX, length and checksum framing that protocol
        /// replies get.
        /// </summary>
        private void CreateAcknowledgement(UInt16 payload)
        {
            byte[] pkg = new byte[6];
            UInt16 ack = (UInt16)FileTransferOpCode.ACKNOWLEDGEMENT;
            UInt16 pl = 0x0002;
            BitConverter.GetBytes(ack).CopyTo(pkg, 0);
            BitConverter.GetBytes(pl).CopyTo(pkg, 2);
            BitConverter.GetBytes(payload).CopyTo(pkg, 4);
            messageToWrite = Encoding.GetEncoding(28591).GetString(pkg);
        }

        /// <summary>
        /// The length field counts everything between STX and ETX: the four digits and their comma,
        /// the body, and the comma with two checksum digits, hence + 8. Unlike the port's own
        /// framing, the checksum here also covers the length field. For a 20-character body,
        /// "0028," + body + ",XX" is 28 characters.
        /// </summary>
        private void WrapMessage()
        {
            string messageLength = (messageToWrite.Length + 8).ToString("D4");
            messageToWrite = messageLength + "," + messageToWrite;
            byte checkSum = 0;
            checkSumCalculator.CalculateCheckSum(messageToWrite, ref checkSum);
            messageToWrite = messageToWrite + "," + checkSum.ToString("X2");
            messageToWrite = MessagePacket.STX.ToString() + messageToWrite + MessagePacket.ETX.ToString();
        }

        private void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // Serialises overlapping data events; readyToWrite is taken inside, always after this
            // lock.
            dataReadingMutex.WaitOne();
            try
            {
                string msg = comPort.ReadExisting();
                // Call event inside local simulation loop
                this.ReceiveIncomingMessage(msg);
            }
            catch (Exception)
            {
                // A message the simulator cannot read gets no reply, as from a device.
            }
            finally
            {
                dataReadingMutex.ReleaseMutex();
            }
        }
    }

    public sealed class UnixTime : ITimeConverter<uint, DateTime>
    {
        /// <summary>
        /// The epoch has no DateTimeKind, so the Kind of a converted DateTime is not taken into
        /// account. ConvertTo gives 0 for dates before the epoch and drops fractions of a second,
        /// so 1970-01-02 00:00:00 gives 86400.
        /// </summary>
        private readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        private UnixTime()
        {
        }

        public DateTime ConvertFrom(uint unixTime)
        {
            return this.epoch.AddSeconds((double)unixTime);
        }

        public uint ConvertTo(DateTime dateTime)
        {
            uint unixTime = 0;
            if (dateTime >= epoch)
            {
                unixTime = (uint)(dateTime - this.epoch).TotalSeconds;
            }

            return unixTime;
        }

        /// <summary>
        /// One shared instance, since the constructor is private.
        /// </summary>
        private static readonly UnixTime InstanceField = new UnixTime();

        public static UnixTime Instance { get { return InstanceField; } }
    }
}
