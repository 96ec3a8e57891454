/*
 * Checks that SerialPortChannel.connect returns false, and leaves IsOpen false, for a random
 * temp-path port name that cannot open, with settings appended after a comma.
 */
using System.IO;
using CalbeRel.Transmitters;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests.Transmitters
{
    [TestClass]
    public class SerialPortChannelTests
    {
        [TestMethod]
        public void ConnectToAPortThatDoesNotOpenFails()
        {
            string missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            SerialPortChannel serial = new SerialPortChannel();

            Assert.IsFalse(serial.connect(missing + ",38400,n,8,1"));
            Assert.IsFalse(serial.IsOpen);
        }
    }
}
