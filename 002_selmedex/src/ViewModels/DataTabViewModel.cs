using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using selmedex;
using CalbeRel.Locators.I2.Csv;
using CalbeRel.Locators.I2.Csv.Enumerations;
using Selmedex.Commands;
using Selmedex.ViewModels.Mediator;
using Selmedex.DataModels;

namespace Selmedex.ViewModels
{
    /// <summary>
    /// The viewmodel used by the Data tab. Holds a list of serial numbers in the database.
    /// Holds a list of logcontents when serial number is chosen.
    /// </summary>
    public class DataTabViewModel : BaseColleague, INotifyPropertyChanged, IColleague
    {
        #region Variables

        /// <summary>
        /// The DeviceController, which handles all the download/upload threads.
        /// </summary>
        private DeviceController dataModel;

        /// <summary>
        /// A list over all serial numbers in the database. Populates the left listbox.
        /// </summary>
        private ObservableCollection<string> serialNumbers = new ObservableCollection<string>();

        /// <summary>
        /// A list over all log headers in the database. Populates the upper table.
        /// </summary>
        private ObservableCollection<LogTableEntry> logs = new ObservableCollection<LogTableEntry>();

        /// <summary>
        /// A list over all log contents for the selected log. Populates the lower table.
        /// </summary>
        private ObservableCollection<LogContentTableEntry> logContents = new ObservableCollection<LogContentTableEntry>();

        /// <summary>
        /// The selected serial number (string) in the left listbox.
        /// </summary>
        private string selectedSerialNumber = string.Empty;
        
        /// <summary>
        /// The selected log (object) in the upper table.
        /// </summary>
        private LogTableEntry selectedLog = null;

        /// <summary>
        /// Variable which determines which columns are visible in the lower table. (See ISeriesLowerGridColumns.xaml)
        /// </summary>
        private Visibility visibilityISeries = Visibility.Collapsed;

        /// <summary>
        /// Variable which determines which columns are visible in the lower table. (See I2LowerGridColumns.xaml)
        /// </summary>
        private Visibility visibilityI2 = Visibility.Collapsed;

        /// <summary>
        /// A list over all selected logs in the logstable grid. This list is used when exporting selected logs to MDW.
        /// Can contain more than one (multi-selection) log.
        /// </summary>
        private IList selectedLogs = new ArrayList();

        /// <summary>
        /// Command for Menu->Exports/Reports
        /// </summary>
        private DataTabViewReportsCommand viewReportsMenuItemCommand;

        /// <summary>
        /// CultureInfo to be able to convert date and time to another countries format.
        /// </summary>
        private CultureInfo displayCulture;

        #endregion

        /// <summary>
        /// The constructor which is run from MainViewModel when Data tab is chosen from MainWindow.
        /// </summary>
        /// <param name="model"></param>
        public DataTabViewModel(DeviceController model, IMediator mediator)
            :base(mediator)
        {
            // The model must be stored before SelectedSerialNumber is set below, because that
            // setter queries the database through it.
            dataModel = model;

            //Populate leftmost listbox with serial numbers inside the databse.
            SerialNumbers = new ObservableCollection<string>(dataModel.DatabaseDataModel.SerialNumbersInDatabase);
            
            //Select the first item automatically. For convenience.
            if (SerialNumbers.Count > 0)
                SelectedSerialNumber = SerialNumbers[0];

            
            //To handle when devicecontroller has completed a download operation and new serial numbers exist.
            dataModel.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedHandler); 
        }
               
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Populates the leftmost listbox with all serial numbers in the database.
        /// </summary>
        public ObservableCollection<String> SerialNumbers
        {
            get { return serialNumbers; }
            set
            {
                serialNumbers = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SerialNumbers"));
            }
        }

