/*
 * Provides a logging data model that comes pre-filled with one session, so the simulation has
 * logged data to serve without a device attached. The constructor adds a session whose header
 * holds fixed sample details and whose twenty log entries come from LogEntryGenerator, and stores
 * it in the inherited Sessions collection.
 */
using System;
using CalbeRel.Locators.I2.Csv;
using Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging.Simulations;
using CalbeRel.Locators.I2.Csv.Enumerations;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging.Simulations
{
    public class SimulatedLoggingDataModel : LoggingDataModel
    {
        public SimulatedLoggingDataModel()
        {
            AddSessions();
        }

        private void AddSessions()
        {
            var loggingSession = new LoggingSession();

            var sessionID = new SessionID();

            sessionID.CalibrationDue = UnixTime.Instance.ConvertTo(new DateTime(2020, 2, 1));
            sessionID.FileLength = 12345;
            sessionID.MaintenanceScheduler = MaintenanceScheduler.ON;
            // This session date equals the start time given to the log entries below, so the first
            // entry has the same time.
            sessionID.SessionDateAndTime = UnixTime.Instance.ConvertTo(new DateTime(2017, 2, 1));
            // The transfer and UTC times come from the clock, so they differ on every run while
            // the other header values stay fixed.
            sessionID.TransferDateAndTime = UnixTime.Instance.ConvertTo(DateTime.Now);
            sessionID.UTCDateAndTime = UnixTime.Instance.ConvertTo(DateTime.Now);
            // Uses the same zone index as the inventory model's default TimeZone.
            sessionID.UTCTimeZone = 10;
            "Company Name".ToCharArray().CopyTo(sessionID.CompanyName, 0);
            "01234567890".ToCharArray().CopyTo(sessionID.CompanyTelephone, 0);
            "https://companywebaddress.example".ToCharArray().CopyTo(sessionID.CompanyWebAddress, 0);
            "someone@somewhere.example".ToCharArray().CopyTo(sessionID.Email, 0);
            "DD220 SMART".ToCharArray().CopyTo(sessionID.Model, 0);
            "Some general information".ToCharArray().CopyTo(sessionID.Notes, 0);
            "123456".ToCharArray().CopyTo(sessionID.SerialNumber, 0);
            "12345678901".ToCharArray().CopyTo(sessionID.UserTelephone, 0);

            loggingSession.SessionID = sessionID;

            var logEntrygenerator = new LogEntryGenerator();

            // Twenty entries, the first at the session date and each one 1 later than the one
            // before.
            var logEntries =
                logEntrygenerator.CreateLogEntries(20, UnixTime.Instance.ConvertTo(new DateTime(2017, 2, 1)), 1);

            loggingSession.LogEntries = logEntries;

            // Appends to the inherited Sessions, so each new instance adds exactly one session.
            Sessions.Add(loggingSession);
        }
    }
}
