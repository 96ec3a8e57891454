/*
 * Computes a checksum for msg into chk01 by ref and returns a bool.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces
{
    public interface ICheckSumCalculator
    {
        bool CalculateCheckSum(string msg, ref byte chk01);
    }
}
