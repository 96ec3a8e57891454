/*
 * Backs the reports tab: it holds the selected locator serial number, incident details, analysis
 * date range, output options and criteria thresholds as bindable properties, and turns them into
 * report objects. Each Create method looks up the model name for the selected serial number and
 * picks the "DD" report classes or the other set. It fills the report from these properties and
 * writes it to a temporary file. Text reports go to an external report program through
 * LaunchReportApplication; maps go to a path the user picks and are then opened. Receive prefills
 * the serial number and dates from mediator messages, and the device controller's PropertyChanged
 * keeps the serial number list current.
 */
using Selmedex.Commands;
using Selmedex.DataModels;
using Selmedex.Enumerations;
using Selmedex.Reporting;
using Selmedex.ViewModels.Mediator;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace Selmedex.ViewModels
{
    public class ReportsTabViewModel : BaseColleague, INotifyPropertyChanged, IColleague
    {
        /// <summary>
        /// Device controller that supplies the serial numbers and whose PropertyChanged events
        /// refresh SerialNumbers.
        /// </summary>
        DeviceController dataModel;

        /// <summary>
        /// Only changed through the property setter, which accepts values already in SerialNumbers,
        /// so it stays either empty or one of the listed serials.
        /// </summary>
        string selectedLocatorSerialNumber = string.Empty;

        ObservableCollection<string> serialNumbers;

        DateTime? incidentReportDate;
        /// <summary>
        /// Kept as text in "HH:mm" form; the incident report methods add it to IncidentReportDate
        /// with TimeSpan.Parse.
        /// </summary>
        string incidentReportTime = "00:00";

        DateTime? analysisReportDateFrom;
        DateTime? analysisReportDateTo;

        /// <summary>
        /// Incident window lengths in minutes, kept as strings for the combo box and turned into
        /// numbers with int.Parse when a report is built.
        /// </summary>
        ObservableCollection<string> incidentPeriods;

        string selectedIncidentPeriod = string.Empty;

        string incidentReporterName = string.Empty;

        string incidentReportLocation = string.Empty;

        string incidentType = string.Empty;

        string incidentOperator = string.Empty;

        /// <summary>
        /// The eight criteria thresholds are held as strings for free text entry and are only
        /// turned into integers in SetupReportCriteria.
        /// </summary>
        string reportCriteriaPowerAverage = string.Empty;

        string reportCriteriaRadioAverage = string.Empty;

        string reportCriteriaAutoAverage = string.Empty;

        string reportCriteriaTransmitterAverage = string.Empty;

        string reportCriteriaPowerGood = string.Empty;

        string reportCriteriaRadioGood = string.Empty;

        string reportCriteriaAutoGood = string.Empty;

        string reportCriteriaTransmitterGood = string.Empty;

        /// <summary>
        /// Command instances are created the first time their property is read and then reused.
        /// </summary>
        ReportsTabCreateIncidentReportCommand createIncidentReportButtonCommand;
        ReportsTabCreateAnalysisReportCommand createAnalysisReportButtonCommand;
        ReportsTabCreateAnalysisMapCommand createAnalysisMapButtonCommand;
        ReportsTabCreateSummaryReportCommand createSummaryReportButtonCommand;

        /// <summary>
        /// Assigned only by Receive when a CultureInfo message arrives.
        /// </summary>
        CultureInfo displayCulture;

        public ReportsTabViewModel(DeviceController model, IMediator mediator) : base(mediator)
        {
            dataModel = model;
            // Subscribed for the life of this view model, so changes to the controller's serial
            // number list replace SerialNumbers.
            dataModel.PropertyChanged += PropertyChangedHandler;

            // Copies the current list into a new collection; later changes come through
            // PropertyChangedHandler, not through this collection.
            SerialNumbers = new ObservableCollection<string>(dataModel.DatabaseDataModel.SerialNumbersInDatabase);
            // Must run after SerialNumbers is assigned, because it and the
            // SelectedLocatorSerialNumber setter both call SerialNumbers.Contains.
            LoadSavedSerialNumbers();

            IncidentPeriods = new ObservableCollection<string> { "5", "10", "15", "20", "25", "30" };
            // The saved period is used only if it is one of the offered values; otherwise
            // SelectedIncidentPeriod stays empty, and the incident methods then leave
            // IncidentMinutes unset.
            if (IncidentPeriods.Contains(selmedex.Properties.Settings.Default.RptIncPeriod))
            {
                SelectedIncidentPeriod = selmedex.Properties.Settings.Default.RptIncPeriod;
            }

            // Default thresholds: 5 for every average criterion and 15 for every good criterion,
            // set through the properties so bindings are notified.
            ReportCriteriaPowerAverage = "5";
            ReportCriteriaRadioAverage = "5";
            ReportCriteriaAutoAverage = "5";
            ReportCriteriaTransmitterAverage = "5";
            ReportCriteriaPowerGood = "15";
            ReportCriteriaRadioGood = "15";
            ReportCriteriaAutoGood = "15";
            ReportCriteriaTransmitterGood = "15";

            // Radio button defaults: search by date range, and produce the HTML map rather than
            // KML.
            DateSearchDownloadOptionSelected = true;
            AllFilesDownloadOptionSelected = false;
            GoogleMapsOptionSelected = true;
            KMLMapOptionSelected = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Locator Expander Bindings

        public ObservableCollection<string> SerialNumbers
        {
            get { return serialNumbers; }
            // The setter replaces the whole collection and raises a change for it, so the bound
            // list rebinds to the new instance.
            set { serialNumbers = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("SerialNumbers")); } }
        }

        public string SelectedLocatorSerialNumber
        {
            get { return selectedLocatorSerialNumber; }
            // Values not in SerialNumbers are dropped without a notification, e.g. setting a
            // serial from a log entry that is not in the list leaves the previous selection in
            // place.
            set { if (SerialNumbers.Contains(value)) { selectedLocatorSerialNumber = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("SelectedLocatorSerialNumber")); } } }
        }

        #endregion

        #region Incident Report Expander Bindings

        /// <summary>
        /// Time and Date of when incident occured
        /// </summary>
        public DateTime? IncidentReportDate
        {
            get { return incidentReportDate; }
            set { incidentReportDate = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("IncidentReportDate")); } }
        }
        public string IncidentReportTime
        {
            get { return incidentReportTime; }
            // Not validated here; a malformed value is only caught when TimeSpan.Parse fails while
            // an incident report is built.
            set { incidentReportTime = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("IncidentReportTime")); } }
        }

        /// <summary>
        /// List of possible Incident Report time periods
        /// </summary>
        public ObservableCollection<string> IncidentPeriods
        {
            get { return incidentPeriods; }
            set { incidentPeriods = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("IncidentPeriods")); } }
        }

        /// <summary>
        /// Selected Incident Report time period
        /// </summary>
        public string SelectedIncidentPeriod
        {
            get { return selectedIncidentPeriod; }
            // Accepts any string; the incident methods pass it to int.Parse when it is non-empty.
            set { selectedIncidentPeriod = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("SelectedIncidentPeriod")); } }
        }

        /// <summary>
        /// Name of the person who is the subject of the incident report
        /// </summary>
        public string IncidentReporterName
        {
            get { return incidentReporterName; }
            set { incidentReporterName = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("IncidentReporterName")); } }
        }

        /// <summary>
        /// Location of where incident occured
        /// </summary>
        public string IncidentReportLocation
        {
            get { return incidentReportLocation; }
            set { incidentReportLocation = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("IncidentReportLocation")); } }
        }

        /// <summary>
        /// Type of incident
        /// </summary>
        public string IncidentType
        {
            get { return incidentType; }
            set { incidentType = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("IncidentType")); } }
        }

        /// <summary>
        /// Name of the operator of the incident
        /// </summary>
        public string IncidentOperator
        {
            get { return incidentOperator; }
            set { incidentOperator = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("IncidentOperator")); } }
        }

        public string ReportCriteriaPowerAverage
        {
            get { return reportCriteriaPowerAverage; }
            // Each criteria setter stores the raw text and notifies; parsing and the fallback for
            // bad text happen in SetupReportCriteria.
            set { reportCriteriaPowerAverage = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ReportCriteriaPowerAverage")); }
        }
        public string ReportCriteriaRadioAverage
        {
            get { return reportCriteriaRadioAverage; }
            set { reportCriteriaRadioAverage = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ReportCriteriaRadioAverage")); }
        }
        public string ReportCriteriaAutoAverage
        {
            get { return reportCriteriaAutoAverage; }
            set { reportCriteriaAutoAverage = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ReportCriteriaAutoAverage")); }
        }
        public string ReportCriteriaTransmitterAverage
        {
            get { return reportCriteriaTransmitterAverage; }
            set { reportCriteriaTransmitterAverage = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ReportCriteriaTransmitterAverage")); }
        }
        public string ReportCriteriaPowerGood
        {
            get { return reportCriteriaPowerGood; }
            set { reportCriteriaPowerGood = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ReportCriteriaPowerGood")); }
        }
        public string ReportCriteriaRadioGood
        {
            get { return reportCriteriaRadioGood; }
            set { reportCriteriaRadioGood = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ReportCriteriaRadioGood")); }
        }
        public string ReportCriteriaAutoGood
        {
            get { return reportCriteriaAutoGood; }
            set { reportCriteriaAutoGood = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ReportCriteriaAutoGood")); }
        }
        public string ReportCriteriaTransmitterGood
        {
            get { return reportCriteriaTransmitterGood; }
            set { reportCriteriaTransmitterGood = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ReportCriteriaTransmitterGood")); }
        }

        public ReportsTabCreateIncidentReportCommand CreateIncidentReportButtonCommand
        {
            get
            {
                if (createIncidentReportButtonCommand == null)
                {
                    createIncidentReportButtonCommand = new ReportsTabCreateIncidentReportCommand(this);
                }
                // Returns the cached command, creating it with this view model on the first call.
                return createIncidentReportButtonCommand;
            }
        }
        #endregion

        #region Analysis Report Expander Bindings

        /// <summary>
        /// Date/Time period attribute for LAT analysis report
        /// </summary>
        public DateTime? AnalysisReportDateFrom
        {
            get { return analysisReportDateFrom; }
            set { analysisReportDateFrom = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("AnalysisReportDateFrom")); } }
        }

        public DateTime? AnalysisReportDateTo
        {
            get { return analysisReportDateTo; }
            // Receive sets this to the last second of the chosen day, so a one-day range covers
            // the whole day.
            set { analysisReportDateTo = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("AnalysisReportDateTo")); } }
        }

        public ReportsTabCreateAnalysisReportCommand CreateAnalysisReportButtonCommand
        {
            get
            {
                if (createAnalysisReportButtonCommand == null)
                {
                    createAnalysisReportButtonCommand = new ReportsTabCreateAnalysisReportCommand(this);
                }
                // Same lazy create-and-cache pattern as the other command properties.
                return createAnalysisReportButtonCommand;
            }
        }

        public ReportsTabCreateAnalysisMapCommand CreateAnalysisMapButtonCommand
        {
            get
            {
                if (createAnalysisMapButtonCommand == null)
                {
                    createAnalysisMapButtonCommand = new ReportsTabCreateAnalysisMapCommand(this);
                }
                return createAnalysisMapButtonCommand;
            }
        }

        // radio buttons
        public bool DateSearchDownloadOptionSelected { get; set; }


        /// <summary>
        /// These option flags are plain auto-properties with no change notification.
        /// DateSearchDownloadOptionSelected decides between a date range and all dates for analysis
        /// reports and maps, and GoogleMapsOptionSelected decides between HTML and KML output.
        /// </summary>
        public bool AllFilesDownloadOptionSelected { get; set; }

        public bool GoogleMapsOptionSelected { get; set; }

        public bool KMLMapOptionSelected { get; set; }
        #endregion
        #region Summary Report Expander Bindings and commands

        public ReportsTabCreateSummaryReportCommand CreateSummaryReportButtonCommand
        {
            get
            {
                if (createSummaryReportButtonCommand == null)
                {
                    createSummaryReportButtonCommand = new ReportsTabCreateSummaryReportCommand(this);
                }
                // Cached after the first read, like the other commands.
                return createSummaryReportButtonCommand;
            }
        }

        #endregion

        /// <summary>
        /// Handles mediator messages by type: a log table entry prefills the serial number and all
        /// date fields, and a CultureInfo is stored as the display culture. Other message types are
        /// ignored.
        /// </summary>
        public void Receive(object msg)
        {
            if (msg is LogTableEntry)
            {
                LogTableEntry entry = msg as LogTableEntry;

                DateTime timestamp = entry.ActivityDate;

                // Goes through the validating setter, so an entry whose serial number is not in
                // SerialNumbers leaves the current selection unchanged while the dates below are
                // still overwritten.
                SelectedLocatorSerialNumber = entry.SerialNumber;

                AnalysisReportDateFrom = timestamp.Date;
                // For an entry at 14:37 on a given day, the range runs from 00:00:00 to 23:59:59
                // of that day.
                AnalysisReportDateTo = timestamp.Date + new TimeSpan(23, 59, 59);

                IncidentReportDate = timestamp.Date;
                // Formatted in 24-hour form to match what TimeSpan.Parse reads back, e.g. 14:37
                // stays "14:37".
                IncidentReportTime = timestamp.ToString("HH:mm");
            }
            else if (msg is CultureInfo)
            {
                displayCulture = msg as CultureInfo;
            }
        }

        /// <summary>
        /// Model names containing "DD" get the I2 incident report; every other model gets the
        /// I-series report.
        /// </summary>
        internal void CreateIncidentReport()
        {
            string mdlname = DataInterface.GetModelName(SelectedLocatorSerialNumber);
            if (mdlname.Contains("DD"))
            {
                CreateDDIncidentReport();
            }
            else
            {
                CreateISeriesIncidentReport();
            }
        }

        /// <summary>
        /// Same model-name split as the incident report: names containing "DD" use the I2 analysis
        /// report.
        /// </summary>
        internal void CreateAnalysisReport()
        {
            string mdlname = DataInterface.GetModelName(SelectedLocatorSerialNumber);
            if (mdlname.Contains("DD"))
            {
                CreateI2AnalysisReport();
            }
            else
            {
                CreateISeriesAnalysisReport();
            }
        }

        /// <summary>
        /// Same model-name split, choosing the I2 or I-series map builder.
        /// </summary>
        internal void CreateAnalysisMap()
        {
            string mdlname = DataInterface.GetModelName(SelectedLocatorSerialNumber);
            if (mdlname.Contains("DD"))
            {
                CreateAnalysisMapI2();
            }
            else
            {
                CreateAnalysisMapIseries();
            }
        }

        /// <summary>
        /// Builds a map for the selected serial number, either for the analysis date range or for
        /// all dates. It writes it to a temporary file as Google HTML or KML, asks the user where
        /// to save it, copies it there and opens it.
        /// </summary>
        internal void CreateAnalysisMapIseries()
        {
            MapReport rpt = new MapReport
            {
                SerialNumber = SelectedLocatorSerialNumber,
            };

            if (DateSearchDownloadOptionSelected)
            {
                rpt.SelectAllDates = false;

                // Reading .Value on a null date throws InvalidOperationException; the catch turns
                // a missing start date into a message and stops before any temp file is made.
                try
                {
                    rpt.TimeFrom = AnalysisReportDateFrom.Value;
                }
                catch
                {
                    MessageBox.Show(selmedex.StringTables.UiStrings.SelectPeriod, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                try
                {
                    rpt.TimeTo = AnalysisReportDateTo.Value;
                }
                catch
                {
                    MessageBox.Show(selmedex.StringTables.UiStrings.SelectPeriod, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

            }
            else
            {
                rpt.SelectAllDates = true;
            }

            MapReportResultCode res;

            // GetTempFileName creates an empty temporary file; each failure or cancel path below
            // deletes it.
            string tempFileName = Path.GetTempFileName();
            string saveFileName = string.Empty;
            string ext = string.Empty;
            string filter = string.Empty;

            // When GoogleMapsOptionSelected is false the KML branch runs, whatever the KML flag
            // holds.
            if (GoogleMapsOptionSelected)
            {
                rpt.FileName = tempFileName;
                rpt.MapType = MapReportType.GoogleHtml;
                res = rpt.CreateReport(QueryType.SerialNumberDateRange);
                // Suggested save name is the serial number plus the extension, e.g. serial "A123"
                // becomes "A123.html".
                saveFileName = rpt.SerialNumber + ".html";
                ext = ".html";
                filter = "HTML documents |*.html;*.htm";
            }
            else
            {
                rpt.FileName = tempFileName;
                rpt.MapType = MapReportType.Kml;
                res = rpt.CreateReport(QueryType.SerialNumberDateRange);
                saveFileName = rpt.SerialNumber + ".kml";
                ext = ".kml";
                filter = "KML documents |*.kml";
            }

            if (res == MapReportResultCode.Ok)
            {
                // The dialog may change saveFileName through ref; cancelling deletes the temp file
                // and ends without saving.
                if (!GetExportFileName(ref saveFileName, ext, filter))
                {
                    DataInterface.DeleteTempFile(tempFileName);
                    // operation cancelled
                    return;
                }
                try
                {
                    // Overwrites any existing file at the chosen path, then opens the copy with
                    // the application associated with its extension.
                    File.Copy(tempFileName, saveFileName, true);
                    Process.Start(saveFileName);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("btnCreateLatMap_Click", ErrorLogger.LogType.Exception, ex.Message);
                    MessageBox.Show(ex.Message, selmedex.StringTables.UiStrings.Exception, MessageBoxButton.OK, MessageBoxImage.Hand);
                }


            }

            // The result checks are separate ifs, but only one code can match, so at most one
            // message is shown.
            if (res == MapReportResultCode.NoLogs)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.NoLogsQuery, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                DataInterface.DeleteTempFile(tempFileName);
            }

            if (res == MapReportResultCode.NoGpsData)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.NoGpsData, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                DataInterface.DeleteTempFile(tempFileName);
            }
        }

        /// <summary>
        /// Same flow as CreateAnalysisMapIseries, using the I2 map builder.
        /// </summary>
        internal void CreateAnalysisMapI2()
        {
            MapReportI2 rpt = new MapReportI2
            {
                SerialNumber = SelectedLocatorSerialNumber,
            };

            if (DateSearchDownloadOptionSelected)
            {
                rpt.SelectAllDates = false;

                try
                {
                    rpt.TimeFrom = AnalysisReportDateFrom.Value;
                }
                catch
                {
                    MessageBox.Show(selmedex.StringTables.UiStrings.SelectPeriod, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                try
                {
                    rpt.TimeTo = AnalysisReportDateTo.Value;
                }
                catch
                {
                    MessageBox.Show(selmedex.StringTables.UiStrings.SelectPeriod, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

            }
            else
            {
                rpt.SelectAllDates = true;
            }

            MapReportResultCode res;

            string tempFileName = Path.GetTempFileName();
            string saveFileName = string.Empty;
            string ext = string.Empty;
            string filter = string.Empty;

            if (GoogleMapsOptionSelected)
            {
                rpt.FileName = tempFileName;
                rpt.MapType = MapReportType.GoogleHtml;
                res = rpt.CreateReport(QueryType.SerialNumberDateRange);
                saveFileName = rpt.SerialNumber + ".html";
                ext = ".html";
                filter = "HTML documents |*.html;*.htm";
            }
            else
            {
                rpt.FileName = tempFileName;
                rpt.MapType = MapReportType.Kml;
                saveFileName = rpt.SerialNumber + ".kml";
                ext = ".kml";
                filter = "KML documents |*.kml";
            }

            // Builds the report for whichever map type was set above; res holds the result of this
            // call.
            res = rpt.CreateReport(QueryType.SerialNumberDateRange);

            if (res == MapReportResultCode.Ok)
            {
                if (!GetExportFileName(ref saveFileName, ext, filter))
                {
                    DataInterface.DeleteTempFile(tempFileName);
                    // operation cancelled
                    return;
                }
                try
                {
                    File.Copy(tempFileName, saveFileName, true);
                    Process.Start(saveFileName);
                }
                catch (Exception ex)
                {
                    // Copy or open failures are logged under this method's name and shown to the
                    // user.
                    ErrorLogger.Log("CreateAnalysisMapI2", ErrorLogger.LogType.Exception, ex.Message);
                    MessageBox.Show(ex.Message, selmedex.StringTables.UiStrings.Exception, MessageBoxButton.OK, MessageBoxImage.Hand);
                }


            }

            if (res == MapReportResultCode.NoLogs)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.NoLogsQuery, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                DataInterface.DeleteTempFile(tempFileName);
            }

            if (res == MapReportResultCode.NoGpsData)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.NoGpsData, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                DataInterface.DeleteTempFile(tempFileName);
            }
        }

        /// <summary>
        /// Builds a summary report for the selected serial number, using the I2 class when the
        /// model name contains "DD", and hands the temp file to the external report program.
        /// </summary>
        internal void CreateSummaryReport()
        {
            ISummaryReport rpt;
            string mdlname = DataInterface.GetModelName(selectedLocatorSerialNumber);

            if (mdlname.Contains("DD"))
            {
                rpt = new SummaryReportI2
                {
                    SerialNumber = SelectedLocatorSerialNumber,
                    ReportFor = IncidentReporterName
                };
            }
            else
            {
                rpt = new SummaryReport
                {
                    SerialNumber = SelectedLocatorSerialNumber,
                    ReportFor = IncidentReporterName
                };
            }

            // The report writes into this temporary file, and LaunchReportApplication passes its
            // path to the report program or deletes it on failure.
            string filename = Path.GetTempFileName();

            ResultCode res = rpt.CreateReport(filename);

            LaunchReportApplication(filename, res, "iseries_summary");

        }
        /// <summary>
        /// Builds the I2 summary report directly, without the model-name lookup used by
        /// CreateSummaryReport.
        /// </summary>
        internal void CreateSummaryReportDD()
        {
            SummaryReportI2 rpt = new SummaryReportI2
            {
                SerialNumber = SelectedLocatorSerialNumber,
                ReportFor = IncidentReporterName
            };

            string filename = Path.GetTempFileName();

            ResultCode res = rpt.CreateReport(filename);

            LaunchReportApplication(filename, res, "iseries_summary");
        }
        /// <summary>
        /// Builds the I2 incident report from the incident fields, the incident time and optional
        /// period, and the criteria thresholds, then passes it to the report program.
        /// </summary>
        private void CreateDDIncidentReport()
        {
            IncidentReportI2 rpt = new IncidentReportI2
            {
                ReportFor = IncidentReporterName,
                SerialNumber = SelectedLocatorSerialNumber,
                Location = IncidentReportLocation,
                IncidentType = IncidentType,
                Operator = IncidentOperator
            };

            rpt.SerialNumber = SelectedLocatorSerialNumber;
            try
            {
                // Combines the date and the "HH:mm" text, e.g. a chosen day plus "14:30" gives
                // 14:30 on that day. A null date or unparsable time lands in the catch and stops
                // with a message.
                rpt.IncidentTime = IncidentReportDate.Value + TimeSpan.Parse(IncidentReportTime);
            }
            catch
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.SelectDateTime, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // With no period selected IncidentMinutes keeps the report's own value; otherwise, for
            // example, "15" becomes 15.
            if (!string.IsNullOrEmpty(SelectedIncidentPeriod))
            {
                rpt.IncidentMinutes = int.Parse(SelectedIncidentPeriod);
            }

            // Thresholds must be copied onto the report before CreateReport runs.
            SetupReportCriteria(rpt);

            string filename = Path.GetTempFileName();
            ResultCode res = rpt.CreateReport(filename);
            LaunchReportApplication(filename, res, "i2_incident");

        }

        /// <summary>
        /// On success starts the external report program with the report type, the temp file path
        /// and the language setting. On no schema or no logs it shows a message and deletes the
        /// temp file. Result codes other than these three leave the file in place with no message.
        /// </summary>
        private void LaunchReportApplication(string filename, ResultCode res, string reportType)
        {
            if (res == ResultCode.Ok)
            {
                try
                {
                    // For "i2_incident" the arguments are i2_incident_report, the quoted temp path
                    // (quotes keep paths with spaces intact), and the Language setting.
                    Process.Start("dalnera.exe", reportType + "_report \"" + filename + "\" " + selmedex.Properties.Settings.Default.Language);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("LaunchReportApplication", ErrorLogger.LogType.Exception, ex.Message);
                    MessageBox.Show(ex.Message, selmedex.StringTables.UiStrings.Exception, MessageBoxButton.OK, MessageBoxImage.Hand);
                    // The temp file is removed only if the program could not be started; on
                    // success it is left for the launched program.
                    DataInterface.DeleteTempFile(filename);
                }
            }
            if (res == ResultCode.NoSchema)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.NoSchema, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                DataInterface.DeleteTempFile(filename);

            }
            if (res == ResultCode.NoLogs)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.NoLogsQuery, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                DataInterface.DeleteTempFile(filename);

            }
        }

        /// <summary>
        /// Same steps as CreateDDIncidentReport using the I-series incident report class and the
        /// "iseries_incident" report type.
        /// </summary>
        private void CreateISeriesIncidentReport()
        {
            IncidentReport rpt = new IncidentReport
            {
                ReportFor = IncidentReporterName,
                SerialNumber = SelectedLocatorSerialNumber,
                Location = IncidentReportLocation,
                IncidentType = IncidentType,
                Operator = IncidentOperator
            };

            rpt.SerialNumber = SelectedLocatorSerialNumber;
            try
            {
                rpt.IncidentTime = IncidentReportDate.Value + TimeSpan.Parse(IncidentReportTime);
            }
            catch
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.SelectDateTime, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (!string.IsNullOrEmpty(SelectedIncidentPeriod))
            {
                rpt.IncidentMinutes = int.Parse(SelectedIncidentPeriod);
            }

            SetupReportCriteria(rpt);

            string filename = Path.GetTempFileName();

            ResultCode res = rpt.CreateReport(filename);

            LaunchReportApplication(filename, res, "iseries_incident");

        }

        /// <summary>
        /// Builds the I-series analysis report for the date range or all dates, applies the
        /// criteria thresholds and launches it as "iseries_locator_analysis".
        /// </summary>
        private void CreateISeriesAnalysisReport()
        {
            LatReport rpt = new LatReport
            {
                SerialNumber = SelectedLocatorSerialNumber,
                ReportFor = IncidentReporterName
            };

            if (DateSearchDownloadOptionSelected)
            {
                rpt.SelectAllDates = false;

                try
                {
                    // A null start or end date throws on .Value and stops with a message before a
                    // temp file is created.
                    rpt.TimeFrom = AnalysisReportDateFrom.Value;
                }
                catch
                {
                    MessageBox.Show(selmedex.StringTables.UiStrings.SelectPeriod, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                try
                {
                    rpt.TimeTo = AnalysisReportDateTo.Value;
                }
                catch
                {
                    MessageBox.Show(selmedex.StringTables.UiStrings.SelectPeriod, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

            }
            else
            {
                rpt.SelectAllDates = true;
            }

            SetupReportCriteria(rpt);

            string filename = Path.GetTempFileName();

            ResultCode res = rpt.CreateReport(filename);

            LaunchReportApplication(filename, res, "iseries_locator_analysis");
        }

        /// <summary>
        /// I2 counterpart of CreateISeriesAnalysisReport, launched as "i2_locator_analysis".
        /// </summary>
        private void CreateI2AnalysisReport()
        {
            LatReportI2 rpt = new LatReportI2
            {
                SerialNumber = SelectedLocatorSerialNumber,
                ReportFor = IncidentReporterName
            };

            if (DateSearchDownloadOptionSelected)
            {
                rpt.SelectAllDates = false;

                try
                {
                    rpt.TimeFrom = AnalysisReportDateFrom.Value;
                }
                catch
                {
                    MessageBox.Show(selmedex.StringTables.UiStrings.SelectPeriod, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                try
                {
                    rpt.TimeTo = AnalysisReportDateTo.Value;
                }
                catch
                {
                    MessageBox.Show(selmedex.StringTables.UiStrings.SelectPeriod, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

            }
            else
            {
                rpt.SelectAllDates = true;
            }

            SetupReportCriteria(rpt);

            string filename = Path.GetTempFileName();

            ResultCode res = rpt.CreateReport(filename);

            LaunchReportApplication(filename, res, "i2_locator_analysis");
        }

        /// <summary>
        /// Shows a save dialog prefilled with fileName, extension and filter; returns true and
        /// replaces fileName with the chosen path only when the user confirms.
        /// </summary>
        private bool GetExportFileName(ref string fileName, string extension, string filter)
        {
            SaveFileDialog saveFileDiag = new SaveFileDialog
            {
                FileName = fileName,
                DefaultExt = extension,
                Filter = filter
            };

            // ShowDialog returns a nullable bool, so both false and null count as cancel.
            if (saveFileDiag.ShowDialog() != true)
            {
                return false;
            }

            fileName = saveFileDiag.FileName;

            return true;
        }

        /// <summary>
        /// Restores the saved serial number only if it is still in the list, so a serial no longer
        /// present leaves the selection empty.
        /// </summary>
        private void LoadSavedSerialNumbers()
        {
            if (SerialNumbers.Contains(selmedex.Properties.Settings.Default.RptIncSerialNumber))
            {
                SelectedLocatorSerialNumber = selmedex.Properties.Settings.Default.RptIncSerialNumber;
            }
        }

        /// <summary>
        /// Reacts only to "SerialNumbersInDatabase" changes from the controller by replacing
        /// SerialNumbers with a fresh copy; the current selection string is kept as is.
        /// </summary>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                #region Serial Numbers PropertyChanged
                case "SerialNumbersInDatabase":
                    SerialNumbers = new ObservableCollection<string>(dataModel.SerialNumbersInDatabase);
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Sets the report criteria thresholds to the user defined values in GUI
        /// </summary>
        private void SetupReportCriteria(Selmedex.Reporting.ICriteriaBasedReport rpt)
        {
            // int.TryParse sets val to 0 when the text does not parse, so blank or non-numeric
            // text such as "abc" becomes a threshold of 0, while "15" becomes 15.
            int val;

            int.TryParse(ReportCriteriaPowerAverage, out val);
            rpt.CriteriaPowerAvg = val;

            int.TryParse(ReportCriteriaRadioAverage, out val);
            rpt.CriteriaRadioAvg = val;

            int.TryParse(ReportCriteriaAutoAverage, out val);
            rpt.CriteriaAutoAvg = val;

            int.TryParse(ReportCriteriaTransmitterAverage, out val);
            rpt.CriteriaTransmitterAvg = val;

            int.TryParse(ReportCriteriaPowerGood, out val);
            rpt.CriteriaPowerGood = val;

            int.TryParse(ReportCriteriaRadioGood, out val);
            rpt.CriteriaRadioGood = val;

            int.TryParse(ReportCriteriaAutoGood, out val);
            rpt.CriteriaAutoGood = val;

            int.TryParse(ReportCriteriaTransmitterGood, out val);
            rpt.CriteriaTransmitterGood = val;
        }
    }


}
