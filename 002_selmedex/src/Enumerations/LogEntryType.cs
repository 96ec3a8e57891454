/*
 * Log entry kinds, header or row; NONE = 0 is the default value.
 */
namespace Selmedex.Enumerations
{
    public enum LogEntryType
    {
        NONE = 0,
        HEADER,
        ROW

    }
}
