using CalbeRel.Locators.I2.Csv;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging
{
    public class LoggingSession : ILoggingSession
    {
        public LoggingSession() {
            this.SessionID = new SessionID();
            this.LogEntries = new List<LogEntry>();
            this.LogEntryIndex = 0;
        }

        public SessionID SessionID { get; set; }
        public string SessionName { get => SessionID.ConvertToBase64(); }
        public List<LogEntry> LogEntries { get; set; }
        public int LogEntryIndex { get; set; }

        /// <summary>
        /// Returns an empty string once every entry has been read; opening the session again sets
        /// the index back to the first entry.
        /// </summary>
        public string GetNextLogEntry() {
            string response = string.Empty;
            if (LogEntryIndex < this.LogEntries.Count)
            {
                response = LogEntries[LogEntryIndex].ConvertToBase64();
                this.LogEntryIndex++;
            }
            return response;
        }
    }
}
