/*
 * Carries a result back to the main controller: an untyped value, a tag saying how to read it, and
 * its MessageTracker message type.
 */
using System;

namespace CalbeRel.Transmitters
{
    public class T2MessageResponse
    {
        // results returned to main controller
        public enum Type
        {
            text,
            integer,
            real,
            keyValueList
        }

        public object data;
        public T2MessageResponse.Type dataType;
        public MessageTracker.MessageType msgType;
    }
}
