/*
 * Both enums start at NONE = 0, so a default-initialised value reads NONE.
 */
namespace Selmedex.Enumerations
{
    public enum CSVFileType
    {
        NONE = 0,
        ISERIES,
        ISERIES_LOGICAT,
        I2
    }
    public enum CalibrationVerificationOutcome
    {
        NONE = 0,
        FAIL,
        PASS
    }
}
