/*
 * Three hazard strike distances: zero, 0.3 and 0.5 metre.
 */
namespace Selmedex.Models.DDLocator.Configuration
{
    public enum HazardStrike
    {
        ZERO_METRE,
        POINT_THREE_METRE,
        POINT_FIVE_METRE
    }
}
