/*
 * States of the locator reply state machine, stored and changed through Locator.setNextState.
 */
namespace CalbeRel.Locators
{
    public enum LocatorCommState
    {
        WaitingForDeviceType,       // After initial connection, asks for the device type
        Ready,
        WaitingForReplyCommonDetails,
        WaitingForReplyFileList,
        DownloadReady,
        WaitingForReplyFileDetails,
        WaitingForReplyFileContent,
        WaitingForReplyContactDetails,
        DateSearch,
        WaitingForReplyDateSearchFileDetails
    }
}
