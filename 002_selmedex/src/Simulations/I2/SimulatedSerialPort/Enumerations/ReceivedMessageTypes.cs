/*
 * Incoming message kinds: logon, enquiry, start and stop of calibration streaming, and inventory
 * and configuration item requests.
 */
namespace Selmedex.Simulations.I2.SimulatedSerialPort.Enumerations
{
    public enum ReceivedMessageTypes
    {
        Logon,
        Enquiry,
        StreamCalibrationData,
        StopStreamingCalibrationData,
        InventoryGetItem,
        ConfigurationGetItem
    }
}
