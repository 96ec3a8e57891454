/*
 * Service reminder off, or every six or twelve months; OFF is the default.
 */
namespace Selmedex.Models.DDLocator.Configuration
{
    public enum ServiceReminderMode
    {
        OFF,
        SIX_MONTH,
        TWELVE_MONTH,
    }
}
