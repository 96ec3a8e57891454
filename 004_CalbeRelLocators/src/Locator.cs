/*
 * Abstract base for a locator device driven over an ICommsChannel, holding shared comms state for
 * subclasses that speak a specific protocol. Callers attach a channel, register event handlers,
 * then call the abstract command methods and repeatedly drive getReceiveDataFromChannel and clock.
 * The state helpers form a small state machine. setNextState records the new state, arms a
 * one-shot entry flag and restarts the reply timer. A subclass can then test isStateEntry and
 * isTimedOut against replyTimeoutMsec. Bytes collect in receiveBuffer at receiveInputPointer until
 * flushReceiveBuffer rewinds the pointer.
 */
using System;
using System.Linq;
using CalbeRel.LocatorCommunications;
using System.IO;

namespace CalbeRel.Locators
{
    public abstract class Locator
    {
        protected const int RECEIVE_BUFFER_SIZE = 200000;
        /// <summary>
        /// commEnding and expectedNumberOfCharacters are set and read only by subclasses; nothing
        /// here touches them.
        /// </summary>
        protected LocatorExpectedEnding commEnding;
		protected int expectedNumberOfCharacters;
		
		protected ICommsChannel channel;
		
		/// <summary>
		/// Changed only through setNextState, so every state change also restarts the reply timer
		/// and raises the entry flag.
		/// </summary>
		private LocatorCommState commState;
		
		private bool stateEntry = false;
		
		private System.Diagnostics.Stopwatch replyTimeoutTimer = new System.Diagnostics.Stopwatch();
		/// <summary>
		/// Default 500 ms; setReplyTimeout replaces it, and isTimedOut compares against it.
		/// </summary>
		private long replyTimeoutMsec = 500;

		/// <summary>
		/// identity and status are created once per locator and exposed as public fields. The
		/// serialNumber property below is a separate value from identity.serialNumber, and nothing
		/// here keeps the two in step.
		/// </summary>
		public LocatorIdentity identity = new LocatorIdentity();
		
		public LocatorCommsStatus status = new LocatorCommsStatus();

        public string serialNumber { get; set; }
        public string deviceType { get; set; }
        public string swVersion { get; set; }
		
		public delegate void ReceivedIdentityDelegate(LocatorIdentity identity);

		public delegate void ReceivedFileListDelegate(FileList filelist);
		public delegate void ReceivedFileDelegate(string filename);
		public delegate void CommsStatusDelegate(LocatorCommsStatus status);
		public delegate void CommsTimeoutDelegate();
		
		/// <summary>
		/// Each handler is null until the matching add method first runs. The add methods combine
		/// delegates, so adding the same handler twice makes it run twice, and no remove method
		/// exists.
		/// </summary>
		protected ReceivedIdentityDelegate ReceivedIdentityEventHandler;
		protected ReceivedFileListDelegate ReceivedFileListEventHandler;
		protected ReceivedFileDelegate ReceivedFileEventHandler;
		protected CommsStatusDelegate CommsStatusEventHandler;
		protected CommsTimeoutDelegate CommsTimeoutEventHandler;

		protected byte[] receiveBuffer = new byte[RECEIVE_BUFFER_SIZE];	// Incoming from the comms channel
		/// <summary>
		/// Write position in receiveBuffer; flushReceiveBuffer sets it back to 0 without clearing
		/// the bytes.
		/// </summary>
		protected int receiveInputPointer = 0;
		
		//********************************************************
		// Public Methods
		//********************************************************
		public void addReceivedIdentityEventHandler(ReceivedIdentityDelegate handler)
		{
			ReceivedIdentityEventHandler += handler;
		}

		public void addReceivedFileListEventHandler(ReceivedFileListDelegate handler)
		{
			ReceivedFileListEventHandler += handler;
		}

		public void addReceivedFileEventHandler(ReceivedFileDelegate handler)
		{
			ReceivedFileEventHandler += handler;
		}
		
		public void addCommsTimeoutEventHandler(CommsTimeoutDelegate handler)
		{
			CommsTimeoutEventHandler += handler;
		}
		
		public void addCommsStatusEventHandler(CommsStatusDelegate handler)
		{
			CommsStatusEventHandler += handler;
		}
				
		public void setReplyTimeout(long msec)
		{
		    replyTimeoutMsec = msec;
		}
		
		//********************************************************
		// Debug-only methods
		//********************************************************
		private string commsDebugFileName = "";
		protected bool commsDebugMode = false;
		
		/// <summary>
		/// Any name other than the empty string turns debug mode on, and that includes null.
		/// Passing "" turns it off again.
		/// </summary>
		public void setCommsDebugFileName(string filename)
		{
		    commsDebugFileName = filename;
		    if (commsDebugFileName != "")
		    {
		        commsDebugMode = true;
		    }
		    else
		    {
		        commsDebugMode = false;
		    }
		}
		    
