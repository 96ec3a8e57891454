/*
 * Presents log retrieval from a connected device and import of CSV log files or a folder into a
 * database. The user's choices are held here: one of three download options, file numbers, a date
 * range and a "transferred by" name. DownloadLogs checks the name and then picks the I-Series or
 * DD path from the model's ConnectionType. The DeviceController's PropertyChanged drives every
 * other update: PropertyChangedHandler first sets panel and progress-bar visibilities through
 * SetVisibilities, then copies progress, log range, session count and date-search file numbers
 * into this object's bound properties. The culture used for imports arrives from the mediator
 * through Receive.
 */
using Selmedex.Commands;
using Selmedex.DataModels;
using Selmedex.Enumerations;
using Selmedex.ViewModels.Interfaces;
using Selmedex.ViewModels.Mediator;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;

using selmedex.StringTables;

using CalbeRel.Locators.I2;
using CalbeRel.Locators;

namespace Selmedex.ViewModels
{
    public class RetrieveLogsViewModel : BaseColleague, INotifyPropertyChanged, IRetrieveLogsViewModel, IColleague
    {
        /// <summary>
        /// Every action here is forwarded to this model, and its change events are the only source
        /// of progress, file-number and visibility updates in this class.
        /// </summary>
        private DeviceController dataModel;

        //commands
        private ImportFolderToDatabaseCommand<IRetrieveLogsViewModel> importFolderButtonCommand;
        private ImportFileToDatabaseCommand<IRetrieveLogsViewModel> importFileButtonCommand;
        private RetrieveLogsTabEnterDownloadModeCommand enterDownloadModeButtonCommand;
        private RetrieveLogsTabAbortDownloadCommand abortDownloadButtonCommand;
        private RetrieveLogsTabDateSearchCommand dateSearchButtonCommand;
        private RetrieveLogsTabI2DateSearchCommand dateSearchI2ButtonCommand;
        private RetrieveLogsTabDownloadLogsCommand downloadLogsButtonCommand;

        //properties
        private Visibility fileProgressVisibility = Visibility.Collapsed;
        private Visibility overallProgressVisibility = Visibility.Collapsed;
        private Visibility downloadModeVisibility = Visibility.Collapsed;
        private Visibility dateSearchVisibilityI2 = Visibility.Collapsed;
        private Visibility dateSearchVisibilityISeries = Visibility.Collapsed;
        private Visibility connectionVisibility = Visibility.Collapsed;
        private int fileDownloadProgress = 0;
        private int overallDownloadProgress = 0;
        /// <summary>
        /// The FileRange numbers are written only through their setters, while the DateSearch
        /// numbers are also overwritten from the model's change events; zero or less in either pair
        /// is refused by RetrieveISeriesLogs.
        /// </summary>
        private int fileRangeStartFile = 0;
        private int fileRangeEndFile = 0;
        private int dateSearchStartFile = 0;
        private int dateSearchEndFile = 0;
        private string logRange = string.Empty;
        private string fileTransferOwner = string.Empty;
        private string numberOfSessions = string.Empty;
        private DateTime dateSearchFrom;
        private DateTime dateSearchTo;
        /// <summary>
        /// Stays null until Receive gets a CultureInfo from the mediator; each import is passed
        /// whatever value is held at that moment, null included.
        /// </summary>
        private CultureInfo culture = null;

