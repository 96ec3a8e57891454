using System;

namespace CalbeRel.Transmitters
{
    /// <summary>
    /// 16-bit CCITT CRC as the AN1310 bootloader checks it (polynomial 0x1021, starting at 0).
    /// </summary>
    public class Crc16
    {
        private ushort crc = 0;

        public void add(byte b)
        {
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; i++)
            {
                crc = ((crc & 0x8000) != 0) ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
        }

        public byte lsb()
        {
            return ((byte)(crc & 0xFF));
        }

        public byte msb()
        {
            return ((byte)(crc >> 8));
        }
    }
}
