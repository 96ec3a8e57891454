/*
 * Ways a reply can be judged complete: by CR, LF, either one, or a character count.
 */
namespace CalbeRel.Locators
{
    public enum LocatorExpectedEnding
    {
        CR,
        LF,
        CRorLF,
        NumChars
    }
}
