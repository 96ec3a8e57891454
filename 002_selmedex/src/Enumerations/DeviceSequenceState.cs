namespace Selmedex.Enumerations
{
    /// <summary>
    /// Steps of the device connect and log transfer sequence. IS states are for iSeries devices, DA
    /// and DD states for the two device families listed beside them.
    /// </summary>
    public enum DeviceSequenceState
    {
        Idle,           // waiting for user to initiate USB connection and manage/download sequence
        DeviceSearch,   // checking for a connected device
        ISConnect,       // attempting to open a connection with an iSeries device
        ISHome,          // in the home mode of the iSeries device
        ISConfig,        // in config functionality of iSeries device
        ISLogSearch,     // search sequence for logs from an iSeries device, starting with a list of devices
        ISRetrieve,       // attempting to retrieve logs from an iSeries device

        DAConnect,       // attempting to connect to a D200, D210 or P200
        DAHome,          // in the D200, D210 or P200 home mode
        DAConfig,        // in the D200, D210 or P210 config mode
        DASelfTest,      // in the D200, D210 or P200 self test mode
        DAUpgrade,       // In the D200, D210 or P200 upgrade mode

        DDConnect,      // attempting to connect to a D600, D700 or P600
        DDHome,          // in the D600, D700 or P600 home mode
        DDSelfTest,      // in the D600, D700 or P600 self test mode
        DDUpgrade,       // in the D600, D700 or P600 upgrade mode
        DDConfig,
        DDRetrieve,
        DDSelfCal,
        DDInventory
    }
}
