/*
 * Same three values as the DDLocator HazardStrike, in a separate namespace.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration
{
    public enum HazardStrike
    {
        ZERO_METRE,
        POINT_THREE_METRE,
        POINT_FIVE_METRE
    }
}
