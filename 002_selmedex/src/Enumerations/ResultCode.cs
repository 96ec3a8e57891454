/*
 * Result of the CreateReport methods; Ok is zero and the default.
 */
namespace Selmedex.Enumerations
{
    public enum ResultCode
    {
        Ok,
        NoSchema,
        NoLogs
    }
}