        /// <summary>
        /// The selected serial number in the SerialNumbers listbox.
        /// </summary>
        public string SelectedSerialNumber
        {
            get { return selectedSerialNumber; }
            set
            {
                selectedSerialNumber = value;

                // displayCulture is still null until the first culture message arrives in Receive,
                // so the first fill uses the default culture conversion.
                PopulateFileListGrid(selectedSerialNumber, displayCulture);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedSerialNumber"));
            }
        }

        /// <summary>
        /// The selected log in the uppermost table. A log is created when a serial number is chosen.
        /// </summary>
        public LogTableEntry SelectedLog
        {
            get { return selectedLog; }
            set
            {
                selectedLog = value;
                // -999 marks no selection; PopulateFileContentGrid only clears the lower table for
                // ids of zero or less.
                long selectedActivityID = -999;
                string model = string.Empty;
                // Non-DD models keep the current time as the calibration due date, which is not
                // shown for them.
                DateTime calDue = DateTime.Now;
                if (selectedLog != null)
                {
                    selectedActivityID = selectedLog.ActivityID;
                    model = selectedLog.Model;
                    if (model.Contains("DD"))
                    {
                        calDue = Convert.ToDateTime(DataInterface.GetI2CalibrationDueDate(selectedActivityID));
                    }   
                }
                // This uses the display culture, falling back to the device controller's CSV
                // culture until a display culture has been received.
                PopulateFileContentGrid(selectedActivityID, model, calDue, displayCulture ?? dataModel.CsvCulture);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedLog"));
            }
        }

        /// <summary>
        /// Log table header content.
        /// </summary>
        public ObservableCollection<LogTableEntry> Logs
        {
            get { return logs; }
            set
            {
                logs = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Logs"));
            }
        }

