namespace Selmedex.Reporting
{
    /// <summary>
    /// One second of the incident timeline: Time in minutes relative to the incident, and the mode
    /// code written to tableTimeline (0 = no known mode).
    /// </summary>
    public class TimelineEntry
    {
        public float Time { get; set; }
        public int Mode { get; set; }
    }
}
