/*
 * Answers the logging commands of the simulated device. HandleLoggingMessage reads the message ID
 * and the JSON body, picks a handler by the Cmd field and stores that handler's unframed reply in
 * response. A date-range query opened by OpenSessionsByDateRange is walked with
 * NextSessionByDateRange through SessionsInQueryRange and SessionIndex. A session opened by
 * OpenLogsBySession is read with NextLogEntry, header first, through logSessionIndex and
 * headerSent. Finalize clears both query flags. Every reply starts with 62509, the message ID and
 * 001,001, followed by a status field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmedex.Interfaces;
using Newtonsoft.Json.Linq;
using Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces;
using CalbeRel.Locators.I2.Csv;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging
{
    public class LoggingDataModel : ILoggingDataModel
    {
        public LoggingDataModel()
        {
            this.LogFiles = new List<string>();
            Sessions = new List<ILoggingSession>();
            SessionsInQueryRange = new List<ILoggingSession>();
        }
        public List<string> LogFiles { get; set; }

        public bool QueryOpened { get; set; }
        /// <summary>
        /// Set by OpenLogsBySession, not by the date-range query, and it gates NextLogEntry.
        /// </summary>
        public bool SessionsQueryOpened { get; set; }
        public uint QueryStartUnixTime { get; set; }
        public uint QueryEndUnixTime { get; set; }
        public List<ILoggingSession> Sessions { get; set; }
        public List<ILoggingSession> SessionsInQueryRange { get; set; }
        /// <summary>
        /// Position of the next session NextSessionByDateRange returns: 0 after a query opens, and
        /// -1 once the query is exhausted or finalised.
        /// </summary>
        public int SessionIndex { get; set; }

        private FileNameTime converter = new FileNameTime();
        /// <summary>
        /// False until the header of the opened session has gone out; OpenLogsBySession sets it
        /// back to false.
        /// </summary>
        private bool headerSent = false;
        // The session opened by OpenLogsBySession, an index into Sessions; SessionIndex belongs to
        // the date-range query.
        private int logSessionIndex = -1;
        // Bytes per log row as the locator sends them; a LogEntry fills the first 52.
        private const int LogRowLength = 56;

        /// <summary>
        /// A Cmd value not listed leaves response unchanged. A message with no braces, or whose
        /// JSON does not parse, throws before any handler runs.
        /// </summary>
        public void HandleLoggingMessage(string message, ref string response, ITimeConverter<uint, DateTime> timeConverter) {
            string messageID = ExtractMessageID(message);
            JObject jsonObject = ExtractMessage(message);
            switch((string)jsonObject["Cmd"]){
                case "GetDatesLogged":
                    response = this.GetLogsDateRange(messageID, timeConverter);
                    break;
                case "OpenSessionsByDateRange":
                    response = this.OpenSessionQuery(jsonObject, messageID);
                    break;
                case "NextSessionByDateRange":
                    response = this.GetNextSession(messageID);
                    break;
                case "OpenLogsBySession":
                    response = this.OpenLog(jsonObject, messageID);
                    break;
                case "NextLogEntry":
                    response = this.GetNextLogEntry(messageID);
                    break;
                case "Finalize":
                    response = this.FinaliseQueries(messageID);
                    break;
                case "GetFaultCodes":
                    response = this.GetFaultCodes(messageID);
                    break;

                default:
                    break;
            }
        }

        private string FinaliseQueries(string messageID) {
            this.ResetToQueryClosedState();
            // With both flags false, NextSessionByDateRange and NextLogEntry answer 002 until a
            // new query or session is opened.
            return "62509," + messageID + ",001,001,000,";
        }

        private void ResetToQueryClosedState() {
            this.QueryOpened = false;
            this.SessionsQueryOpened = false;
            this.SessionsInQueryRange.Clear();
            this.SessionIndex = -1;
        }

        /// <summary>
        /// Status 002 means no log is open, and 007 means the selected session has no further
        /// entries. The session header comes first, then one row per entry.
        /// </summary>
        private string GetNextLogEntry(string messageID) {
            string response = "62509," + messageID + ",001,001,";
            if (SessionsQueryOpened)
            {
                // Covers the case where no session was ever opened (logSessionIndex still -1) and
                // the case where Sessions was replaced or shortened after OpenLogsBySession.
                if (this.logSessionIndex < 0 || this.logSessionIndex >= this.Sessions.Count)
                {
                    response += "002,";
                }
                else if (!headerSent)
                {
                    headerSent = true;
                    response += "000,{\"Mod\":\"Log\",\"NextLogEntry\":\"LogHdr\",\"Data\":\"" + this.Sessions[logSessionIndex].SessionName + "\"}";
                }
                else
                {
                    // Each call advances the session's own LogEntryIndex.
                    string logsEntryBase64 = this.Sessions[logSessionIndex].GetNextLogEntry();
                    if (logsEntryBase64 != string.Empty)
                    {
                        // The decoded entry is copied into a zeroed 56-byte row, so a 52-byte
                        // entry goes out with four trailing zero bytes. An entry longer than 56
                        // bytes makes CopyTo throw.
                        byte[] row = new byte[LogRowLength];
                        Convert.FromBase64String(logsEntryBase64).CopyTo(row, 0);
                        response += "000,{\"Mod\":\"Log\",\"NextLogEntry\":\"LogRow\",\"Data\":\"" + Convert.ToBase64String(row) + "\"}";
                    }
                    else
                    {
                        // Cannot send additional logging information -> Status - 007 End of File
                        response += "007,";
                    }
                }
            }
            else
            {
                response += "002,";
            }
            return response;
        }

        /// <summary>
        /// Matches against every session, so if several share a name the last match is the one
        /// selected. The session is read from its header on.
        /// </summary>
        private string OpenLog(JObject jsonObject, string messageID) {
            // SessionId is compared with each session's SessionName, which is the Base64 text of
            // its SessionID.
            string id = (string)jsonObject["SessionId"];


            string response = string.Empty;
            // Find requested LogsEntry using giben base64 encoded id.
            bool sessionFound = false;
            for (int i = 0; i < this.Sessions.Count; i++)
            {
                if (Sessions[i].SessionName == id)
                {
                    sessionFound = true;
                    this.logSessionIndex = i;
                }
            }
            response = "62509," + messageID + ",001,001,";
            // On 018, logSessionIndex, headerSent and SessionsQueryOpened keep their earlier
            // values, so a session opened before stays readable.
            if (sessionFound == true)
            {
                response += "000,";
                this.SessionsQueryOpened = true;
                this.headerSent = false;
                // Reading restarts at the header and the first entry each time the session is
                // opened.
                this.Sessions[logSessionIndex].LogEntryIndex = 0;
            }
            else
            {
                response += "018,";
            }
          
            return response;
        }
        /// <summary>
        /// Returns one session per call and moves SessionIndex forward. With two sessions in range,
        /// the calls give session 0, then session 1, then 007 with SessionIndex reset to -1. Later
        /// calls keep answering 007, because QueryOpened stays true until Finalize.
        /// </summary>
        private string GetNextSession(string messageID) {
            string response = string.Empty;

            if (!this.QueryOpened)
            {
                response = "62509," + messageID + ",001,001,002,";
            }
            else
            {
                if (this.SessionsInQueryRange.Count == 0)
                {
                    response = "62509," + messageID + ",001,001,007,";
                }
                else
                {
                    if (this.SessionIndex >= 0 && this.SessionIndex < this.SessionsInQueryRange.Count)
                    {
                        // One session per reply: Data maps its name to its number of entries.
                        ILoggingSession session = this.SessionsInQueryRange[this.SessionIndex];
                        response = "62509," + messageID + ",001,001,000," +
                            "{\"Mod\":\"Log\",\"NextSessionByDateRange\":1,\"Data\":{\"" + session.SessionName + "\":" + session.LogEntries.Count +
                            "},\"NumRecs\":" + session.LogEntries.Count + "}";
                        this.SessionIndex++;
                    }
                    else
                    {
                        this.SessionIndex = -1; // Reset the session index here because we've invoked the last session has been retrieved by session query.
                        response = "62509," + messageID + ",001,001,007,";
                    }
                }
            }
            return response;
        }
        /// <summary>
        /// Opens a query only when none is open; otherwise it answers 016, so Finalize must come
        /// first. StartDate and EndDate are Unix seconds compared inclusively with each session's
        /// SessionDateAndTime, so a session stamped exactly at EndDate is included. When no session
        /// falls in range the answer is 018 and the query stays closed.
        /// </summary>
        private string OpenSessionQuery(JObject jsonObject, string messageID) {
            string response = string.Empty;
            // Check status first
            if (!this.QueryOpened)
            {
                // Convert unix timespamp to DateTime
                uint startDate = (uint)jsonObject["DateRange"]["StartDate"];
                // A missing DateRange or date field, or a value that is not a number, makes these
                // conversions throw.
                uint endDate = (uint)jsonObject["DateRange"]["EndDate"];

                DateTime start = UnixTime.Instance.ConvertFrom(startDate);
                DateTime end = UnixTime.Instance.ConvertFrom(endDate);

                this.SessionsInQueryRange.Clear();
                // The foreach casts every entry of Sessions to LoggingSession, so any other
                // ILoggingSession type in the list throws InvalidCastException.
                foreach (LoggingSession session in this.Sessions)
                {
                    if (session.SessionID.SessionDateAndTime >= startDate && session.SessionID.SessionDateAndTime <= endDate)
                    {
                        this.SessionsInQueryRange.Add(session);
                    }
                }
                if (this.SessionsInQueryRange.Count > 0)
                {
                    response = "62509," + messageID + ",001,001,000,";
                    this.QueryOpened = true;
                    this.SessionIndex = 0;
                }
                else
                {
                    response = "62509," + messageID + ",001,001,018,";
                }
            }
            else
            {
                response = "62509," + messageID + ",001,001,016,";
            }

            return response;
        }
        /// <summary>
        /// Reports the earliest and latest session times. UnixTime reads each SessionDateAndTime as
        /// Unix seconds, and the caller's timeConverter converts it back, so the reported numbers
        /// are on that converter's scale. With no sessions the answer is 020.
        /// </summary>
        private string GetLogsDateRange(string messageID, ITimeConverter<uint, DateTime> timeConverter) {
            string response;
            List<uint> time = new List<uint>();
            foreach (LoggingSession session in Sessions)
            {
                FileNameTime helper = new FileNameTime();
                DateTime logsTime = UnixTime.Instance.ConvertFrom(session.SessionID.SessionDateAndTime);
                time.Add(timeConverter.ConvertTo(logsTime));
            }
            if (time.Count > 0)
            {
                response = "62509," + messageID + ",001,001,000,{\"Mod\":\"Log\",\"GetDatesLogged\":{\"StartDate\":" + time.Min().ToString() + ",\"EndDate\":" + time.Max().ToString() + "}}";
            }
            else
            {
                response = "62509," + messageID + ",001,001,020,";
            }
            return response;
        }
        /// <summary>
        /// Each fault code logged, with the time it was last logged.
        /// </summary>
        private string GetFaultCodes(string messageID) {
            // Keeps the highest UTCDateAndTime per code, so entries "E1" at 100 and "E1" at 250
            // leave E1 -> 250. Trailing NULs are trimmed from the FaultCode characters, and
            // entries whose code is then empty are skipped.
            Dictionary<string, uint> latest = new Dictionary<string, uint>();
            foreach (ILoggingSession session in Sessions)
            {
                foreach (LogEntry entry in session.LogEntries)
                {
                    string code = new string(entry.FaultCode).TrimEnd('\0');
                    if (code != string.Empty && (!latest.ContainsKey(code) || latest[code] < entry.UTCDateAndTime))
                    {
                        latest[code] = entry.UTCDateAndTime;
                    }
                }
            }
            JArray codes = new JArray();
            foreach (KeyValuePair<string, uint> code in latest)
            {
                // Date is the raw UTCDateAndTime number stored in the entry; with no codes the
                // reply carries an empty array.
                codes.Add(new JObject(new JProperty("Code", code.Key), new JProperty("Date", code.Value)));
            }
            return "62509," + messageID + ",001,001,000,{\"Mod\":\"Log\",\"FaultCodes\":" + codes.ToString(Newtonsoft.Json.Formatting.None) + "}";
        }

        private JObject ExtractMessage(string ic)
        {
            // Takes everything from the first '{' to the last '}', which drops the comma-separated
            // fields before the JSON body. With no brace at all, IndexOf gives -1 and Substring
            // throws.
            int begin = ic.IndexOf("{");
            int end = ic.LastIndexOf("}");
            string buffer = ic.Substring(begin, end - begin + 1);
            JObject jsonObject = JObject.Parse(buffer);

            return jsonObject;
        }

        private string ExtractMessageID(string data)
        {
            string message = string.Empty;
            // The message ID is the third comma-separated field, or empty when there are fewer
            // than three fields. For "a,b,17,001,{...}" the ID is "17".
            string[] splitted = data.Split(',');

            if (splitted.Count() > 2)
            {
                message = splitted[2];
            }

            return message;
        }
    }
}
