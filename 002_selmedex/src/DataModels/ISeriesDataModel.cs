using System;
using System.Linq;
using System.ComponentModel;

using CalbeRel;
using CalbeRel.Locators;
using Selmedex.Enumerations;

namespace Selmedex.DataModels
{
    /// <summary>
    /// The data model for all the I Series related information and operations
    /// </summary>
    public class ISeriesDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once with the model and never replaced, so handlers and the debug log setting
        /// attached to it stay valid.
        /// </summary>
        private IseriesLocator currentLocator = new IseriesLocator();
        private DeviceController dataModel;
        private DeviceResponseChecker responseChecker;
        /// <summary>
        /// Both progress values are percentages, 0 to 100, taken from the locator status reports.
        /// </summary>
        private int fileDownloadProgress = 0;
        private int overallDownloadProgress = 0;
        private bool downloadinProgress = false;
        private bool downloadComplete = false;
        /// <summary>
        /// Only LocatorCommsStatus changes this, through the private setter of LocatorCommsMode.
        /// </summary>
        private LocatorCommsMode locatorCommsMode = LocatorCommsMode.NotConnected;
        private int dateSearchStartFile = 0;
        private int dateSearchEndFile = 0;
        private string fileRange = string.Empty;

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="model">The main DeviceController model</param>
        /// <param name="createDebugLog">Should a log of all comms to the locator be made?</param>
        public ISeriesDataModel(DeviceController model, bool createDebugLog)
        {
            dataModel = model;

            // Set to empty strings so the contact details are never null before the user fills
            // them in.
            ContactName = string.Empty;
            UserName = string.Empty;
            ContactTelephone = string.Empty;

            // The comms debug file name must be set on the locator at construction, before any
            // traffic, so the whole session is logged.
            if (createDebugLog)
            {
                CurrentLocator.setCommsDebugFileName("Debug.Log");
            }
        }

        /// <summary>
        /// Raised when one of the properties in the datamodel changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Provide access to the locator
        /// </summary>
        public IseriesLocator CurrentLocator
        {
            get => currentLocator;
        }

        /// <summary>
        /// The username of the person carrying out the downloads operation
        /// </summary>
        public string ContactName { get; set; }

        /// <summary>
        /// Username of the contact requesting th eoperation (if this is different from the person carryign it out)
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// The contact telephone number or another details of the main contact
        /// </summary>
        public string ContactTelephone { get; set; }

        /// <summary>
        /// The percentage completion for the current file being downloaded (0-100)
        /// </summary>
        public int FileDownloadProgress
        {
            get => fileDownloadProgress;
            set
            {
                // Notifies only on a real change, because status reports can repeat the same
                // percentage many times during a download.
                if (fileDownloadProgress != value)
                {
                    fileDownloadProgress = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileDownloadProgress"));
                }
            }
        }

        /// <summary>
        /// Is the current operation a download operation
        /// </summary>
        public bool DownloadInProgress
        {
            get => downloadinProgress;
            set
            {
                downloadinProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadInProgress"));
            }
        }

        /// <summary>
        /// Is the current download operation Completed
        /// </summary>
        public bool DownloadComplete
        {
            get => downloadComplete;
            set
            {
                downloadComplete = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadComplete"));
            }
        }

        /// <summary>
        /// The percentage completion of the total files to be downloaded
        /// </summary>
        public int OverallDownloadProgress
        {
            get => overallDownloadProgress;
            set
            {
                if (overallDownloadProgress != value)
                {
                    overallDownloadProgress = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OverallDownloadProgress"));
                }
            }
        }

        /// <summary>
        /// The current mode of the Locator Communications
        /// </summary>
        public LocatorCommsMode LocatorCommsMode
        {
            get => locatorCommsMode;
            private set
            {
                // Notifies only when the mode actually changes, so repeated status reports with
                // the same mode do not refresh bindings.
                if (locatorCommsMode != value)
                {
                    locatorCommsMode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LocatorCommsMode"));
                }
            }
        }

        /// <summary>
        /// The start of a downloaded file sequence
        /// </summary>
        public int DateSearchStartFile
        {
            get => dateSearchStartFile;
            set
            {
                dateSearchStartFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchStartFile"));
            }
        }

        /// <summary>
        /// The end of a downloaded file sequence
        /// </summary>
        public int DateSearchEndFile
        {
            get => dateSearchEndFile;
            set
            {
                dateSearchEndFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchEndFile"));
            }
        }

        /// <summary>
        /// The range (or combination) of file sequences currently available on the locator
        /// </summary>
        public string FileRange
        {
            get => fileRange;
            set
            {
                fileRange = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileRange"));
            }
        }

        /// <summary>
        /// This instance takes care of info about response checking
        /// </summary>
        public DeviceResponseChecker ResponseChecker
        {
            get => responseChecker;
            set
            {
                responseChecker = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ResponseChecker"));
            }
        }