        public RetrieveLogsViewModel(DeviceController model, IMediator mediator) : base(mediator)
        {
            dataModel = model;
            dataModel.PropertyChanged += PropertyChangedHandler;

            // File range starts as the only selected option.
            FileRangeDownloadOptionSelected = true;
            DateSearchDownloadOptionSelected = false;
            AllFilesDownloadOptionSelected = false;
            DateSearchFrom = DateTime.Now.Date;
            // DateTime.Now.Date is today at 00:00, so adding 23:59:59 makes the default range
            // cover today up to its last whole second.
            DateSearchTo = DateTime.Now.Date + new TimeSpan(23, 59, 59);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Visibility FileProgressVisibility
        {
            get { return fileProgressVisibility; }
            set
            {
                fileProgressVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileProgressVisibility"));
            }
        }

        public Visibility OverallProgressVisibility
        {
            get { return overallProgressVisibility; }
            set
            {
                overallProgressVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OverallProgressVisibility"));
            }
        }

        public Visibility DownloadModeVisibility
        {
            get { return downloadModeVisibility; }
            set
            {
                downloadModeVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadModeVisibility"));
            }
        }

        /// <summary>
        /// Created on first read and cached like the other commands; the generic import commands
        /// receive this object through the IRetrieveLogsViewModel interface.
        /// </summary>
        public ImportFolderToDatabaseCommand<IRetrieveLogsViewModel> ImportFolderButtonCommand
        {
            get
            {
                if (importFolderButtonCommand == null)
                {
                    importFolderButtonCommand = new ImportFolderToDatabaseCommand<IRetrieveLogsViewModel>(this);
                }

                return importFolderButtonCommand;
            }
        }

        public ImportFileToDatabaseCommand<IRetrieveLogsViewModel> ImportFileButtonCommand
        {
            get
            {
                if (importFileButtonCommand == null)
                {
                    importFileButtonCommand = new ImportFileToDatabaseCommand<IRetrieveLogsViewModel>(this);
                }

                return importFileButtonCommand;
            }
        }

        public RetrieveLogsTabEnterDownloadModeCommand EnterDownloadModeButtonCommand
        {
            get
            {
                if (enterDownloadModeButtonCommand == null)
                {
                    enterDownloadModeButtonCommand = new RetrieveLogsTabEnterDownloadModeCommand(this);
                }

                return enterDownloadModeButtonCommand;
            }
        }

        public RetrieveLogsTabAbortDownloadCommand AbortDownloadButtonCommand
        {
            get
            {
                if (abortDownloadButtonCommand == null)
                {
                    abortDownloadButtonCommand = new RetrieveLogsTabAbortDownloadCommand(this);
                }

                return abortDownloadButtonCommand;
            }
        }

        public RetrieveLogsTabDateSearchCommand DateSearchButtonCommand
        {
            get
            {
                if (dateSearchButtonCommand == null)
                {
                    dateSearchButtonCommand = new RetrieveLogsTabDateSearchCommand(this);
                }

                return dateSearchButtonCommand;
            }
        }

        public RetrieveLogsTabI2DateSearchCommand DateSearchI2ButtonCommand
        {
            get
            {
                if (dateSearchI2ButtonCommand == null)
                {
                    dateSearchI2ButtonCommand = new RetrieveLogsTabI2DateSearchCommand(this);
                }

                return dateSearchI2ButtonCommand;
            }
        }

        public RetrieveLogsTabDownloadLogsCommand DownloadLogsButtonCommand
        {
            get
            {
                if (downloadLogsButtonCommand == null)
                {
                    downloadLogsButtonCommand = new RetrieveLogsTabDownloadLogsCommand(this);
                }

                return downloadLogsButtonCommand;
            }
        }

        public int FileDownloadProgress
        {
            get { return fileDownloadProgress; }
            set
            {
                fileDownloadProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileDownloadProgress"));
            }
        }

        public int OverallDownloadProgress
        {
            get { return overallDownloadProgress; }
            set
            {
                overallDownloadProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OverallDownloadProgress"));
            }
        }

        public string LogRange
        {
            get { return logRange; }
            set
            {
                logRange = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LogRange"));
            }
        }

        public int DateSearchStartFile
        {
            get { return dateSearchStartFile; }
            set
            {
                dateSearchStartFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchStartFile"));
            }
        }

        public int DateSearchEndFile
        {
            get { return dateSearchEndFile; }
            set
            {
                dateSearchEndFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchEndFile"));
            }
        }

        public int FileRangeStartFile
        {
            get { return fileRangeStartFile; }
            set
            {
                fileRangeStartFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileRangeStartFile"));
            }
        }

        public int FileRangeEndFile
        {
            get { return fileRangeEndFile; }
            set
            {
                fileRangeEndFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileRangeEndFile"));
            }
        }

        /// <summary>
        /// These three flags raise no PropertyChanged, so changing them from code does not refresh
        /// bound controls; nothing in this class keeps them exclusive, and RetrieveISeriesLogs acts
        /// on more than one if more are true.
        /// </summary>
        public bool FileRangeDownloadOptionSelected { get; set; }
        public bool DateSearchDownloadOptionSelected { get; set; }
        public bool AllFilesDownloadOptionSelected { get; set; }

        public DateTime DateSearchFrom
        {
            get { return dateSearchFrom; }
            set
            {
                dateSearchFrom = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchFrom"));
            }
        }

        public DateTime DateSearchTo
        {
            get { return dateSearchTo; }
            set
            {
                dateSearchTo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchTo"));
            }
        }

        public string FileTransferOwner
        {
            get { return fileTransferOwner; }
            set
            {
                fileTransferOwner = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileTransferOwner"));
            }
        }

        public Visibility DateSearchVisibilityI2
        {
            get { return dateSearchVisibilityI2; }
            set
            {
                dateSearchVisibilityI2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchVisibilityI2"));
            }
        }

        public Visibility DateSearchVisibilityISeries
        {
            get { return dateSearchVisibilityISeries; }
            set
            {
                dateSearchVisibilityISeries = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateSearchVisibilityISeries"));
            }
        }

        public Visibility ConnectionVisibility
        {
            get { return connectionVisibility; }
            set
            {
                connectionVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ConnectionVisibility"));
            }
        }

        public string NumberOfSessions
        {
            get { return numberOfSessions; }
            set
            {
                numberOfSessions = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NumberOfSessions"));
            }
        }


        public void ImportFolderToDatabase()
        {
            // Only the culture is supplied from here; choosing the folder is left to the model.
            dataModel.ImportFolderToDatabase(culture);
        }

        public void ImportFileToDatabase()
        {
            // A second file import is not started while the model reports one in progress; the
            // request is dropped without a message.
            if (dataModel.ImportInProgress)
            {
                return;
            }

            // The pattern doubles as the dialog's initial file name; if the user cancels,
            // GetOpenFileName returns false and nothing is imported.
            string fileName = "*.csv";
            // show file dialog to select a *.csv file
            if (!GetOpenFileName(ref fileName, "*.csv", "Text documents (.csv)|*.csv"))
            {
                return;
            }

            dataModel.ImportFileToDatabase(fileName, culture);
        }

        public void EnterDownloadMode()
        {
            dataModel.EnterDownloadMode();
        }

        public void AbortDownload()
        {
            dataModel.AbortDownload();
        }

        /// <summary>
        /// Requires FileTransferOwner to be one or more ASCII letters: "abc" passes, while "ab cd",
        /// "ab1" and the initial empty string show a message and start no download. Regex.IsMatch
        /// throws on a null input, so the bound name must not be null.
        /// </summary>
        public void DownloadLogs()
        {
            //They should input their name now and Check that name is actually containing only letters.
            if(Regex.IsMatch(FileTransferOwner, "^[a-zA-Z]+$"))
            {
                // For both known connection types the bars are shown and overall progress reset to
                // zero before the request; any other type only sets the bars to Hidden, which
                // keeps their layout space, unlike Collapsed.
                switch(dataModel.ConnectionType)
                {
                    case ConnectionType.ISeries:
                        FileProgressVisibility = Visibility.Visible;
                        OverallProgressVisibility = Visibility.Visible;
                        OverallDownloadProgress = 0;
                        RetrieveISeriesLogs();
                        break;

                    case ConnectionType.DD:
                        FileProgressVisibility = Visibility.Visible;
                        OverallProgressVisibility = Visibility.Visible;
                        OverallDownloadProgress = 0;
                        RetrieveDDLogs();
                        break;

                    default:
                        FileProgressVisibility = Visibility.Hidden;
                        OverallProgressVisibility = Visibility.Hidden;
                        OverallDownloadProgress = 0;
                        break;
                }
            }
            else
            {
                MessageBox.Show("Please enter a name for Transferred By");
            }
        }

        public void SearchForLogFilesOnDate(DateTime? selectedDate)
        {
            // The nullable date is forwarded unchanged, null included.
            dataModel.SearchForLogFilesOnDate(selectedDate);
        }

        public void SearchForLogsInDateRange()
        {
            // Add one day to make the search inclusive the entered dates
            DateTime dateToAdd = DateSearchTo.AddSeconds(86400);

            // 86400 seconds is one day, so with the default end of 23:59:59 the upper bound
            // becomes 23:59:59 of the following day; the start is passed as entered.
            dataModel.SearchForLogFilesInDateRange(DateSearchFrom, dateToAdd);
        }

        /// <summary>
        /// Shows a modal open-file dialog. fileName is overwritten only when the user confirms.
        /// On cancel or close the method returns false and the caller's value is unchanged.
        /// </summary>
        public bool GetOpenFileName(ref string fileName, string extension, string filter)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = fileName;
            dlg.DefaultExt = extension;
            dlg.Filter = filter;

            // ShowDialog returns a nullable bool, and comparing with != true treats both false and
            // null as a cancel.
            if (dlg.ShowDialog() != true)
            {
                // cancelled
                return false;
            }

            fileName = dlg.FileName;
            return true;
        }

