/*
 * Plain record that links a message id to its kind and an item name, which starts empty rather
 * than null.
 */
namespace CalbeRel.Transmitters
{
    public class MessageTracker
    {
        public enum MessageType { Enquiry, GetSettings, SetSettings, GetUserInfo, SelfTest };

        /// <summary>
        /// Left unset, this field is Enquiry, the enum's first member.
        /// </summary>
        public MessageType type;
        public int messageId;
        public string itemName = "";
    }
}
