/*
 * Tests T2Transmitter against a simulated T2TransmitterDevice. Each test gets a fresh device and
 * host joined in both directions, with frames counted and command responses and feedback collected
 * under locks; the host's worker is stopped after each test. Request retries a host call until it
 * is accepted and waits for the frame it sends; Response and Error poll for the first matching
 * response or error feedback. Tests then check the decoded responses, the device's stored state,
 * or the error text produced when a reply carries an error code or a corrupted checksum.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CalbeRel.Transmitters;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TransmitterDevices;

namespace Tests.Transmitters
{
    [TestClass]
    public class T2TransmitterTests
    {
        private T2Transmitter t2;
        private T2TransmitterDevice device;
        private int framesSent;
        private readonly List<T2MessageResponse> responses = new List<T2MessageResponse>();
        private readonly List<Feedback> feedback = new List<Feedback>();

        [TestInitialize]
        public void JoinToDevice()
        {
            // The serial, model and firmware version given here are what the enquiry test expects
            // back; Frequency "8k" is what the settings test reads back unchanged.
            device = new T2TransmitterDevice("123456", "T2-10W", "1.02", new Dictionary<string, string> { { "Power", "3" }, { "Frequency", "8k" } });
            t2 = new T2Transmitter();
            // The count rises before delivery, so Request sees the frame even if the device does
            // not answer.
            t2.AddDataOutputEventHandler(data => { Interlocked.Increment(ref framesSent); device.dataInputCallback(data); });
            device.DataOutputEventHandler = t2.dataInputCallback;
            t2.AddCommandResponseEventHandler(r => { lock (responses) responses.Add(r); });
            t2.AddFeedBackEventHandler(f => { lock (feedback) feedback.Add(f); });
        }

        [TestCleanup]
        public void StopWorker()
        {
            // Each test creates its own host, so its worker is stopped here and does not outlive
            // the test.
            t2.StopThread();
        }

        private static bool WaitUntil(Func<bool> condition)
        {
            // Uses a 10-second limit instead of the default 20 seconds.
            return PicAn1310Tests.WaitUntil(condition, 10000);
        }

        /// <summary>
        /// Makes the call once the host is Idle (before that it refuses), then waits until the host sends.
        /// </summary>
        private void Request(Func<bool> call)
        {
            int sent = framesSent;
            Assert.IsTrue(WaitUntil(call), "host never idle");
            Assert.IsTrue(WaitUntil(() => framesSent > sent), "request never sent");
        }

        private T2MessageResponse Response(MessageTracker.MessageType type)
        {
            T2MessageResponse found = null;
            // found is assigned inside the lambda so the match escapes the poll; FirstOrDefault
            // takes the earliest response of that type.
            Assert.IsTrue(WaitUntil(() => { lock (responses) return (found = responses.FirstOrDefault(r => r.msgType == type)) != null; }), "no " + type + " response");
            return found;
        }

        private Feedback Error()
        {
            Feedback found = null;
            Assert.IsTrue(WaitUntil(() => { lock (feedback) return (found = feedback.FirstOrDefault(f => f.type == Feedback.Type.Error)) != null; }), "no error");
            return found;
        }

        private static string Value(T2MessageResponse response, string key)
        {
            // Single throws if the key is missing or repeated, so a duplicate setting also fails
            // the test.
            return ((List<Setting>)response.data).Single(s => s.key == key).value;
        }

        [TestMethod]
        public void EnquiryGivesModelSerialAndFirmwareVersion()
        {
            Request(t2.sendEnquiry);

            T2MessageResponse response = Response(MessageTracker.MessageType.Enquiry);
            Assert.AreEqual(T2MessageResponse.Type.keyValueList, response.dataType);
            Assert.AreEqual("T2-10W", Value(response, "Model"));
            Assert.AreEqual("123456", Value(response, "Serial"));
            Assert.AreEqual("1.02", Value(response, "FwVer"));
        }

        [TestMethod]
        public void SettingsAreSetCommittedAndReadBack()
        {
            Request(() => t2.setSettings(new List<Setting> { new Setting("Power", "5") }));
            // Waiting for the set reply keeps the commit from being sent before the setting has
            // reached the device.
            Response(MessageTracker.MessageType.SetSettings);
            Request(t2.sendCommit);
            Assert.IsTrue(WaitUntil(() => { lock (feedback) return feedback.Any(f => f.type == Feedback.Type.Control && f.message == "COMMIT_OK"); }));
            Assert.AreEqual("5", device.CommittedSettings["Power"]);

            List<Setting> readBack = new List<Setting> { new Setting("Power", ""), new Setting("Frequency", "") };
            Request(() => t2.getSettings(readBack));

            // getSettings fills the caller's list in place and hands that same list back as the
            // response data.
            Assert.AreSame(readBack, Response(MessageTracker.MessageType.GetSettings).data);
            Assert.AreEqual("5", readBack[0].value);
            Assert.AreEqual("8k", readBack[1].value);
        }

        [TestMethod]
        public void UserInfoIsSetAndReadBack()
        {
            // With index 1, the reply is "Unit 4", the part after the '/'.
            Request(() => t2.setUserInfo("Depot 7/Unit 4"));
            Request(() => t2.getUserInfo(1));

            T2MessageResponse response = Response(MessageTracker.MessageType.GetUserInfo);
            Assert.AreEqual(T2MessageResponse.Type.text, response.dataType);
            Assert.AreEqual("Unit 4", response.data);
        }

        [TestMethod]
        public void SelfTestGivesTheResultOfEachCircuit()
        {
            // Only this circuit is made to fail, so it alone should report "0".
            device.Induction33kOk = false;

            Request(t2.performSelfTest);

            T2MessageResponse response = Response(MessageTracker.MessageType.SelfTest);
            Assert.AreEqual("1", Value(response, "LED"));
            Assert.AreEqual("1", Value(response, "Induction8k"));
            Assert.AreEqual("0", Value(response, "Induction33k"));
            Assert.AreEqual("1", Value(response, "ConnectionCircuit"));
        }

        [TestMethod]
        public void LogonAndExitReachTheDevice()
        {
            Request(() => t2.sendLogon(2));
            Assert.IsTrue(WaitUntil(() => device.LogonLevel == 2));
            Request(t2.sendExit);
            Assert.IsTrue(WaitUntil(() => device.LogonLevel == 0));
            lock (feedback) Assert.IsFalse(feedback.Any(f => f.type == Feedback.Type.Error));
        }

        [TestMethod]
        public void ErrorCodeInAReplyIsReportedAsAnError()
        {
            Request(() => t2.setUserInfo("Depot 7"));
            // Only one part is stored, so index 3 makes the device reply with an error code and no
            // response is raised.
            Request(() => t2.getUserInfo(3));

            StringAssert.Contains(Error().message, "Error <InvalidPayload> in state_GetUserInfo");
            lock (responses) Assert.AreEqual(0, responses.Count);
        }

        [TestMethod]
        public void ReplyWithBadChecksumIsReportedAsAnError()
        {
            // line noise flips one bit of the first payload character of the reply
            device.DataOutputEventHandler = data => { data[17] ^= 0x01; t2.dataInputCallback(data); };

            Request(t2.sendEnquiry);

            StringAssert.Contains(Error().message, "Error <RecvdInvalidChecksum> in state_Enquiry");
            lock (responses) Assert.AreEqual(0, responses.Count);
        }

        [TestMethod]
        public void WorkerStoppedAndStartedAgainAnswersAnEnquiry()
        {
            // Stopping and restarting the same instance must leave it able to send and decode
            // again.
            t2.StopThread();
            t2.StartThread();

            Request(t2.sendEnquiry);

            Assert.AreEqual("123456", Value(Response(MessageTracker.MessageType.Enquiry), "Serial"));
        }
    }
}
