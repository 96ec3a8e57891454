/*
 * Holds the control characters 0x02 and 0x03 that open and close each framed reply.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels
{
    public class MessagePacket
    {
        private static char stx = '\x02';
        private static char etx = '\x03';
        
        public static char STX { get => stx; }
        public static char ETX { get => etx; }
    }
}
