/*
 * Describes one stored log activity as a bindable row: device serial, model, firmware, user and
 * timestamps, plus the database key ActivityID. Each setter assigns its field and raises
 * PropertyChanged with the property's name, with no equality check. ManagerWindowViewModel reads
 * ActivityID from these rows to fetch each log's content for upload.
 */
using System;
using System.ComponentModel;

namespace Selmedex.ViewModels
{
	/// <summary>
	/// Rows of this type are what a selected-logs list yields; the upload code casts each selected
	/// item to LogTableEntry and uses only its ActivityID.
	/// </summary>
	public class LogTableEntry : INotifyPropertyChanged
	{
		private string			serialNumber			= string.Empty;
		/// <summary>
		/// new DateTime() equals DateTime.MinValue, so an unset date shows that minimum value
		/// rather than being empty; the same holds for the other two DateTime fields.
		/// </summary>
		private DateTime	activityDate			= new DateTime();
		private string			userID						= string.Empty;
		private int				fileLength				= 0;
		private string			transferredBy			= string.Empty;
		private string			model							= string.Empty;
		private DateTime	transferDateTime			= new DateTime();
		private DateTime	locatorDateTime				= new DateTime();
		private string      firmwareVersion				= string.Empty;
		/// <summary>
		/// Key used to look up the activity's model name, activity name and file content; 0 means
		/// no key has been assigned yet.
		/// </summary>
		private long        activityID                = 0;

		public event PropertyChangedEventHandler PropertyChanged;
	
		public string			SerialNumber		{ get { return serialNumber; } set { serialNumber = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SerialNumber")); } }
		public DateTime		ActivityDate		{ get { return activityDate; } set { activityDate = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivityDate")); } }
		public string			UserID					{ get { return userID; } set { userID = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserID")); } }
		public int				FileLength			{ get { return fileLength; } set { fileLength = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileLength")); } }
		public string			TransferredBy		{ get { return transferredBy; } set { transferredBy = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TransferredBy")); } }
		public string			Model						{ get { return model; } set { model = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Model")); } }
		public DateTime		TransferDateTime{ get { return transferDateTime; } set { transferDateTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TransferDateTime")); } }
		public DateTime		LocatorDateTime	{ get { return locatorDateTime; } set { locatorDateTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LocatorDateTime")); } }
		public string FirmwareVersion	{ get { return firmwareVersion; } set { firmwareVersion = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FirmwareVersion")); } }
		/// <summary>
		/// Long rather than int because the upload passes it to DataInterface lookups; setting it
		/// raises a notification like every other column.
		/// </summary>
		public long ActivityID { get { return activityID; } set { activityID = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivityID")); } }
	}
}
