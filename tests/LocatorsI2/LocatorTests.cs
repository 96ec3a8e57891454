/*
 * Exercises the I2 Locator class through a SimulatedLocator, using its Locator, Model, Controller,
 * Port, Feedback and Verifications members. Most tests send a request through sim.Locator and then
 * take the matching response with sim.Next for that message type, or wait on the simulator's model
 * or collections with sim.Wait. Replies carry settings lists, JSON strings, numbers or
 * dictionaries in their data. The log tests follow the query order: list sessions, step through
 * them, finalize, then open one session and step through its entries. The last test builds a
 * Locator on its own with collecting handlers and feeds it framed bytes directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CalbeRel.Locators.I2;
using CalbeRel.Locators.I2.Csv;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging;
using Setting = CalbeRel.Transmitters.Setting;

namespace Tests.LocatorsI2
{
    [TestClass]
    public class LocatorTests
    {
        /// <summary>
        /// Fails the test unless exactly one setting has the key, then returns that setting's
        /// value.
        /// </summary>
        private static string Value(List<Setting> settings, string key)
        {
            return settings.Single(s => s.key == key).value;
        }

        [TestMethod]
        public void LogonAndEnquiryGiveModelSerialAndFirmware()
        {
            SimulatedLocator sim = new SimulatedLocator();
            // Login and enquiry are both sent before any reply is taken, and the replies are then
            // taken in that same order.
            sim.Locator.logIn("user", "pwd");
            sim.Locator.enquiry();

            sim.Next(MessageTracker.MessageType.Login);
            I2MessageResponse enquiry = sim.Next(MessageTracker.MessageType.Enquiry);
            Assert.AreEqual(I2MessageResponse.Type.Settings, enquiry.dataType);
            List<Setting> settings = (List<Setting>)enquiry.data;
            Assert.AreEqual("DD220", Value(settings, "Dev"));
            Assert.AreEqual("00097", Value(settings, "S/N"));
            Assert.AreEqual("SPR.004.LOG", Value(settings, "Firmware"));
            // SysTime is Unix seconds; the simulator's clock must read 10 June 2011 15:24:16.
            Assert.AreEqual(new DateTime(2011, 6, 10, 15, 24, 16), UnixTime.convertFromUnix(uint.Parse(Value(settings, "SysTime"))));
        }

        [TestMethod]
        public void LocatorInformationSetThenReadBack()
        {
            SimulatedLocator sim = new SimulatedLocator();
            // LocInfo is one JSON object passed as the value of a single setting and parsed back
            // with JObject on the way out.
            string owner = "{\"CoName\":\"Acme\",\"CoHlpURL\":\"acme.example\",\"CoPhone\":\"01632 960002\",\"CoMail\":\"a@acme.example\",\"UsName\":\"Jo\",\"UsPhone\":\"01632 960002\",\"Info\":\"Information\"}";
            sim.Locator.setInventory(new List<Setting> { new Setting("LocInfo", owner) });
            sim.Next(MessageTracker.MessageType.Set_Inventory);

            // A get request names its keys with empty values and the reply fills them in; TimeZone
            // is read back as "10" although this test never sets it.
            List<Setting> chunk = new List<Setting> { new Setting("LocInfo", ""), new Setting("TimeZone", "") };
            sim.Locator.getInventory(chunk);
            List<Setting> read = (List<Setting>)sim.Next(MessageTracker.MessageType.Get_Inventory).data;

            JObject info = JObject.Parse(Value(read, "LocInfo"));
            Assert.AreEqual("Acme", (string)info["CoName"]);
            Assert.AreEqual("Jo", (string)info["UsName"]);
            Assert.AreEqual("10", Value(read, "TimeZone"));
        }

        [TestMethod]
        public void ConfigurationItemsSetThenReadBack()
        {
            SimulatedLocator sim = new SimulatedLocator();
            // As the alert settings are sent: "true"/"false" and the enum number in one list.
            sim.Locator.setConfig(new List<Setting> { new Setting("SwingAlert", "false"), new Setting("HazardStrike", "1") });
            sim.Next(MessageTracker.MessageType.Set_Configuration);

            // HealthCheckReminderMode and CalCheck are not set here, so the values read back are
            // the simulator's own.
            List<Setting> chunk = new List<Setting> { new Setting("SwingAlert", ""), new Setting("HazardStrike", ""), new Setting("HealthCheckReminderMode", ""), new Setting("CalCheck", "") };
            sim.Locator.getConfig(chunk);
            List<Setting> read = (List<Setting>)sim.Next(MessageTracker.MessageType.Get_Configuration).data;

            Assert.AreEqual("false", Value(read, "SwingAlert"));
            Assert.AreEqual("1", Value(read, "HazardStrike"));
            Assert.AreEqual("1", Value(read, "HealthCheckReminderMode"));
            Assert.AreEqual("false", Value(read, "CalCheck"));
        }

        [TestMethod]
        public void TimeZoneAndBluetoothStringReachTheSimulator()
        {
            SimulatedLocator sim = new SimulatedLocator();
            // An offset of -4hr 10min is refused and -4hr 00min is accepted; the model then holds
            // 9 as its time zone.
            Assert.IsFalse(sim.Locator.SetUTCTimeZone("-4hr 10min"));
            Assert.IsTrue(sim.Locator.SetUTCTimeZone("-4hr 00min"));
            sim.Locator.SetCustomBluetoothString("DV,SN");

            sim.Next(MessageTracker.MessageType.Set_UTC_TimeZone);
            Assert.AreEqual(9, sim.Model.Inventory.TimeZone);
            // No reply type is awaited for the Bluetooth string, so the test waits on the model's
            // configuration itself.
            sim.Wait(() => sim.Model.Configuration.CustomBluetoothString == "DV,SN");
            Assert.AreEqual("DV,SN", sim.Model.Configuration.CustomBluetoothString);
        }

        [TestMethod]
        public void LogoWriteRunsToFileWriteFinished()
        {
            SimulatedLocator sim = new SimulatedLocator();
            string logo = Path.GetTempFileName();
            // A 240 x 240 native image: 8-byte header and two bytes per pixel.
            byte[] image = new byte[8 + (240 * 240 * 2)];
            for (int i = 0; i < image.Length; i++)
            {
                // The bytes follow i * 7 wrapped to a byte, so the image has varied content
                // instead of a constant fill.
                image[i] = (byte)(i * 7);
            }
            File.WriteAllBytes(logo, image);

            sim.Locator.writeFile(new List<FileTransferPair> { new FileTransferPair(logo, "logo.nat") });

            // Feedback is filled on another thread, so it is read under its lock both while
            // waiting and while asserting.
            sim.Wait(() => { lock (sim.Feedback) return sim.Feedback.Any(f => f.message == "FILEWRITE_FIN"); });
            lock (sim.Feedback)
            {
                Assert.AreEqual(Feedback.Type.Complete, sim.Feedback.Last().type);
                Assert.AreEqual("FILEWRITE_FIN", sim.Feedback.Last().message);
                // The last progress message must report 100 percent, the final message must be
                // FILEWRITE_FIN of type Complete, and no error may appear anywhere.
                Assert.AreEqual(100, sim.Feedback.Last(f => f.message == "FILEWRITE_PROG").progressPercent);
                Assert.IsFalse(sim.Feedback.Any(f => f.type == Feedback.Type.Error));
            }
            // The controller must be back to no transfer once the write has finished.
            Assert.AreEqual(Selmedex.Simulations.I2.SimulatedSerialPort.SimulationController.TransferMode.NONE, sim.Controller.Mode);
            File.Delete(logo);
        }

        [TestMethod]
        public void LogSpanGivesTheDatesLogged()
        {
            SimulatedLocator sim = new SimulatedLocator();
            sim.Locator.getLogSpan();

            // The simulator's log header span starts and ends on 1 February 2017.
            List<Setting> span = (List<Setting>)sim.Next(MessageTracker.MessageType.Get_LogHdr).data;
            Assert.AreEqual(new DateTime(2017, 2, 1), DateTime.Parse(Value(span, "StartDate")));
            Assert.AreEqual(new DateTime(2017, 2, 1), DateTime.Parse(Value(span, "EndDate")));
        }

        [TestMethod]
        public void SessionsInDateRangeAreListedAndAQueryCanBeRunAgain()
        {
            SimulatedLocator sim = new SimulatedLocator();
            // The second round is the query after a finalized one.
            for (int round = 0; round < 2; round++)
            {
                sim.Locator.getLogSessions(new DateTime(2017, 1, 1), new DateTime(2017, 3, 1));
                // The 2017 range gives 0. Stepping then returns one session whose Data object
                // holds a single property with value 20, and the next step returns ErrorNumber 7,
                // which ends the list.
                Assert.AreEqual(0, sim.Next(MessageTracker.MessageType.Request_Log_Sessions).data);
                sim.Locator.getNextLogSession();
                JObject session = JObject.Parse((string)sim.Next(MessageTracker.MessageType.Request_Next_Log_Session).data);
                Assert.AreEqual(0, (int)session["ErrorNumber"]);
                Assert.AreEqual(20, (int)((JObject)session["Data"]).Properties().Single().Value);
                sim.Locator.getNextLogSession();
                JObject end = JObject.Parse((string)sim.Next(MessageTracker.MessageType.Request_Next_Log_Session).data);
                Assert.AreEqual(7, (int)end["ErrorNumber"]);
                // Finalizing ends the query; the second round checks that the same range can be
                // listed and stepped again with the same results.
                sim.Locator.finalizeLogQuery();
                sim.Next(MessageTracker.MessageType.Request_Finalize_Log_Query);
            }

            // The default model has no session in 2018, and that range answers 18; the next test
            // adds a 2018 session and gets 0.
            sim.Locator.getLogSessions(new DateTime(2018, 1, 1), new DateTime(2018, 3, 1));
            Assert.AreEqual(18, sim.Next(MessageTracker.MessageType.Request_Log_Sessions).data);
        }

        [TestMethod]
        public void OpeningALogLeavesTheSessionQueryWhereItWas()
        {
            SimulatedLocator sim = new SimulatedLocator();
            // A session dated 1 February 2018 is added so the 2018 range has exactly one match.
            LoggingSession later = new LoggingSession();
            later.SessionID.SessionDateAndTime = Selmedex.Simulations.I2.SimulatedSerialPort.UnixTime.Instance.ConvertTo(new DateTime(2018, 2, 1));
            sim.Model.Logging.Sessions.Add(later);

            sim.Locator.getLogSessions(new DateTime(2018, 1, 1), new DateTime(2018, 3, 1));
            Assert.AreEqual(0, sim.Next(MessageTracker.MessageType.Request_Log_Sessions).data);
            // Opening a session between listing and stepping must not move the session cursor: the
            // next session returned is still the added one.
            sim.Locator.openQueryForSession(later.SessionName);
            Assert.AreEqual(0, (int)JObject.Parse((string)sim.Next(MessageTracker.MessageType.Request_Open_Log_Session).data)["ErrorNumber"]);
            sim.Locator.getNextLogSession();
            JObject session = JObject.Parse((string)sim.Next(MessageTracker.MessageType.Request_Next_Log_Session).data);
            Assert.AreEqual(0, (int)session["ErrorNumber"]);
            Assert.AreEqual(later.SessionName, ((JObject)session["Data"]).Properties().Single().Name);
        }

        [TestMethod]
        public void SessionDownloadedAndDecodedEqualsTheSimulators()
        {
            SimulatedLocator sim = new SimulatedLocator();
            sim.Locator.getLogSessions(new DateTime(2017, 1, 1), new DateTime(2017, 3, 1));
            sim.Next(MessageTracker.MessageType.Request_Log_Sessions);
            sim.Locator.getNextLogSession();
            JObject next = JObject.Parse((string)sim.Next(MessageTracker.MessageType.Request_Next_Log_Session).data);
            // The session name is the single property name inside Data.
            string sessionName = ((JObject)next["Data"]).Properties().Single().Name;
            sim.Locator.finalizeLogQuery();
            sim.Next(MessageTracker.MessageType.Request_Finalize_Log_Query);

            // As the download does it: open the session after the query is finalized.
            sim.Locator.openQueryForSession(sessionName);
            Assert.AreEqual(0, (int)JObject.Parse((string)sim.Next(MessageTracker.MessageType.Request_Open_Log_Session).data)["ErrorNumber"]);
            SessionID header = new SessionID();
            List<LogEntry> rows = new List<LogEntry>();
            JObject entry;
            // Entries are pulled until ErrorNumber is non-zero. LogHdr replies carry the session
            // header in base64, while LogRow replies carry whole 56-byte rows back to back, so a
            // 112-byte block gives two entries and any tail shorter than 56 bytes is skipped.
            do
            {
                sim.Locator.getNextLogEntry();
                entry = JObject.Parse((string)sim.Next(MessageTracker.MessageType.Request_Next_Log_Entry).data);
                if ((string)entry["NextLogEntry"] == "LogHdr")
                {
                    header.ConvertFromBase64((string)entry["Data"]);
                }
                else if ((string)entry["NextLogEntry"] == "LogRow")
                {
                    byte[] bytes = Convert.FromBase64String((string)entry["Data"]);
                    for (int offset = 0; offset + 56 <= bytes.Length; offset += 56)
                    {
                        LogEntry row = new LogEntry();
                        row.ReadLogEntryFromByteArray(bytes.Skip(offset).Take(56).ToArray());
                        rows.Add(row);
                    }
                }
            }
            while ((int)entry["ErrorNumber"] == 0);

            // The loop must stop on 7, the same end marker as the session list; the decoded header
            // and every row must re-encode to the simulator's own base64.
            Assert.AreEqual(7, (int)entry["ErrorNumber"]);
            var simulated = sim.Model.Logging.Sessions[0];
            Assert.AreEqual(simulated.SessionID.ConvertToBase64(), header.ConvertToBase64());
            Assert.AreEqual(simulated.LogEntries.Count, rows.Count);
            for (int i = 0; i < rows.Count; i++)
            {
                Assert.AreEqual(simulated.LogEntries[i].ConvertToBase64(), rows[i].ConvertToBase64());
            }
        }

        [TestMethod]
        public void CalibrationVerificationRunsToDoneAndIsRecorded()
        {
            SimulatedLocator sim = new SimulatedLocator();
            // Together with the second taken off in the final check, the recorded date may be up
            // to two seconds before the verification started.
            DateTime started = DateTime.Now.AddSeconds(-1);
            sim.Locator.startCalVerify();

            // Verifications grows on another thread, so it is read under its lock; the wait ends
            // once the last result's last phase is Done.
            Func<CalibrationVerificationResults> last = () => { lock (sim.Verifications) return sim.Verifications.LastOrDefault(); };
            sim.Wait(() => last() != null && last().Phases.Count > 0 && last().Phases.Last().Name == "Done");
            CalibrationVerificationResults results = last();
            Assert.AreEqual("Done", results.Phases.Last().Name);
            // Eight passing phases are expected across the 8kHz and 33kHz readings, every
            // peripheral must read "pass" and exactly two factory values must be present.
            Assert.AreEqual(8, results.Phases.Count(p => p.Reading.Outcome == "Pass" && (p.Reading.Frequency == "8kHz" || p.Reading.Frequency == "33kHz")));
            Assert.IsTrue(results.Peripherals.Values.All(v => v == "pass"));
            Assert.AreEqual(2, results.FactoryValues.Count);

            sim.Locator.GetLastCalVerificationDate();
            // The calibration records come back as a dictionary of JSON tokens, and LastGoodDate
            // inside CalVerifyInfo is Unix seconds.
            Dictionary<string, JToken> record = (Dictionary<string, JToken>)sim.Next(MessageTracker.MessageType.GET_CALIBRECORDS).data;
            Assert.IsTrue(UnixTime.convertFromUnix((uint)record["CalVerifyInfo"]["LastGoodDate"]) >= started.AddSeconds(-1));
        }

        [TestMethod]
        public void SessionWrittenByCsvManagerReadsBackWithTheSameEntries()
        {
            SimulatedLocator sim = new SimulatedLocator();
            var simulated = sim.Model.Logging.Sessions[0];
            // The writer's fixed patterns are this culture's: dd/MM/yyyy, HH:mm:ss and ','.
            CultureInfo culture = new CultureInfo("en-GB", false);
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            culture.DateTimeFormat.LongTimePattern = "HH:mm:ss";
            culture.TextInfo.ListSeparator = ",";
            string file = Path.GetTempFileName();
            // The first simulated session is written with that culture, and the file must not
            // contain any NUL character.
            Tests.Csv.ImportedActivities.WriteDDCsv(file, simulated.SessionID, simulated.LogEntries, culture);

            Assert.IsFalse(File.ReadAllText(file).Contains('\0'));
            SessionID session = new SessionID();
            List<LogEntry> entries = new List<LogEntry>();
            // CsvManager fills the header and entries through ref parameters using the same
            // culture. The serial must come back as 123456, the time zone must match, and each
            // entry's time, depth and battery must match the simulator's.
            Assert.IsTrue(new CsvManager().ReadCSVFile(file, ref session, ref entries, culture));
            Assert.AreEqual("123456", new string(session.SerialNumber));
            Assert.AreEqual(simulated.SessionID.UTCTimeZone, session.UTCTimeZone);
            Assert.AreEqual(simulated.LogEntries.Count, entries.Count);
            for (int i = 0; i < entries.Count; i++)
            {
                Assert.AreEqual(simulated.LogEntries[i].UTCDateAndTime, entries[i].UTCDateAndTime);
                Assert.AreEqual(simulated.LogEntries[i].Depth, entries[i].Depth);
                Assert.AreEqual(simulated.LogEntries[i].BatteryPercentage, entries[i].BatteryPercentage);
            }
            File.Delete(file);
        }

        [TestMethod]
        public void TimeZoneOffsetsFollowTheSessionLabels()
        {
            CsvManager manager = new CsvManager();
            // Every label is checked against the offset table under the same key, with the label
            // as the failure message.
            foreach (KeyValuePair<int, string> zone in new SessionID().UTCTimeZones)
            {
                // "-3hr 30min" is -(3 * 3600 + 30 * 60) seconds.
                string[] parts = zone.Value.TrimStart('+', '-').Replace("min", "").Split(new[] { "hr " }, StringSplitOptions.None);
                int seconds = (int.Parse(parts[0]) * 3600) + (int.Parse(parts[1]) * 60);
                Assert.AreEqual(zone.Value.StartsWith("-") ? -seconds : seconds, manager.UTCTimeZoneOffsetsInSeconds[zone.Key], zone.Value);
            }
        }

        [TestMethod]
        public void SimulatorStillAnswersAfterAFrameItCannotRead()
        {
            SimulatedLocator sim = new SimulatedLocator();
            // A log request without its JSON object.
            sim.Port.DataInputCallback(Encoding.ASCII.GetBytes(Locator.wrapMessage("62509,001,001,001,000,Log")));

            // An enquiry sent after the unreadable frame must still get a settings reply.
            sim.Locator.enquiry();
            Assert.AreEqual(I2MessageResponse.Type.Settings, sim.Next(MessageTracker.MessageType.Enquiry).dataType);
        }

        [TestMethod]
        public void ReplyWithBadChecksumIsDroppedAndASplitReplyIsReassembled()
        {
            List<byte[]> sent = new List<byte[]>();
            List<I2MessageResponse> responses = new List<I2MessageResponse>();
            List<Feedback> feedback = new List<Feedback>();
            // Sent frames, responses and feedback are collected under locks because they arrive on
            // the locator's own thread; the fourth handler ignores its arguments.
            Locator locator = new Locator("Locator1", 10000, true);
            locator.SetupHandlers(b => { lock (sent) sent.Add(b); }, r => { lock (responses) responses.Add(r); }, f => { lock (feedback) feedback.Add(f); }, (s, c) => { });
            locator.getLogSessions(new DateTime(2017, 1, 1), new DateTime(2017, 3, 1));
            SpinWait.SpinUntil(() => { lock (sent) return sent.Count > 0; }, 10000);
            // The message id is the third comma-separated field of the first frame sent, and the
            // reply reuses it so that it answers the pending request.
            string messageId = Encoding.ASCII.GetString(sent[0]).Split(',')[2];

            byte[] reply = Encoding.ASCII.GetBytes(Locator.wrapMessage("62509," + messageId + ",001,001,018,"));
            byte[] corrupt = (byte[])reply.Clone();
            // Flipping the low bit of the second-to-last byte alters the frame; the test expects
            // feedback starting with "checksum fail" and no response from it.
            corrupt[corrupt.Length - 2] ^= 0x01;
            locator.dataInputCallback(corrupt);
            SpinWait.SpinUntil(() => { lock (feedback) return feedback.Count > 0; }, 10000);
            // The intact reply then arrives in two chunks split after 10 bytes and must yield
            // exactly one response, whose data is 18.
            locator.dataInputCallback(reply.Take(10).ToArray());
            locator.dataInputCallback(reply.Skip(10).ToArray());
            SpinWait.SpinUntil(() => { lock (responses) return responses.Count > 0; }, 10000);

            Assert.IsTrue(feedback[0].message.StartsWith("checksum fail"));
            Assert.AreEqual(1, responses.Count);
            Assert.AreEqual(18, responses[0].data);
            // The test created this locator itself, so it stops the locator's thread at the end.
            locator.StopThread();
        }
    }
}
