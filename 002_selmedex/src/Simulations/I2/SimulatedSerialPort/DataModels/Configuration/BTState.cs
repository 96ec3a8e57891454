/*
 * Three states: off, standard and custom; BT_OFF comes first, so it is the default.
 */
using CalbeRel.Locators.I2.Csv;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration
{
    public enum BTState
    {
        BT_OFF,
        BT_STANDARD,
        BT_CUSTOM
    }
}
