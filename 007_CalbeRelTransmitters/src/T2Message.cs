/*
 * Builds and parses the comma-separated text frames of the T2 message system. `getMessageString`
 * joins id, error, command and payload, prepends a four-digit total length, and appends a
 * two-hex-digit additive checksum and a carriage return. `parseMessageString` reverses this on a
 * received string: it splits the first four fields, checks the declared length and the checksum,
 * extracts the payload and maps the numeric error field to an ErrorType. Parsing fills the same
 * fields the getters read, so a parsed instance can be queried afterwards.
 */
using System;

namespace CalbeRel.Transmitters
{
    // ZodiacT2 message system - handles parsing of message strings and turning of messages into strings for send

    public class T2Message
    {
        /// <summary>
        /// Ok through BatteryLow have the numeric values 0 to 9 that `parseMessageString` maps from
        /// the error field; the Recvd values report local parse failures.
        /// </summary>
        public enum ErrorType
        {
            Ok,
            UnknownCommand,
            NotAllowed,
            UnknownParameter,
            InvalidPayload,
            InvalidChecksum,
            BadMessageLength,
            SelfTestFailure,
            CommandFailed,
            BatteryLow,
            RecvdMessageTooShort,
            RecvdNotEnoughFields,
            RecvdBadMessageLength,
            RecvdInvalidChecksum
        };

        /// <summary>
        /// The station a request is sent from: the second numeric field of every request.
        /// </summary>
        public enum StationType
        {
            Common = 0
        };

        // message mapping
        private const int HEADER_LENGTH = 13;
        private const int MIN_MESSAGE_LENGTH = 16;
        /// <summary>
        /// Set both when building a frame and when parsing one.
        /// </summary>
        int messageLen = 0;
        int messageId = 0;
        /// <summary>
        /// Numeric error code carried in the second field; 0 means no error.
        /// </summary>
        int error = 0;
        string command = "";
        string payload = "";

        public T2Message()
        {
        }

        public T2Message(int msgId, int err, string cmd)
        {
            messageId = msgId;
            error = err;
            command = cmd;
        }

        // payload for a command - responses only
        public void setPayload(string content)
        {
            payload = content;
        }

        public string getPayload()
        {
            return (payload);
        }

        // checksum calcualtion
        bool calcChecksum(string msg, ref byte chk01)
        {
            int msgLen = msg.Length;
            chk01 = 0;
            foreach (char c in msg)
            {
                byte b = (byte)c;
                chk01 += b;
            }
            return true;
        }

        public string getMessageString()
        {
            string msg = messageId.ToString("000") + "," +
                error.ToString("000") + "," + command + "," + payload;
            byte chk01 = 0;
            // calculate message lenght
            messageLen = 5 + msg.Length + 3; // adds length field, separator and checksum
            string ms = messageLen.ToString("0000") + "," + msg + ",";
            // The checksum covers the length field and every separator, including the comma just
            // before the checksum.
            calcChecksum(ms, ref chk01);
            string msgStr = ms + chk01.ToString("X2") + "\x000D";
            return (msgStr);
        }

        public int getMessageId()
        {
            return (messageId);
        }

        public int getErrorNumber()
        {
            return (error);
        }

        /// <summary>
        /// Expects the frame without its trailing CR, since both the length check and the checksum
        /// position rely on the last characters. Fields are assigned before validation, so a failed
        /// parse can leave the instance partly updated.
        /// </summary>
        public ErrorType parseMessageString(string msg)
        {
            int msgLen = msg.Length;
            ErrorType parseError = ErrorType.Ok;

            if (msgLen < MIN_MESSAGE_LENGTH)
            {
                return ErrorType.RecvdMessageTooShort;
            }

            int pos = 0;
            int i;

            // find four commas
            for (i = 0; i < msgLen; i++)
            {
                if (msg[i] == ',')
                {
                    pos++;
                }
                if (pos >= 4)
                {
                    break;
                }
            }
            if (pos < 4)
            {
                return ErrorType.RecvdNotEnoughFields;
            }

            // extract first four fields up to 4th separator
            string firstFields = msg.Substring(0, i);

            // split on the separator
            string[] fields = firstFields.Split(',');
            if (fields.Length < 4)
            {
                return ErrorType.RecvdNotEnoughFields;
            }

            // A field that fails to parse leaves 0, which makes the length check below fail for
            // the length field.
            int.TryParse(fields[0], out messageLen);
            int.TryParse(fields[1], out messageId);
            int.TryParse(fields[2], out error);
            command = fields[3];

            // message length validataion
            if (msgLen != messageLen)
            {
                return ErrorType.RecvdBadMessageLength;
            }

            // calculate checksum
            byte calculatedChecksum = 0;
            // Sums every char except the two checksum digits, the same range `getMessageString`
            // summed.
            for (int j = 0; j < msg.Length - 2; j++)
            {
                calculatedChecksum += (byte)msg[j];
            }

            // compare
            string receivedChecksum = msg.Substring(msg.Length - 2);
            // Hex digits compare case-insensitively.
            if (receivedChecksum.ToUpper() != calculatedChecksum.ToString("X2"))
            {
                return ErrorType.RecvdInvalidChecksum;
            }

            // extract payload
            payload = msg.Substring(i + 1, msgLen - (i + 1 + 3));

            // additional errors handled here:
            switch (error)
            {
                case 1:
                    parseError = ErrorType.UnknownCommand;
                    break;
                case 2:
                    parseError = ErrorType.NotAllowed;
                    break;
                case 3:
                    parseError = ErrorType.UnknownParameter;
                    break;
                case 4:
                    parseError = ErrorType.InvalidPayload;
                    break;
                case 5:
                    parseError = ErrorType.InvalidChecksum;
                    break;
                case 6:
                    parseError = ErrorType.BadMessageLength;
                    break;
                case 7:
                    parseError = ErrorType.SelfTestFailure;
                    break;
                case 8:
                    parseError = ErrorType.CommandFailed;
                    break;
                case 9:
                    parseError = ErrorType.BatteryLow;
                    break;
            }

            return (parseError);
        }
    }
}