        /// <summary>
        /// Log table lower content. Log content.
        /// </summary>
        public ObservableCollection<LogContentTableEntry> LogContents
        {
            get { return logContents; }
            set
            {
                logContents = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("LogContents"));
            }
        }

        /// <summary>
        /// Visibility variable to collapse or show the I2 lower logstable grid columns.
        /// </summary>
        public Visibility VisibilityI2
        {
            get { return visibilityI2; }
            set
            {
                visibilityI2 = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("VisibilityI2"));
            }
        }

        /// <summary>
        /// Visibility variable to collapse or show the ISeries lower logstable grid columns.
        /// </summary>
        public Visibility VisibilityISeries
        {
            get { return visibilityISeries; }
            set
            {
                visibilityISeries = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("VisibilityISeries"));
            }
        }

        /// <summary>
        /// A list over all selected logs in the logs table.
        /// </summary>
        public IList SelectedLogs
        {
            get { return selectedLogs; }
            set
            {
                selectedLogs = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedLogs"));
                // Only the first selected log is passed on through the mediator; an empty
                // selection sends nothing.
                if (selectedLogs.Count > 0)
                    Mediator.SendMessage(this, selectedLogs[0]);
            }
        }

        /// <summary>
        /// Command for Menu->Exports/Reports
        /// </summary>
        public DataTabViewReportsCommand ViewReportsMenuItemCommand
        {
            get
            {
                if (viewReportsMenuItemCommand == null)
                {
                    viewReportsMenuItemCommand = new DataTabViewReportsCommand(this);
                }

                return viewReportsMenuItemCommand;
            }
        }


        public void Receive(object msg)
        {
            // A culture change refills both tables so dates and numbers are reformatted; other
            // message types are ignored.
            if (msg is CultureInfo)
            {
                displayCulture = msg as CultureInfo;
                PopulateFileListGrid(SelectedSerialNumber, displayCulture);
                if (selectedLog != null)
                {
                    long selectedActivityID;
                    string model;
                    DateTime calDue = DateTime.Now;
                    selectedActivityID = selectedLog.ActivityID;
                    model = selectedLog.Model;
                    if (model.Contains("DD"))
                    {
                        calDue = Convert.ToDateTime(DataInterface.GetI2CalibrationDueDate(selectedActivityID));
                    }
                    PopulateFileContentGrid(selectedActivityID, model, calDue, displayCulture);
                }
            }
        }

        /// <summary>
        /// Called when confirming report action
        /// </summary>
        internal void SwitchToReportsView()
        {
            DateTime today = DateTime.Now;

            try
            {
                if (SelectedLog != null)
                {
                    // Sends the first entry of the multi-selection, not SelectedLog; an empty list
                    // throws, and the exception is swallowed by the catch below.
                    Mediator.SendMessage(this, selectedLogs[0]);
                    Mediator.SendMessage(this, (int)MainWindowViewModel.eTab.TAB_REPORTS);
                }
                else
                {
                    MessageBox.Show("No log selected");
                }
            }
            catch { }
        }

        /// <summary>
        /// Fills the Logs table with selected serial numbers logs.
        /// </summary>
        /// <param name="serialNumber"></param>
        private void PopulateFileListGrid(string serialNumber, CultureInfo culture)
        {
            // Skipped while a download runs; the download-complete notification refills the table
            // afterwards.
            if ((serialNumber == null) || serialNumber == string.Empty || dataModel.DownloadInProgress)
                return;

            // Dispatcher.Invoke lets this run from the device controller's event thread while
            // touching bound collections and the cursor.
            Application.Current.Dispatcher.Invoke(delegate
            {
                Mouse.OverrideCursor = Cursors.Wait;
                DataTable table = DataInterface.GetLocatorActivityList(serialNumber);
                string model = DataInterface.GetModelName(serialNumber);
                bool modelIsDD = model.Contains("DD");

                Logs.Clear();
                CsvManager manager = new CsvManager();
                foreach (DataRow row in table.Rows)
                {
                    DateTime dateTimeActivityDate = GetLocatorLocalTime(manager, row, "ActivityDate", modelIsDD);
                    DateTime dateTimeLocatorDateTimeClock = GetLocatorLocalTime(manager, row, "LocatorDateTime", modelIsDD);
                    DateTime dateTimeTransferDateTime = Convert.ToDateTime(row["TransferDateTime"], this.displayCulture);

                    Logs.Add(new LogTableEntry()
                    {
                        SerialNumber = (string)row["SerialNumber"],
                        ActivityDate = dateTimeActivityDate,
                        UserID = (string)row["UserId"],
                        FileLength = (int)row["FileLength"],
                        TransferredBy = (string)row["TransferredBy"],
                        Model = (string)row["Model"],
                        TransferDateTime = dateTimeTransferDateTime,
                        LocatorDateTime = dateTimeLocatorDateTimeClock,
                        FirmwareVersion = (string)row["FirmwareVer"],
                        ActivityID = (long)row["ActivityId"]
                    });
                }
                // If a row fails to convert, the exception leaves the wait cursor in place.
                Mouse.OverrideCursor = null;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Logs"));
            
            });
        }

        /// <summary>
        /// DD logs store UTC times with a time zone index into the CsvManager offset table; the
        /// offset is added in seconds. For example, an offset of 3600 turns 10:00 into 11:00. Other
        /// models are returned as stored.
        /// </summary>
        private DateTime GetLocatorLocalTime(CsvManager manager, DataRow row, string timeVariable, bool modelIsDD)
        {
            DateTime time = Convert.ToDateTime(row[timeVariable], this.displayCulture);
            if (modelIsDD)
            {
                // Marking the time as UTC keeps the Kind consistent; AddSeconds itself does no
                // conversion.
                time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
                int utcTimeZoneIndex = int.Parse(row["UTCTimeZone"].ToString());
                time = time.AddSeconds(manager.UTCTimeZoneOffsetsInSeconds[utcTimeZoneIndex]);
            }
            return time;
        }

        /// <summary>
        /// Fills the lower table with selected logs log content.
        /// </summary>
        /// <param name="selectedActivityId"></param>
        private void PopulateFileContentGrid(long activityId, string model, DateTime calDueDate, CultureInfo culture)
        {
            LogContents.Clear();

            if (activityId > 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                DataTable table = DataInterface.GetLocatorActivityContentList(activityId);

                if (model.Contains("DD"))
                {
                    VisibilityISeries = Visibility.Collapsed;
                    VisibilityI2 = Visibility.Visible;

                    CsvManager csvMan = new CsvManager();

                    bool firstHealthCheck = false;
                    string selectedHealthCheckStatus = string.Empty;
                    bool healthCheckHasChanged = false;

                    foreach (DataRow row in table.Rows)
                    {
                        LogContentTableEntry logContentEntry = new LogContentTableEntry();
                        DepthStatus depthStatus;
                        GPSStatus gpsStatus;

                        DateTime tempDate = Convert.ToDateTime(row["LogDate"]);
                        tempDate = DateTime.SpecifyKind(tempDate, DateTimeKind.Utc);
                        int utcTimeZoneIndex = int.Parse(row["UTCTimeZone"].ToString());
                        tempDate = tempDate.AddSeconds(csvMan.UTCTimeZoneOffsetsInSeconds[utcTimeZoneIndex]);
                        // Formatting with "F" and parsing back drops sub-second parts, so the
                        // shown time matches the full-pattern text.
                        tempDate = DateTime.ParseExact(tempDate.ToString("F", culture), "F", culture);

                        depthStatus = (DepthStatus)int.Parse(row["DepthStatus"].ToString());
                        gpsStatus = (GPSStatus)int.Parse(row["Status"].ToString());

                        logContentEntry.DateI2 = tempDate.ToString(culture);
                        logContentEntry.CalDueDateI2 = calDueDate.ToString("d", culture);

                        //Set HealthCheck Status. HealthCheck is bugged to represent FaultCode value if a
                        //FaultCode exists. This is the code to revert to the real HealthCheck value.
                        if (!firstHealthCheck)
                        {
                            selectedHealthCheckStatus = csvMan.GetHealthCheckString((HealthCheckStatus)int.Parse(row["HealthCheck"].ToString()));
                            firstHealthCheck = true;
                        }
                        string tempHealthCheckStatus = csvMan.GetHealthCheckString((HealthCheckStatus)int.Parse(row["HealthCheck"].ToString()));
                        if (tempHealthCheckStatus != selectedHealthCheckStatus)
                            healthCheckHasChanged = true;
                        if (healthCheckHasChanged)
                            logContentEntry.HealthCheckI2 = tempHealthCheckStatus;
                        else 
                            logContentEntry.HealthCheckI2 = "---";



                        logContentEntry.BatteryI2 = int.Parse(row["Battery"].ToString());
                        logContentEntry.DetectionModeI2 = csvMan.GetDetectionMode((DetectionMode)int.Parse(row["DetectionMode"].ToString()), (DetectionFrequency)int.Parse(row["DetectionFrequency"].ToString()));
                        
                        //Bugged FaultCode. Appears if empty.
                        string faultCode = row["FaultCode"].ToString();
                        // The code compares chars to the number 0 (the null char), not '0'; only a
                        // three-char code with no null chars is shown, anything else becomes
                        // "---".
                        if (faultCode.Length == 3 && faultCode[0] != 0 && faultCode[1] != 0 && faultCode[2] != 0)
                        {
                            logContentEntry.FaultCodeI2 = faultCode;
                        }
                        else
                        {
                            logContentEntry.FaultCodeI2 = "---";
                        }
                        logContentEntry.LocatorScaleI2 = row["LocatorScale"].ToString();
                        logContentEntry.NumericScaleI2 = row["NumericScale"].ToString();
                        logContentEntry.HazardI2 = csvMan.GetHazardString((HazardStatus)int.Parse(row["Hazard"].ToString()));
                        logContentEntry.SwingAlertI2 = csvMan.GetSwingAlertString((SwingAlertStatus)int.Parse(row["SwingAlert"].ToString()));
                        logContentEntry.DepthI2 = csvMan.GetDepthString(depthStatus, float.Parse(row["Depth"].ToString()), culture);
                        logContentEntry.CurrentI2 = csvMan.GetCurrentString((DepthDetectionTypeMode)int.Parse(row["DepthDetectionTypeMode"].ToString()), depthStatus, float.Parse(row["Current"].ToString()), culture);
                        logContentEntry.DepthDetectionTypeModeI2 = csvMan.GetDepthDetectionTypeString(depthStatus, (DepthDetectionTypeMode)int.Parse(row["DepthDetectionTypeMode"].ToString()));
                        logContentEntry.LatitudeI2 = csvMan.GetPositionString(double.Parse(row["Latitude"].ToString()), gpsStatus, culture);
                        logContentEntry.LongitudeI2 = csvMan.GetPositionString(double.Parse(row["Longitude"].ToString()), gpsStatus, culture);
                        logContentEntry.NumberOfSatellitesI2 = row["NumberOfSatellites"].ToString();
                        logContentEntry.PointOfInterestI2 = csvMan.GetPointOfInterestString(sbyte.Parse(row["PointOfInterest"].ToString()));

                        LogContents.Add(logContentEntry);
                    }
                }
                else
                {
                    VisibilityISeries = Visibility.Visible;
                    VisibilityI2 = Visibility.Collapsed;

                    foreach (DataRow row in table.Rows)
                    {
                        LogContentTableEntry logContentEntry = new LogContentTableEntry();

                        // ISeries dates are parsed with the current thread culture, not the
                        // display culture passed in.
                        DateTime date = Convert.ToDateTime(row["LogDate"].ToString());
                        logContentEntry.ISeriesDate = date.Date.ToShortDateString();
                        logContentEntry.ISeriesTime = date.TimeOfDay.ToString();
                        logContentEntry.ISeriesCalDue = row["CalDue"].ToString();
                        logContentEntry.ISeriesEST = row["Est"].ToString();
                        logContentEntry.ISeriesBattery = int.Parse(row["Battery"].ToString());
                        logContentEntry.ISeriesMode = row["Mode"].ToString();
                        logContentEntry.ISeriesSignal = row["Signal"].ToString();
                        logContentEntry.ISeriesHazard = row["Hazard"].ToString();
                        logContentEntry.ISeriesUnit = row["Unit"].ToString();
                        logContentEntry.ISeriesLineSondeMode = row["LineSonde"].ToString();
                        logContentEntry.ISeriesDepth = row["Depth"].ToString();
                        logContentEntry.ISeriesLatitude = row["Latitude"].ToString();
                        logContentEntry.ISeriesLongitude = row["Longitude"].ToString();

                        LogContents.Add(logContentEntry);
                    }
                }

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("LogContents"));

                // The cursor is reset only for positive ids, the same case that set it.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Receives propertychanged (only serialnumber changes) from devicecontroller when new device is connected.
        /// Populates the leftmost serialnumbers listbox with all serial numbers in the database after hardware download operation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // Both notifications rebuild the serial list; setting the selection again refills
                // the log table for the same serial.
                case "SerialNumbersInDatabase":
                case "DownloadComplete":
                    SerialNumbers = new ObservableCollection<string>(dataModel.SerialNumbersInDatabase);
                    SelectedSerialNumber = selectedSerialNumber;
                    break;
            }
        }

        /// <summary>
        /// Moves the named columns to the front in the given order; an unknown name throws.
        /// </summary>
        private void SetColumnsOrder(DataTable table, params String[] columnNames)
        {
            int columnIndex = 0;
            foreach(var columnName in columnNames)
            {
                table.Columns[columnName].SetOrdinal(columnIndex);
                columnIndex++;
            }
        }
    }
}
