/*
 * Reminder is daily, monthly or on demand; this differs from the DDLocator values.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration
{
    public enum HealthCheckReminderMode
    {
        DAILY,
        MONTHLY,
        ONDEMAND
    }
}
