/*
 * Three connection operations: Start, Stop and Expired; Start is the default.
 */
namespace Selmedex.Enumerations
{
    public enum LocatorConnectionOp
    {
        Start,
        Stop,
        Expired,
    }
}
