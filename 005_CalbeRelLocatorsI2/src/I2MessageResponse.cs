using System;

namespace CalbeRel.Locators.I2
{
    /// <summary>
    /// Carries one reply of the locator. dataType says how data should be cast: Settings holds a
    /// List of Setting, Notice and Text a string, Integer an int, Json a Dictionary of JToken.
    /// </summary>
    public class I2MessageResponse
    {
        // results returned to main controller
        public enum Type
        {
            Notice,
            Settings,
            Text,
            Integer,
            Json
        }

        public object data;
        public I2MessageResponse.Type dataType;
        public MessageTracker.MessageType msgType;
    }
}
