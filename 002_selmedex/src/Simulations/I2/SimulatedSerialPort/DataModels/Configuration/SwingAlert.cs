/*
 * Swing alert switch: DISABLED (zero, the default) or ENABLED.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration
{
    public enum SwingAlert
    {
        DISABLED,
        ENABLED
    }
}