        public void Receive(object msg)
        {
            //gets the culture from the control version
            if (msg is System.Globalization.CultureInfo)
            {
                culture = msg as System.Globalization.CultureInfo;
            }
        }

        private void RetrieveDDLogs()
        {
            // The DD path handles only the date-range and all-files options; with file range
            // selected, the constructor's default, neither branch runs and no request is sent.
            if(DateSearchDownloadOptionSelected == true)
            {
                // Add one day to make the search inclusive the entered dates
                DateTime dateToAdd = DateSearchTo.AddSeconds(86400);

                // The owner name is passed along with the range that has been widened by one day.
                dataModel.I2DataModel.GetFilesWithinDateRange(DateSearchFrom, dateToAdd, FileTransferOwner);
            }
            else if (AllFilesDownloadOptionSelected == true)
            {
                dataModel.I2DataModel.GetAllFiles(FileTransferOwner);
            }
        }

        private void RetrieveISeriesLogs()
        {
            // The transferred-by name is set on the locator before any range is requested, and is
            // set even when the file numbers below are then rejected.
            dataModel.ISeriesDataModel.CurrentLocator.setTransferredByName(FileTransferOwner);
            if (FileRangeDownloadOptionSelected == true)
            {
                //Check the two file numbers are valid
                if (FileRangeStartFile <= 0 || FileRangeEndFile <= 0)
                {
                    // A zero or negative number ends the whole method, so a rejected file range
                    // also stops the date-search or all-files request below.
                    MessageBox.Show(UiStrings.InvalidFileNumbers, UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                dataModel.ISeriesDataModel.CurrentLocator.getRangeOfFiles(FileRangeStartFile, FileRangeEndFile);
            }

            // This check is separate from the file-range one, so with both options true two ranges
            // are requested; the else-if below runs the all-files request only when the date
            // option is false.
            if (DateSearchDownloadOptionSelected == true)
            {
                //Check the two file numbers are valid
                if (DateSearchStartFile <= 0 || DateSearchEndFile <= 0)
                {
                    MessageBox.Show(UiStrings.InvalidFileNumbers, UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // These are the file numbers the model reports after a date search, copied in by
                // PropertyChangedHandler.
                dataModel.ISeriesDataModel.CurrentLocator.getRangeOfFiles(DateSearchStartFile, DateSearchEndFile);
            }
            else if (AllFilesDownloadOptionSelected == true)
            {
                dataModel.ISeriesDataModel.CurrentLocator.getAllFiles();
            }
        }

        /// <summary>
        /// Visibilities are updated before values are copied, for every property name, and names
        /// not listed below are ignored. Progress and date-search numbers are copied only when the
        /// sender is a DeviceController, while LogRange and NumberOfSessions are copied from the
        /// model whatever the sender.
        /// </summary>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            SetVisibilities(sender, e.PropertyName);

            switch (e.PropertyName)
            {
                case "FileDownloadProgress":
                    if (sender is DeviceController)
                    {
                        FileDownloadProgress = dataModel.FileDownloadProgress;
                    }
                    break;

                case "OverallDownloadProgress":
                    if (sender is DeviceController)
                    {
                        OverallDownloadProgress = dataModel.OverallDownloadProgress;
                    }
                    break;

                //Tell the people downloading the logs that the download has been completed.
                case "DownloadComplete":
                    // MessageBox.Show blocks until dismissed, so the bars are hidden only
                    // afterwards; Hidden keeps their layout space, unlike the Collapsed used by
                    // ToVisibility.
                    MessageBox.Show("Download Complete.");
                    FileProgressVisibility = Visibility.Hidden;
                    OverallProgressVisibility = Visibility.Hidden;
                    break;

                case "LogRange":
                    LogRange = dataModel.LogRange;
                    break;

                // A zero from the model (no file on that date) is copied too, so the download
                // refuses it rather than fetching an earlier search's range.
                case "DateSearchStartFile":
                    if (sender is DeviceController)
                    {
                        DateSearchStartFile = dataModel.DateSearchStartFile;
                    }
                    break;

                case "DateSearchEndFile":
                    if (sender is DeviceController)
                    {
                        DateSearchEndFile = dataModel.DateSearchEndFile;
                    }
                    break;

                case "NumberOfSessions":
                    // Converted to text for display, read from the model at the time the event is
                    // handled.
                    NumberOfSessions = dataModel.NumberOfSessions.ToString();
                    break;
            }
        }

        /// <summary>
        /// Only the four property names below change visibility; all other names pass through
        /// untouched.
        /// </summary>
        private void SetVisibilities(object sender, string propertyName)
        {
            switch(propertyName)
            {
                case "SelectedDevice":
                    // A DD device shows the I2 date search, an IS device the I-Series one, both
                    // with the connection panel; any other device type or no device collapses all
                    // three.
                    if(dataModel.SelectedDevice != null)
                    {
                        if(dataModel.SelectedDevice.DevType == AccessibleDevice.DeviceType.DD)
                        {
                            DateSearchVisibilityI2 = Visibility.Visible;
                            DateSearchVisibilityISeries = Visibility.Collapsed;
                            ConnectionVisibility = Visibility.Visible;
                        }
                        else if(dataModel.SelectedDevice.DevType == AccessibleDevice.DeviceType.IS)
                        {
                            DateSearchVisibilityI2 = Visibility.Collapsed;
                            DateSearchVisibilityISeries = Visibility.Visible;
                            ConnectionVisibility = Visibility.Visible;
                        }
                        else
                        {
                            DateSearchVisibilityI2 = Visibility.Collapsed;
                            DateSearchVisibilityISeries = Visibility.Collapsed;
                            ConnectionVisibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        DateSearchVisibilityI2 = Visibility.Collapsed;
                        DateSearchVisibilityISeries = Visibility.Collapsed;
                        ConnectionVisibility = Visibility.Collapsed;
                    }
                    break;

                case "DownloadMode":
                    if (sender is DeviceController)
                    {
                        // True shows the download-mode panel and false collapses it, but only for
                        // events sent by a DeviceController.
                        DownloadModeVisibility = ToVisibility(dataModel.DownloadMode);
                    }
                    break;

                case "ImportInProgress":
                    // Import progress shows or collapses both bars regardless of device type or
                    // sender.
                    FileProgressVisibility = ToVisibility(dataModel.ImportInProgress);
                    OverallProgressVisibility = ToVisibility(dataModel.ImportInProgress);
                    break;

                case "DownloadInProgress":
                    // Download progress changes the bars only when the event comes from a
                    // DeviceController and the selected device is IS or DD; otherwise the bars
                    // keep their current visibility.
                    if ((sender is DeviceController) && (dataModel.SelectedDevice != null) &&
                        ((dataModel.SelectedDevice.DevType == AccessibleDevice.DeviceType.IS) || (dataModel.SelectedDevice.DevType == AccessibleDevice.DeviceType.DD)))
                    {
                        FileProgressVisibility = ToVisibility(dataModel.DownloadInProgress);
                        OverallProgressVisibility = ToVisibility(dataModel.DownloadInProgress);
                    }
                    break;
            }
        }

        private Visibility ToVisibility(bool visible)
        {
            // False maps to Collapsed rather than Hidden, so a control turned off here takes no
            // layout space.
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
