namespace Selmedex.Reporting
{
    /// <summary>
    /// One point of an incident report's timeline: the time in minutes relative to the incident
    /// and the mode shown there (0 = none).
    /// </summary>
    public class TimelineEntry
    {
        public float Time { get; set; }

        public int Mode { get; set; }
    }
}
