/*
 * SelfCal reminder: daily, monthly, yearly or on demand; DAILY is the default.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration
{
    public enum SelfCalReminderMode
    {
        DAILY,
        MONTHLY,
        YEARLY,
        ONDEMAND
    }
}
