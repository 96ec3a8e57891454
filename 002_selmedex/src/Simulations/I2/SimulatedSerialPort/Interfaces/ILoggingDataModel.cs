/*
 * Simulated log store: the full list of sessions, the subset inside a query range given as uint
 * Unix times, and flags for open queries. HandleLoggingMessage answers a message through the
 * response reference, converting between uint and DateTime with the converter it is given. Each
 * session holds log entries and an entry index next to GetNextLogEntry.
 */
using System.Collections.Generic;
using Selmedex.Interfaces;
using CalbeRel.Locators.I2.Csv;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces
{
    public interface ILoggingDataModel
    {
        List<string> LogFiles { get; set; }
        uint QueryEndUnixTime { get; set; }
        bool QueryOpened { get; set; }
        uint QueryStartUnixTime { get; set; }
        int SessionIndex { get; set; }
        List<ILoggingSession> Sessions { get; set; }
        List<ILoggingSession> SessionsInQueryRange { get; set; }
        bool SessionsQueryOpened { get; set; }

        void HandleLoggingMessage(string ic, ref string response, ITimeConverter<uint, System.DateTime> timeConverter);
    }

    public interface ILoggingSession
    {
        List<LogEntry> LogEntries { get; set; }
        int LogEntryIndex { get; set; }
        SessionID SessionID { get; set; }
        string SessionName { get; }

        string GetNextLogEntry();
    }
}
