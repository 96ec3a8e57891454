/*
 * Unit system, imperial or metric; IMPERIAL is the default value.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration
{
    public enum DefaultUnits
    {
        IMPERIAL,
        METRIC
    }
}
