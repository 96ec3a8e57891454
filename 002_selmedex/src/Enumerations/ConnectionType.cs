/*
 * Connection kinds; None is first, so it is the default value.
 */
namespace Selmedex.Enumerations
{
    public enum ConnectionType
    {
        None,
        ISeries,
        DA,
        DD
    }
}
