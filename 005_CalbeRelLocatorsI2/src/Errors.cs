/*
 * Maps numeric I2 error codes to text keys by indexing a fixed table. A number with no table entry
 * gets a key built from the number itself.
 */
namespace CalbeRel.Locators.I2
{
    /// <summary>Provides string key-pairs for identified I2 error codes.</summary>
    public class Errors
    {
        /// <summary>Get a string key from a numeric key.</summary>
        public static string getErrorString(int errNumber)
        {
            // The bound 21 is the last index of ErrorStrings as initialized, which holds 22
            // entries for codes 0 to 21. Without this check, a code such as 30 or -2 would throw
            // IndexOutOfRangeException when used as an array index.
            if ((errNumber < 0) || (errNumber > 21))
            {
                // Unlisted codes still yield a key: 30 gives "E30" and -2 gives "E-2".
                return("E" + errNumber.ToString());
            }
            return(ErrorStrings[errNumber]);
        }

        /// <summary>List of string keys for corresponding positions in array.</summary>
        public static string[] ErrorStrings = new string[]
        {
            "Ok",                         // 0
            "Unknown Command",            // 1
            "Disallowed",                 // 2
            "Unknown Parameter",          // 3
            "Invalid Payload",            // 4
            "Resend Request",             // 5
            "Abort File",                 // 6
            "End of File",                // 7
            "Invalid Session",            // 8
            "Invalid Checksum",           // 9
            "Badly Formed Message",       // 10
            "Incorrect Message Length",   // 11
            "Missing Information",        // 12
            "Duplication",                // 13
            "Not Found",                  // 14
            "No Such Module",             // 15
            "Too Many Users",             // 16
            "Unknown User",               // 17
            "No Data Available",          // 18
            "No Command",                 // 19
            "Database Failure",           // 20
            "Locator Internal Error"      // 21
        };
    }
}