        /// <summary>
        /// Called when the locator has responded to a request for its identity information
        /// </summary>
        /// <param name="identity">The identity of the locator</param>
        public void LocatorGotIdentity(LocatorIdentity identity)
        {
            dataModel.SetLocatorIdentity(identity);
            dataModel.LocatorConnectionOperation = LocatorConnectionOp.Stop;
            if (dataModel.ConnectionInProgress)
            {
                dataModel.MonitorLocatorConnect();
            }
            dataModel.ConnectionType = ConnectionType.ISeries;
        }

        /// <summary>
        /// Called when the locator has communicatred its list of available file sequences
        /// </summary>
        /// <param name="thelist">The filelist information</param>
        public void LocatorGotFileList(FileList thelist)
        {
            // A list requested from the button shows both sequences, for example old 1-20 and new
            // 21-35 give "1-20 & 21-35".
            if (thelist.source == FileList.Source.LocatorFileList)
            {
                FileRange = string.Format("{0}-{1} & {2}-{3}",
                    thelist.oldFileStart,
                    thelist.oldFileEnd,
                    thelist.newFileStart,
                    thelist.newFileEnd);
            }

            // For a time search only one range is kept, and the new sequence wins over the old one
            // when both have positive bounds.
            if (thelist.source == FileList.Source.DateSearchFileList)
            {
                int start = 0;
                int end = 0;

                // A bound of zero or less means that sequence has no files, so it is ignored.
                if ((thelist.oldFileStart > 0) && (thelist.oldFileEnd > 0))
                {
                    start = thelist.oldFileStart;
                    end = thelist.oldFileEnd;
                }

                if ((thelist.newFileStart > 0) && (thelist.newFileEnd > 0))
                {
                    start = thelist.newFileStart;
                    end = thelist.newFileEnd;
                }

                // If neither sequence has positive bounds, both values are set to 0.
                DateSearchStartFile = start;
                DateSearchEndFile = end;
            }
        }

        /// <summary>
        /// Called when the locator has downloaded a file to the PC
        /// </summary>
        /// <param name="thefilename">The filename of the file downloaded</param>
        public void LocatorGotFile(string thefilename)
        {
            // Each downloaded file is written to the queue straight away, so it is recorded even
            // if the rest of the download fails.
            Data.QueueFile qf = new Data.QueueFile();
            qf.FileNameToQueue = thefilename;
            qf.Write();
        }

        /// <summary>
        /// Called to give informaiton about the state of the locator communications
        /// </summary>
        /// <param name="stat">The communications status object</param>
        public void LocatorCommsStatus(LocatorCommsStatus stat)
        {
            // The status values are truncated to whole percentages, so 99.9 shows as 99.
            FileDownloadProgress = (int)stat.fileDownloadProgress;
            OverallDownloadProgress = (int)stat.overallDownloadProgress;

            LocatorCommsMode = stat.mode;

            // DownloadComplete becomes true only when a download was running and the mode has then
            // left RetrievingFiles.
            if (LocatorCommsMode == LocatorCommsMode.RetrievingFiles)
            {
                DownloadInProgress = true;
                DownloadComplete = false;
            }
            else
            {
                // This check must come before DownloadInProgress is cleared, or the end of a
                // download would never be seen.
                if (DownloadInProgress)
                {
                    DownloadComplete = true;
                }
                DownloadInProgress = false;
            }
        }

        /// <summary>
        /// Raised from the ResponseChecker when events lilke Connection Lost occur
        /// </summary>
        /// <param name="sender">The sender default</param>
        /// <param name="e">The event Arguements</param>
        public void ConnectionEvent(object sender, EventArgs e)
        {
            // Only DeviceResponseEventArgs with the exact state text "No Response" cause a
            // disconnect; other events are ignored.
            if (e is DeviceResponseEventArgs)
            {
                DeviceResponseEventArgs args = e as DeviceResponseEventArgs;

                if (args.ResponseState == "No Response")
                {
                    dataModel.DisconnectDevice();
                }
            }
        }

        /// <summary>
        /// Fires up the Response checker
        /// </summary>
        internal void SetupResponseChecker()
        {
            // The checker is a shared instance, so the handler is attached to the same object
            // every other user of it sees, once: it is removed before it is added again.
            responseChecker = DeviceResponseChecker.Instance;
            responseChecker.ConnectPropertyHandler(dataModel);
            responseChecker.ConnectionEvent -= ConnectionEvent;
            responseChecker.ConnectionEvent += ConnectionEvent;
            // The property handler and the ConnectionEvent handler are attached before checking
            // starts, so the first lost response is not missed.
            responseChecker.CheckDeviceResponse();
        }
    }
}
