/*
 * Explicit codes 1 to 4; no member is zero, so default(SetMode) matches none of them.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Inventory
{
    public enum SetMode
    {
        PRODUCTION_TEST_COMPLETED = 1,
        UNITS_TIMEZONE_COMPLETED = 2,
        BOOT_LOADER_VALUE = 3,
        UNINITIALISED = 4
    }
}
