/*
 * Runs the I2 Locator driver against a SimulatedSerialPort that has a SimulationController behind
 * it, and collects what the driver reports so tests can wait for it. The constructor builds the
 * controller, attaches the driver's handlers, routes the port's output into the driver, connects
 * the port and starts the driver's thread, in that order. Responses, feedback and verification
 * results arrive on other threads, so each is added under a lock on its own list. Next takes
 * matching responses one at a time, polling through Wait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CalbeRel.Locators.I2;
using Selmedex.Simulations.I2.SimulatedSerialPort;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels;

namespace Tests.LocatorsI2
{
    /// <summary>
    /// The I2 driver joined to the project's simulator as the program joins them: the locator's
    /// output goes into the simulated port, the port's output back into the locator.
    /// </summary>
    internal class SimulatedLocator
    {
        public readonly SimulatedSerialPort Port = new SimulatedSerialPort();
        public readonly SimulatedDataModel Model = new SimulatedDataModel();
        public readonly Locator Locator = new Locator("Locator1", 10000, false);
        public readonly SimulationController Controller;
        public readonly List<I2MessageResponse> Responses = new List<I2MessageResponse>();
        public readonly List<Feedback> Feedback = new List<Feedback>();
        public readonly List<CalibrationVerificationResults> Verifications = new List<CalibrationVerificationResults>();

        public SimulatedLocator()
        {
            Controller = new SimulationController(Port, Model, UnixTime.Instance, new CheckSumCalculator(), 5);
            // Each handler locks its list because tests read the same lists from their own thread;
            // the last handler ignores what it is given.
            Locator.SetupHandlers(Port.DataInputCallback, r => { lock (Responses) Responses.Add(r); }, f => { lock (Feedback) Feedback.Add(f); }, (s, c) => { });
            Locator.AddCalibrationVerificationResultsEventHandler(v => { lock (Verifications) Verifications.Add(v); });
            // This closes the loop: the driver writes through Port.DataInputCallback, and the
            // port's output comes back in through the driver's dataInputCallback.
            Port.ConnectDataOutputHandler(Locator.dataInputCallback);
            Port.Connect("COM16,115200,n,8,1");
            Locator.StartThread();
        }

        /// <summary>
        /// Waits (at most 10 s) for the next response of this type after the ones already taken.
        /// </summary>
        public I2MessageResponse Next(MessageTracker.MessageType type)
        {
            I2MessageResponse found = null;
            Wait(() =>
            {
                lock (Responses)
                {
                    // The earliest response of the type is taken and removed, so repeated calls
                    // return the following ones in order; when none is found, removing null
                    // changes nothing.
                    found = Responses.FirstOrDefault(r => r.msgType == type);
                    Responses.Remove(found);
                }
                return found != null;
            });
            Assert(found != null, "no " + type + " response");
            return found;
        }

        public void Wait(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // This polls every 5 ms for up to 10 s and returns silently on timeout, so a caller
            // has to check its condition itself, as Next does.
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(5);
            }
        }

        private static void Assert(bool condition, string message)
        {
            // The private method is named Assert, so the framework class needs its full name here.
            Microsoft.VisualStudio.TestTools.UnitTesting.Assert.IsTrue(condition, message);
        }
    }
}
