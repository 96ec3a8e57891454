using System;

namespace CalbeRel.Locators.I2
{
    /// <summary>Push-notification type update events raised by the service.</summary>
    public class Feedback
    {
        /// <summary>Type of event.</summary>
        public enum Type
        {
            /// <summary>Payload change - see progressPercent.</summary>
            Progress,

            /// <summary>Critical error - receiver may be non-functional.</summary>
            Error,

            /// <summary>Maintenance data.</summary>
            Debug,

            /// <summary>Info/advice - locator continues to function.</summary>
            Information,

            /// <summary>System request to an external program - see message.</summary>
            Control,

            /// <summary>A sequence has finished - see message.</summary>
            Complete,

            /// <summary>Notice for the user - see message.</summary>
            Notice
        }

        /// <summary>Type of feedback.</summary>
        public Type type;

        ///<summary>The progress level payload.</summary>
        public int progressPercent = 0;
    
        /// <summary>Description of event to record - loggable without alteration.</summary>
        public string message;
    }
}
