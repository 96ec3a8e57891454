/*
 * Service reminder is simply off or on; OFF is the default value.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration
{
    public enum ServiceReminderMode
    {
        OFF,
        ON
    }
}
