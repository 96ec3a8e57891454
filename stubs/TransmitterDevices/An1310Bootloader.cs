// Stand-in for the Microchip AN1310 serial bootloader in the PIC of a T2 transmitter (PIC18F4480 or
// PIC18F4680), the device that PicAn1310 upgrades (no such device is here). A lone STX is echoed and starts
// a packet; DLE escapes STX, ETX and DLE inside it; a raw ETX ends it. The packet's last two bytes are its
// CRC-16 (CCITT polynomial 0x1021, starting at 0, low byte first) over the rest; a packet with a bad CRC
// gets no answer. Replies are escaped data, CRC low, CRC high and ETX. Commands: 0x00 info, 0x01 read,
// 0x03 erase (64-byte blocks going down from the address), 0x04 write (write blocks, ANDed into the flash
// as real flash takes them), 0x07 write config, 0x08 run the application (no reply).
// The memory map: program flash from 0, config bytes from 0x300000, the two device ids at 0x3FFFFE.
// Join it like a serial port: the host's DataOutputEventHandler feeds dataInputCallback, and this
// device's DataOutputEventHandler feeds the host's dataInputCallback.
using System;
using System.Collections.Generic;

namespace TransmitterDevices
{
    public class An1310Bootloader
    {
        public enum Chip { PIC18F4480, PIC18F4680 }

        private const byte STX = 0x0F;
        private const byte ETX = 0x04;
        private const byte DLE = 0x05;
        private const int EraseBlockSize = 64;
        private const int BootBytes = 0x300;            // the bootloader itself sits at 0..0x2FF
        private const byte VersionMajor = 1;
        private const byte VersionMinor = 5;
        private const int ConfigAddress = 0x300000;
        private const int DeviceIdAddress = 0x3FFFFE;

        public delegate void DataOutputDelegate(byte[] data);
        public DataOutputDelegate DataOutputEventHandler;

        public readonly byte[] Flash;
        public readonly byte[] Config = new byte[14];
        public bool ApplicationRunning = false;

        private readonly byte deviceId1;
        private readonly byte deviceId2;
        private readonly int writeBlockSize;

        private List<byte> packet = new List<byte>();
        private bool inPacket = false;
        private bool escaped = false;

        public An1310Bootloader(Chip chip)
        {
            if (chip == Chip.PIC18F4480)
            {
                Flash = new byte[0x4000];
                deviceId1 = 0xA0;
                deviceId2 = 0x1A;
                writeBlockSize = 32;
            }
            else
            {
                Flash = new byte[0x10000];
                deviceId1 = 0x80;
                deviceId2 = 0x0E;
                writeBlockSize = 64;
            }
            for (int i = 0; i < Flash.Length; i++)
            {
                Flash[i] = 0xFF;
            }
            for (int i = 0; i < Config.Length; i++)
            {
                Config[i] = 0xFF;
            }
        }

        /// <summary>Takes the bytes the host writes.</summary>
        public void dataInputCallback(byte[] data)
        {
            foreach (byte b in data)
            {
                if (escaped)
                {
                    packet.Add(b);
                    escaped = false;
                }
                else if (b == STX)
                {
                    send(new byte[] { STX });
                    packet = new List<byte>();
                    inPacket = true;
                }
                else if (!inPacket)
                {
                    // not framed: ignored until the next STX
                }
                else if (b == DLE)
                {
                    escaped = true;
                }
                else if (b == ETX)
                {
                    inPacket = false;
                    handlePacket(packet);
                }
                else
                {
                    packet.Add(b);
                }
            }
        }

        public byte Read(int address)
        {
            if (address < Flash.Length)
                return Flash[address];
            if (address >= ConfigAddress && address < ConfigAddress + Config.Length)
                return Config[address - ConfigAddress];
            if (address == DeviceIdAddress)
                return deviceId1;
            if (address == DeviceIdAddress + 1)
                return deviceId2;
            return 0x00;        // unimplemented memory
        }

        private void handlePacket(List<byte> p)
        {
            if (p.Count < 3)
            {
                return;
            }
            int n = p.Count - 2;
            ushort crc = crc16(p, n);
            if (p[n] != (byte)(crc & 0xFF) || p[n + 1] != (byte)(crc >> 8))
            {
                return;
            }

            int address = (n >= 4) ? p[1] + (p[2] << 8) + (p[3] << 16) : 0;
            List<byte> answer = new List<byte>();
            switch (p[0])
            {
                case 0x00:
                    answer.AddRange(new byte[] { BootBytes & 0xFF, BootBytes >> 8, VersionMajor, VersionMinor, 0xFF, 0x84, 0x00, 0x00, 0x00, 0x00 });
                    break;
                case 0x01:
                    int count = p[5] + (p[6] << 8);
                    for (int i = 0; i < count; i++)
                    {
                        answer.Add(Read(address + i));
                    }
                    break;
                case 0x03:
                    int top = address - (address % EraseBlockSize);
                    for (int page = 0; page < p[5]; page++)
                    {
                        for (int i = 0; i < EraseBlockSize; i++)
                        {
                            int at = top - page * EraseBlockSize + i;
                            if (at >= 0 && at < Flash.Length)
                                Flash[at] = 0xFF;
                        }
                    }
                    answer.Add(0x03);
                    break;
                case 0x04:
                    int bytes = Math.Min(p[5] * writeBlockSize, n - 6);
                    for (int i = 0; i < bytes; i++)
                    {
                        if (address + i < Flash.Length)
                            Flash[address + i] &= p[6 + i];
                    }
                    answer.Add(0x04);
                    break;
                case 0x07:
                    for (int i = 0; i < p[5] && 6 + i < n; i++)
                    {
                        int at = address + i - ConfigAddress;
                        if (at >= 0 && at < Config.Length)
                            Config[at] = p[6 + i];
                    }
                    answer.Add(0x07);
                    break;
                case 0x08:
                    ApplicationRunning = true;
                    return;
                default:
                    return;
            }

            ushort replyCrc = crc16(answer, answer.Count);
            answer.Add((byte)(replyCrc & 0xFF));
            answer.Add((byte)(replyCrc >> 8));
            List<byte> frame = new List<byte>();
            foreach (byte b in answer)
            {
                if (b == STX || b == ETX || b == DLE)
                    frame.Add(DLE);
                frame.Add(b);
            }
            frame.Add(ETX);
            send(frame.ToArray());
        }

        private static ushort crc16(List<byte> data, int count)
        {
            ushort crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = ((crc & 0x8000) != 0) ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        private void send(byte[] data)
        {
            if (DataOutputEventHandler != null)
            {
                DataOutputEventHandler(data);
            }
        }
    }
}
