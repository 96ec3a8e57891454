namespace CalbeRel.Locators
{
	// This is what the 'mode' of the locator is, e.g. whether it's in download mode
	// or not.
	public enum LocatorCommsMode
	{
		/// <summary>
		/// Starting value of LocatorCommsStatus.mode.
		/// </summary>
		NotConnected,
		Connecting,
		Connected,
		InDownloadMode,
		Searching,
		RetrievingFiles
	}
}
