/*
 * Mutable progress snapshot for a locator connection, starting as not connected with zero
 * progress.
 */
namespace CalbeRel.Locators
{
	public class LocatorCommsStatus
	{
		public LocatorCommsMode mode = LocatorCommsMode.NotConnected;
		public int filesDownloaded = 0;
		public double overallDownloadProgress = 0.0;
		public double fileDownloadProgress = 0.0;
		public bool downloadComplete = false;
		
		public LocatorCommsStatus()
		{
			
		}
	}
}
