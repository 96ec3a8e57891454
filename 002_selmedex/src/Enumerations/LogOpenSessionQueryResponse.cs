/*
 * Outcomes of opening a session query; NONE = 0 is the default value.
 */
namespace Selmedex.Enumerations
{
    public enum LogOpenSessionQueryResponse
    {
        NONE = 0,
        SUCCESS,
        DB_FAIL,
        MISSING_INFO,
        DISALLOWED
    }
}
