/*
 * Sums the low byte of every character of a message into one byte, wrapping past 255, so "AB"
 * gives 65 + 66 = 131, or 0x83. It always returns true.
 */
using Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces;

namespace Selmedex.Simulations.I2.SimulatedSerialPort
{
    public class CheckSumCalculator : ICheckSumCalculator
    {
        public bool CalculateCheckSum(string msg, ref byte chk01)
        {
            int msgLength = msg.Length;

            chk01 = 0;

            foreach (char c in msg)
            {
                byte b = (byte)c;
                chk01 += b;
            }

            return true;
        }
    }
}
