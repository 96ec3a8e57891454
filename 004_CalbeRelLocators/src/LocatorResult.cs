/*
 * Outcome of a Locator command: succeeded, failed, or busy.
 */
namespace CalbeRel.Locators
{
    public enum LocatorResult
    {
        Success,
        Failure,
        Busy
    }
}
