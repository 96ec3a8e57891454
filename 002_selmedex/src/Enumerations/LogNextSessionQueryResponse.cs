/*
 * Answers to a next-session query, including a query not opened; NONE is default.
 */
namespace Selmedex.Enumerations
{
    public enum LogNextSessionQueryResponse
    {
        NONE = 0,
        SESSION_AVAILABLE,
        NO_MORE_SESSIONS_AVAILABLE,
        QUERY_NOT_OPENED
    }
}
