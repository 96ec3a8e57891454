namespace Transmitters.Interface
{
    /// The Idea of the interface is for Unit tests of the transmitter communications layer
    /// The user interface is decoupled from the transmitter.  Including the interface in the
    /// user interface rather than the transmitter layer, allows the user interface to perform
    /// unit testing on the transmitter layer or any other communications layer, which can be 
    /// subsituted as requird, including a dummy communications layer for unit testing.

    public interface IT2Transmitter
    {
        void AddCommandResponseEventHandler(System.Action<CalbeRel.Transmitters.T2MessageResponse> locatorCommandResponseEvent);

        void AddDataOutputEventHandler(System.Action<byte[]> dataInputCallback);

        void AddFeedBackEventHandler(System.Action<CalbeRel.Transmitters.Feedback> locatorEvent);

        void ResetEventHandlers();

        void StartThread();

        void StopThread();

        /// <summary>
        /// The link layer feeds received bytes through this method. Replies are only matched once a
        /// CR terminator arrives.
        /// </summary>
        void dataInputCallback(byte[] data);

        bool performSelfTest();

        bool sendCommit();

        bool sendEnquiry();

        bool sendLogon(int level);

        bool setSettings(System.Collections.Generic.List<CalbeRel.Transmitters.Setting> settings);

        /// <summary>
        /// All three values are in seconds and are stored as milliseconds.
        /// </summary>
        void setTimeouts(double normalSeconds, double selfTestSeconds, double enquirySeconds);
    }
}