		public void setCommsChannel(ICommsChannel commsChannel)
		{
		    channel = commsChannel;
		}
		
		protected void debugSaveReceiveData(byte[] data)
		{
			// DEBUG METHOD ONLY - save the data to a file from the comms channel
			// for checking purposes
			FileStream file = new FileStream("c:\\tmtest.txt",FileMode.Append,FileAccess.Write);
			
			// Each saved chunk is framed as CR>> data CRLF, so separate receives stay apart in the
			// appended file.
			Byte[] prefix = new Byte[3] {13,62,62};	// CR>>
			Byte[] postfix = new Byte[2] {13,10};	// CRLF
			
			file.Write(prefix,0,prefix.Length);
			file.Write(data,0,data.Length);
			file.Write(postfix,0,postfix.Length);
			
			file.Close();
		}		
		
		protected void debugLog(string fileName, string data)
		{
			string dateString = System.DateTime.Now.ToString("ddMMyyyy_HH:mm:ss");
			// Opens in append mode, adding one "timestamp,data" line per call; failures are not
			// caught here, unlike commsDebugLog.
			TextWriter writer = new StreamWriter(fileName,true);
			writer.WriteLine(dateString + "," + data);
			writer.Close();
		}
		
		protected void commsDebugLog(string data)
		{
		    // Does nothing unless setCommsDebugFileName enabled debug mode.
		    if (!commsDebugMode)
		        return;
		    
		    // Any exception from opening or writing the log is swallowed, so debug logging never
		    // breaks comms code.
		    try
		    {
		        string dateString = System.DateTime.Now.ToString("ddMMyyyy_HH:mm:ss");
    			TextWriter writer = new StreamWriter(commsDebugFileName,true);
    			writer.WriteLine(dateString + "," + data);
    			writer.Close();
		    }
		    catch
		    {}

		}
		
		//********************************************************
		// Specific Commands
		//********************************************************
		public abstract bool sendCommand(string commandString);

		public abstract LocatorResult setDate(string dateString);
		public abstract LocatorResult setTime(string timeString);
		public abstract LocatorResult setSerialNumber(string serialNumber);
		public abstract LocatorResult setCalDate(string calDateString);
		public abstract LocatorResult setUserId(string userId);
		public abstract LocatorResult setContactName(string contactName);
		public abstract LocatorResult setTelephone(string telephone);
		
		public abstract LocatorResult requestContactDetails();
		
		public abstract LocatorResult enterDownloadMode();
		public abstract LocatorResult getFileDetails(int fileNumber);
		public abstract LocatorResult setFileDestination(string destinationPath);
		public abstract LocatorResult setListSeparator(string sep);
		public abstract LocatorResult setTransferredByName(string username);
		public abstract LocatorResult getAllFiles();
		public abstract LocatorResult getRangeOfFiles(int start, int end);
		public abstract LocatorResult abortDownload();
		public abstract LocatorResult disconnect();
		public abstract LocatorResult getFileRangeForDate(DateTime searchDateTime);

		//********************************************************
		//********************************************************
		// State Machine
		//********************************************************
		//********************************************************

		//********************************************************
		// Always-run functiosn to call from the main loop
		//********************************************************
		public abstract void getReceiveDataFromChannel();



		//********************************************************
		// State Handling
		//********************************************************
		protected virtual void setNextState(LocatorCommState nextState)
		{
			commState = nextState;
			
			// The entry flag lets a subclass run once-only work on the first check after a
			// transition, such as sending a request.
			stateEntry = true;
			replyTimeoutTimer.Restart();
		}
		
		protected LocatorCommState getState()
		{
			return commState;
		}

		// State Housekeeping
		protected bool isStateEntry()
		{
			// Consumes the flag: the first call after setNextState returns true, and later calls
			// return false until the next transition.
			if(stateEntry)
			{
				stateEntry = false;
				return true;
			}
			else return false;
		}
		
		/// <summary>
		/// Strictly greater than: with the 500 ms default, 500 ms elapsed is not a timeout but 501
		/// ms is.
		/// </summary>
		protected bool isTimedOut()
		{
			// Is the timer greater than timer value?
			if(replyTimeoutTimer.ElapsedMilliseconds > replyTimeoutMsec)
				return true;
			else
				return false;
		}
		
		protected void resetTimeOutTimer()
		{
			// Lets a subclass extend the wait without changing state, for example while data keeps
			// arriving.
			replyTimeoutTimer.Restart();
		}
		
		public abstract void clock();
        // End of state machine

		protected void flushReceiveBuffer()
		{
			receiveInputPointer = 0;
		}
	}
}
