/*
 * Wraps one nested enum of locator command kinds; the class has no fields or methods.
 */
namespace CalbeRel.Locators.I2
{
    /// <summary>
    /// Names the kind of command a locator reply answers.
    /// </summary>
    public class MessageTracker
    {
        /// <summary>
        /// With no explicit values, Logout is 0 and each later member is one higher, up to
        /// Set_UTC_TimeZone at 15, so inserting or reordering members changes those numbers.
        /// </summary>
        public enum MessageType
        {
            Logout,
            Login,
            Enquiry,
            Get_Inventory,
            Set_Inventory,
            Get_Configuration,
            Set_Configuration,
            Get_LogHdr,
            Request_Log_Sessions,
            Request_Next_Log_Session,
            Request_Open_Log_Session,
            Request_Next_Log_Entry,
            Request_Finalize_Log_Query,
            GET_CALIBRECORDS,
            GET_FAULT_CODES,
            Set_UTC_TimeZone
        };
    }
}
