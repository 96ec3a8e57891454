/*
 * Checks that disconnecting the transmitter clears the serial port's output handler before the
 * model lets go of the port.
 */
using CalbeRel.Transmitters;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Selmedex.DataModels;

namespace Tests.Connect
{
    [TestClass]
    public class T2DataModelTests
    {
        [TestMethod]
        public void DisconnectTransmitterUnhooksThePortBeforeDroppingIt()
        {
            T2DataModel model = new T2DataModel(null);
            SerialPortChannel port = model.TransmitterSerial;
            // Wires the port to the T2 input as a live connection would, so the test can see the
            // handler being removed.
            port.DataOutputEventHandler = model.T2.dataInputCallback;

            model.DisconnectTransmitter();

            // The local still holds the port after the model dropped it, so its handler can be
            // checked here.
            Assert.IsNull(port.DataOutputEventHandler);
            Assert.IsNull(model.TransmitterSerial);
        }
    }
}
