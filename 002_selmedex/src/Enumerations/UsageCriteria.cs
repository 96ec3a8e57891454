/*
 * Usage ratings from Good to Poor, plus None and NotApplicable; None is the default.
 */
namespace Selmedex.Enumerations
{
    public enum UsageCriteria
    {
        None,
        Good,
        Average,
        Poor,
        NotApplicable
    }
}
