namespace Selmedex
{
    /// <summary>
    /// Where the Calibration Master web API is found. The four DXShieldCalMaster* classes read
    /// BaseAddress when they send their request, so it must be set before they run.
    /// </summary>
    public static class CalMasterSettings
    {
        public static string BaseAddress { get; set; } = "https://localhost:44379/";
    }
}
