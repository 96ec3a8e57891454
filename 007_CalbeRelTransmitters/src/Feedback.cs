/*
 * Plain data holder that pairs a feedback kind with a percentage, which starts at zero, and an
 * optional message, which starts as null.
 */
using System;

namespace CalbeRel.Transmitters
{
    public class Feedback
    {
        public enum Type
        {
            Progress,
            Error,
            Debug,
            Information,
            Control,
        }

        /// <summary>
        /// With no initializer, this field starts as Progress, the enum's first member.
        /// </summary>
        public Type type;
        public int progressPercent = 0;
        public string message = null;
    }
}
