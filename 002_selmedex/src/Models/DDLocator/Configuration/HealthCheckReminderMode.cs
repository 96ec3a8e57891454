/*
 * Health check reminder: now, daily or monthly; HEALTH_CHECK_NOW is the default.
 */
namespace Selmedex.Models.DDLocator.Configuration
{
    public enum HealthCheckReminderMode
    {
        HEALTH_CHECK_NOW,
        HEALTH_CHECK_DAILY,
        HEALTH_CHECK_MONTHLY,
    }
}
