/*
 * Service kinds numbered from zero: regular, scheduled and exceptional.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Inventory
{
    public enum ServiceType
    {
        REGULAR_SERVICE = 0,
        SCHEDULED_SERVICE,
        EXCEPTIONAL_SERVICE
    }
}
