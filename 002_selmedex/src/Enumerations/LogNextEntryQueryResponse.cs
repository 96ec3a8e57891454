/*
 * Answers to a next-entry query; NONE = 0 is the default value.
 */
namespace Selmedex.Enumerations
{
    public enum LogNextEntryQueryResponse
    {
        NONE = 0,
        ENTRY_AVAILABLE,
        NO_MORE_ENTRIES_AVAILABLE
    }
}
