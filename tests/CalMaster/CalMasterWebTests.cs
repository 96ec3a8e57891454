using System;
using System.Net;
using System.Threading.Tasks;
using CalMasterStandIn;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Selmedex;

namespace Tests.CalMaster
{
    [TestClass]
    public class CalMasterWebTests
    {
        /// <summary>
        /// Shared by every test in the class; created once in StartServer and disposed once in
        /// StopServer.
        /// </summary>
        static CalMasterServer server;

        [ClassInitialize]
        public static void StartServer(TestContext context)
        {
            server = new CalMasterServer();
            CalMasterSettings.BaseAddress = server.BaseAddress;
        }

        [ClassCleanup]
        public static void StopServer()
        {
            server.Dispose();
        }

        /// <summary>
        /// Runs the request on the thread pool: a synchronization context left on the test thread
        /// (by a WinForms test) would never run the awaited continuations.
        /// </summary>
        static void Run(Func<Task> request)
        {
            // Wait returns false after 30 seconds, which fails the assert with the message given.
            // An exception thrown by the request comes back out of Wait wrapped in an
            // AggregateException, so it also fails the test.
            Assert.IsTrue(Task.Run(request).Wait(TimeSpan.FromSeconds(30)), "no answer in time");
        }

        static HttpStatusCode? Register(string userName, string email)
        {
            DXShieldCalMasterUserRegistration registration = new DXShieldCalMasterUserRegistration();
            // The last argument, "secret1", is the password that the validator calls below log in
            // with.
            Run(() => registration.RunAsync(email, "Ann", "Smith", userName, "Acme", "1 Road", "", "", "UK", "secret1"));
            // The null-conditional gives null when no response message was kept, which is how the
            // tests see a refused registration.
            return registration.ResponseMessage?.StatusCode;
        }

        [TestMethod]
        public void RegisteredUserLogsInByNameOrEmailWithItsPasswordOnlyAndHasNoCredits()
        {
            Assert.AreEqual(HttpStatusCode.OK, Register("ann", "ann@example.com"));
            // Same user name, different e-mail address: the server refuses it, so no response
            // message is kept.
            Assert.IsNull(Register("ann", "other@example.com"), "a taken user name");

            DXShieldCalMasterUserValidator validator = new DXShieldCalMasterUserValidator();
            Run(() => validator.RunAsync("ann", "secret1"));
            Assert.AreEqual(HttpStatusCode.OK, validator.ResponseMessage.StatusCode);

            validator = new DXShieldCalMasterUserValidator();
            Run(() => validator.RunAsync("ann", "wrong12"));
            // A wrong password gives no response message at all, not an OK or error status.
            Assert.IsNull(validator.ResponseMessage);

            // The login window signs in with the e-mail address
            validator = new DXShieldCalMasterUserValidator();
            Run(() => validator.RunAsync("ann@example.com", "secret1"));
            // Shows the server accepts the e-mail address in place of the user name.
            Assert.AreEqual(HttpStatusCode.OK, validator.ResponseMessage.StatusCode);

            validator = new DXShieldCalMasterUserValidator();
            Run(() => validator.RunAsync("ann@example.com", "wrong12"));
            Assert.IsNull(validator.ResponseMessage);

            DXShieldCalMasterGetCreditBalance balance = new DXShieldCalMasterGetCreditBalance();
            Run(() => balance.RunAsync("ann"));
            Assert.AreEqual(HttpStatusCode.OK, balance.ResponseMessage.StatusCode);
            // A new account starts with no credits.
            Assert.AreEqual(0, balance.NumberOfCredits);
        }

        [TestMethod]
        public void ForgottenDetailsAreAnsweredForARegisteredEmailOnly()
        {
            Register("bob", "bob@example.com");

            DXShieldCalMasterForgotDetails known = new DXShieldCalMasterForgotDetails();
            Run(() => known.RunAsync("bob@example.com"));
            Assert.AreEqual(HttpStatusCode.OK, known.ResponseMessage.StatusCode);

            DXShieldCalMasterForgotDetails unknown = new DXShieldCalMasterForgotDetails();
            Run(() => unknown.RunAsync("nobody@example.com"));
            // An e-mail address that was never registered gets no response message.
            Assert.IsNull(unknown.ResponseMessage);
        }
    }
}
