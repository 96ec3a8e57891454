using System;

namespace CalbeRel.Transmitters
{
    public class HexFileLine
    {
        public enum LineType { Invalid, Data, Eof, ExAddr };

        public int numDataBytes = 0;
        public byte[] address;
        public byte[] data;
        public byte checkSum;
        public byte extAddress = 0;
        public LineType type = LineType.Invalid;

        /// <summary>
        /// Parses one Intel-hex style record and returns false on any length, prefix or checksum
        /// error.
        /// </summary>
        public bool processLine(string fileLine)
        {
            // Minimum line length is 11 bytes.

            if (fileLine.Length < 11)
            {
                Console.WriteLine("  Line is the minimum length (should be at least 11 characters)");
                return false;
            }

            // First character is a ':'

            string temp = fileLine.Substring(0, 1);
            if (temp != ":")
            {
                Console.WriteLine("  Line doesn't start with ':'");
                return false;
            }

            // Second and third characters are the number of data bytes.
            // Fourth to seventh characters are the address bytes.
            temp = fileLine.Substring(1, 2);
            // Non-hex characters make Convert throw, which the caller catches.
            numDataBytes = Convert.ToInt32(temp, 16);

            // Colon, count, four address characters, type and checksum make 11 characters, plus
            // two per data byte; for example 16 data bytes gives 43.
            int expectedLength = 2 + 9 + numDataBytes * 2;

            if (fileLine.Length != expectedLength)
            {
                Console.WriteLine("  Expecting " + expectedLength + " characters, line length is " + fileLine.Length);
                return false;
            }

            // Eighth and ninth characters is the type of line.

            address = new byte[2];
            
            temp = fileLine.Substring(3, 2);
            address[0] = (byte)Convert.ToInt32(temp, 16);
            
            temp = fileLine.Substring(5, 2);
            address[1] = (byte)Convert.ToInt32(temp, 16);

            temp = fileLine.Substring(7, 2);
            int lineType = Convert.ToInt32(temp, 16);
            // Unknown record types become Invalid but still pass if the checksum matches.
            switch (lineType)
            {
                case 0: type = LineType.Data; break;
                case 1: type = LineType.Eof; break;
                case 4: type = LineType.ExAddr; break;
                default: type = LineType.Invalid; break;
            }

            // The rest is data.

            data = new byte[numDataBytes];
            for (int dataByte = 0; dataByte < numDataBytes; dataByte++)
            {
                temp = fileLine.Substring(9 + 2 * dataByte, 2);
                data[dataByte] = (byte)Convert.ToInt32(temp, 16);
            }

            // The last two characters are the check sum.

            temp = fileLine.Substring(fileLine.Length - 2, 2);
            checkSum = (byte)Convert.ToInt32(temp, 16);

            // Calculate the check sum and compare to the read check sum.
            // Calculating the check sum is the sum of all bytes, then its two's complement.

            byte calcCheckSum = (byte)numDataBytes;
            calcCheckSum += address[0];
            calcCheckSum += address[1];
            calcCheckSum += (byte)lineType;
            for (int dataByte = 0; dataByte < data.Length; dataByte++)
            {
                calcCheckSum = (byte)(calcCheckSum + data[dataByte]);
            }
            // Inverting and adding one is the two's complement, so all record bytes plus the
            // checksum total zero modulo 256; for example a sum of 0x5A gives 0xA6.
            calcCheckSum = (byte)~calcCheckSum;
            calcCheckSum = (byte)(calcCheckSum + 1);

            if (checkSum != calcCheckSum)
            {
                Console.WriteLine("  Warning: Invalid checksum");
                return false;
            }

            return true;
        }
    }
}
