namespace Selmedex
{
    /// <summary>
    /// Where the Calibration Master web API is found: the CalMasterAddress setting, unless set here.
    /// The four DXShieldCalMaster* classes read BaseAddress when they send their request.
    /// </summary>
    public static class CalMasterSettings
    {
        public static string BaseAddress { get; set; } = selmedex.Properties.Settings.Default.CalMasterAddress;
    }
}
