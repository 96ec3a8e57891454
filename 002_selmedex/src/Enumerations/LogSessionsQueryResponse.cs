/*
 * Answers to a sessions query, including one already opened; NONE is default.
 */
namespace Selmedex.Enumerations
{
    public enum LogSessionsQueryResponse
    {
        NONE = 0,
        SESSIONS_AVAILABLE,
        NO_SESSIONS_AVAILABLE,
        SESSION_QUERY_ALREADY_OPENED
    }
}
