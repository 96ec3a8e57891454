namespace Selmedex.DataModels
{
    using CalbeRel.Transmitters;

    public partial class T2DataModel
    {
        /// <summary>
        /// Opens a new port (e.g. "COM3,38400,n,8,1"), because DisconnectTransmitter leaves none, and
        /// joins its bytes to the bootloader for a firmware download, else to the transmitter,
        /// whose enquiry is then sent. The result is that of SerialPortChannel.connect.
        /// </summary>
        public bool ConnectToTransmitter(string portSetup, bool bootloader)
        {
            this.TransmitterSerial = new SerialPortChannel();
            bool ok = this.TransmitterSerial.connect(portSetup);

            if (bootloader)
            {
                this.TransmitterSerial.DataOutputEventHandler = bootLoader.dataInputCallback;
                bootLoader.DataOutputEventHandler = this.TransmitterSerial.dataInputCallback;
                bootLoader.FeedbackEventHandler = this.T2BootLoaderEvent;
            }
            else
            {
                this.TransmitterSerial.DataOutputEventHandler = this.T2.dataInputCallback;
                this.T2.AddDataOutputEventHandler(this.TransmitterSerial.dataInputCallback);
                this.T2.AddFeedBackEventHandler(this.TransmitterEvent);
                this.T2.AddCommandResponseEventHandler(this.TransmitterCommandResponseEvent);

                if (ok)
                {
                    this.EnquiryResponseReceived = false;
                    this.T2.sendEnquiry();
                }
            }

            return ok;
        }
    }
}
