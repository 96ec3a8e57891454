/*
 * Holds every translated label that the WPF views bind to, and switches the application's display
 * culture and CSV culture while it runs. A language choice comes in through SelectedCulture, which
 * stores the code in the user settings and calls SetLanguage. SetLanguage sets the thread cultures
 * and the CultureInfo property, which reloads every label from UiStrings, rebuilds the help menu
 * from PDF files under Help and sets SelectedCsvFormat to the same culture. SelectedCsvFormat then
 * passes that culture to the mediator, the device controller, WPFLocalizeExtension and the current
 * locator. DisplaySupportedLanguages offers only the bundled cultures that have their own
 * resources, and reapplies the saved one on the UI thread.
 */
namespace Selmedex.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Resources;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using Selmedex.Commands;
    using Selmedex.DataModels;
    using Selmedex.ViewModels.Mediator;
    using selmedex.Properties;
    using selmedex.StringTables;
    using WPFLocalizeExtension.Engine;

    /// <summary>
    /// A mediator colleague that only sends: culture changes go out through the base class's
    /// Mediator, and incoming messages are ignored. It declares its own PropertyChanged event.
    /// Every string property setter raises that event even when the new value equals the old one,
    /// so choosing the same language again still refreshes the bound screen.
    /// </summary>
    public class LocalisationViewModel : BaseColleague, INotifyPropertyChanged, IColleague
    {
        /// <summary>
        /// Maps each manual's menu item name, such as menuitemUser_Manual, to the PDF path it was
        /// found at. PopulateHelpMenu empties and refills it on each culture change. The About and
        /// User Guide items are added to the menu without getting an entry here.
        /// </summary>
        private Dictionary<string, string> helpFileDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Receives the CSV culture, and through ISeriesDataModel.CurrentLocator the locator
        /// culture, whenever a culture is applied. If there is no current locator,
        /// SelectedCsvFormat throws, and SetLanguage logs the error instead of throwing.
        /// </summary>
        private DeviceController controller;
        /// <summary>
        /// The culture last given to the CultureInfo property, null until the first one is applied.
        /// ConvertCultureString turns it into the CsvFormats entry that becomes SelectedCsvFormat.
        /// </summary>
        private CultureInfo cultureInfo;
        /// <summary>
        /// Bound to the Help menu: first one item for each PDF manual found, then About and User
        /// Guide. It is emptied and rebuilt in place on each culture change, so the binding keeps
        /// the same collection.
        /// </summary>
        private ObservableCollection<MenuItem> helpItems = new ObservableCollection<MenuItem>();
        /// <summary>
        /// Backing field for SelectedHelpItem, which only stores the value and notifies listeners.
        /// </summary>
        private MenuItem selecteHelpItem;
        /// <summary>
        /// Created on first use by HelpMenuCommand and then shared by every help item, so
        /// rebuilding the menu reuses one command object.
        /// </summary>
        private MainMenuHelpCommand helpMenuCommand;

        /// <summary>
        /// Unlike the other labels, this starts with resource text, read while the view model is
        /// being built. UpdateWords overwrites it on each culture change.
        /// </summary>
        private string softwareVersion = UiStrings.SoftwareVersion;
        /// <summary>
        /// Every culture the runtime reports, each as the native name, a tab and the culture name
        /// in brackets. The constructor fills it once, and nothing in this class refills it.
        /// </summary>
        private ObservableCollection<string> csvFormats = new ObservableCollection<string>();
        /// <summary>
        /// Holds either a CsvFormats entry or a bare culture name; the setter accepts both forms.
        /// </summary>
        private string selectedCsvFormat = string.Empty;
        /// <summary>
        /// Like most label fields below, this starts empty and gets its text only when UpdateWords
        /// runs. That happens first when the CultureInfo property is set, directly or through
        /// SetLanguage.
        /// </summary>
        private string manageDevice = string.Empty;
        private string retrieveLogs = string.Empty;
        private string contentDataGrid = string.Empty;
        private string fileDataGrid = string.Empty;
        private string reportForView = string.Empty;
        private string exportLsm = string.Empty;
        private string editFormats = string.Empty;
        private string export = string.Empty;
        private string exportCsv = string.Empty;
        private string gpx = string.Empty;
        private string line = string.Empty;
        private string circles = string.Empty;
        private string flags = string.Empty;
        private string lsmShort = string.Empty;
        private string reports = string.Empty;
        private string view = string.Empty;
        private string locator = string.Empty;
        private string refreshLocators = string.Empty;
        private string getStatusFleet = string.Empty;
        private string getStatusLocator = string.Empty;
        private string lastStatus = string.Empty;
        private string uploadFolder = string.Empty;
        private string uploadFile = string.Empty;
        private string change = string.Empty;
        private string maps = string.Empty;
        private string kml = string.Empty;
        private string exportGoogleHtml = string.Empty;
        private string create = string.Empty;
        private string download = string.Empty;
        private string allFiles = string.Empty;
        private string date = string.Empty;
        private string search = string.Empty;
        private string fileRange = string.Empty;
        private string edit = string.Empty;
        private string importFolder = string.Empty;
        private string importFile = string.Empty;
        private string quitApp = string.Empty;
        private string help = string.Empty;
        private string homeScreen = string.Empty;
        private string unpairBluetooth = string.Empty;
        private string ready = string.Empty;
        private string csvPath = string.Empty;
        private string databaseFile = string.Empty;
        private string data = string.Empty;
        private string importCsvToDb = string.Empty;
        private string language = string.Empty;
        private string fleetStatus = string.Empty;
        private string department = string.Empty;
        private string userName = string.Empty;
        private string upload = string.Empty;
        private string frequency = string.Empty;
        private string senderDepartment = string.Empty;
        private string senderName = string.Empty;
        private string startCode = string.Empty;
        private string identification = string.Empty;
        private string useLSM = string.Empty;
        /// <summary>
        /// The bundled cultures that have their own UI resource set, in the same native name, tab,
        /// [name] form as CsvFormats. DisplaySupportedLanguages empties and refills it.
        /// </summary>
        private ObservableCollection<string> supportedCultures = new ObservableCollection<string>();
        private string model = string.Empty;
        private string lsmFull = string.Empty;
        private string summaryReport = string.Empty;
        private string dateFromTo = string.Empty;
        private string lat = string.Empty;
        private string averagePc = string.Empty;
        private string goodPc = string.Empty;
        private string performanceCriteria = string.Empty;
        private string incidentType = string.Empty;
        private string incidentLocation = string.Empty;
        private string incidentDateTime = string.Empty;
        /// <summary>
        /// Must hold a tab followed by the bracketed culture code, because the SelectedCulture
        /// setter reads the code from the second tab-separated part.
        /// </summary>
        private string selectedCulture = string.Empty;
        private string reportFor = string.Empty;
        private string incidentRange = string.Empty;
        private string incidentReport = string.Empty;
        private string overallProgress = string.Empty;
        private string fileProgress = string.Empty;
        private string filesOnLocator = string.Empty;
        private string transferredBy = string.Empty;
        private string status = string.Empty;
        private string notConn = string.Empty;
        private string batteryLevel = string.Empty;
        private string to = string.Empty;
        private string calDue = string.Empty;
        private string dateTime = string.Empty;
        private string contact = string.Empty;
        private string connectLocator = string.Empty;
        private string connectedLocator = string.Empty;
        private string serialNumber = string.Empty;
        private string connection = string.Empty;
        private string firmwareVersion = string.Empty;
        private string available = string.Empty;
        private string device = string.Empty;
        private string update = string.Empty;
        private string information = string.Empty;
        private string owner = string.Empty;
        private string user = string.Empty;
        private string phone = string.Empty;
        private string email = string.Empty;
        private string webAddress = string.Empty;
        private string maintenance = string.Empty;
        private string healthCheck = string.Empty;
        private string last = string.Empty;
        private string next = string.Empty;
        private string monthly = string.Empty;
        private string daily = string.Empty;
        private string yearly = string.Empty;
        private string locked = string.Empty;
        private string calSafe = string.Empty;
        private string calibration = string.Empty;
        private string alerts = string.Empty;
        private string faultAlert = string.Empty;
        private string swingAlert = string.Empty;
        private string hazardZone = string.Empty;
        private string communication = string.Empty;
        private string settings = string.Empty;
        private string logo = string.Empty;
        private string select = string.Empty;
        private string reset = string.Empty;
        private string percentage = string.Empty;
        private string from = string.Empty;
        private string reportSettings = string.Empty;
        private string customFormats = string.Empty;
        private string separator = string.Empty;
        private string deleteSelected = string.Empty;
        private string save = string.Empty;
        private string close = string.Empty;
        private string delete = string.Empty;
        private string transmitterDetails = string.Empty;
        private string createdAt = string.Empty;
        private string resources = string.Empty;
        private string durationOfUse = string.Empty;
        private string averageScanDuration = string.Empty;
        private string numberOfScans = string.Empty;
        private string scansWithProductTestResults = string.Empty;
        private string locatorMode = string.Empty;
        private string mode = string.Empty;
        private string scoreCriteria = string.Empty;
        private string transferToDXManager = string.Empty;
        private string managerFullName = string.Empty;
        private string operatorName = string.Empty;
        /// <summary>
        /// Backing field for Operator. A field named operator would need an @ prefix, because
        /// operator is a C# keyword.
        /// </summary>
        private string operatorr = string.Empty;
        private string dayUse = string.Empty;
        private string incidentPeriod = string.Empty;
        private string dayDetail = string.Empty;
        private string fileCount = string.Empty;
        private string browse = string.Empty;
        /// <summary>
        /// Label text filled from UiStrings.Password by UpdateWords, like the fields around it.
        /// </summary>
        private string password = string.Empty;
        private string login = string.Empty;
        private string uploadTo = string.Empty;
        private string uploadProgress = string.Empty;
        private string loginSuccessful = string.Empty;
        private string loginFailed = string.Empty;
        private string verification = string.Empty;
        private string certificates = string.Empty;
        private string utcTimeZone = string.Empty;
        private string updateLocatorTime = string.Empty;
        private string csvFormat = string.Empty;
        private string userGuide = string.Empty;
        private string about = string.Empty;

        /// <summary>
        /// Stores the controller and fills CsvFormats from CultureInfo.GetCultures(AllCultures),
        /// neutral and specific cultures alike. No culture is applied here, so the labels stay
        /// empty until CultureInfo, SelectedCulture or SetLanguage is used.
        /// </summary>
        public LocalisationViewModel(DeviceController controller, IMediator mediator)
            : base(mediator)
        {
            this.controller = controller;
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (var culture in cultures)
            {
                // For en-GB this adds English (United Kingdom), a tab, then [en-GB]. The tab keeps
                // the native name apart from the bracketed code, which SelectedCsvFormat later
                // cuts back out. Items go into the existing collection, so its own change events
                // update a bound list.
                this.CsvFormats.Add(culture.NativeName + "\t[" + culture.ToString() + "]");
            }
        }

        /// <summary>
        /// property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// gets or sets help file dictionary
        /// </summary>
        public Dictionary<string, string> HelpFileDictionary
        {
            get
            {
                return this.helpFileDictionary;
            }

            // Replacing the dictionary raises no PropertyChanged. PopulateHelpMenu empties and
            // fills whichever instance is current at the time.
            set
            {
                this.helpFileDictionary = value;
            }
        }

        /// <summary>
        /// gets or sets culture info
        /// </summary>
        public CultureInfo CultureInfo
        {
            // Null until a culture has been applied.
            get
            {
                return this.cultureInfo;
            }

            // The order matters. Both thread cultures are set first, because PopulateHelpMenu
            // picks its Help subfolder from the current UI culture's name. UpdateWords runs before
            // PopulateHelpMenu, because the About and User Guide headers are read from the freshly
            // loaded labels. A null value throws on the thread assignment before any field
            // changes.
            set
            {
                // These assignments affect only the calling thread, so the labels and the Help
                // folder are chosen using that thread's culture. CurrentCulture governs number and
                // date formatting, and CurrentUICulture governs the resource lookups and the
                // folder name.
                Thread.CurrentThread.CurrentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                this.cultureInfo = value;
                this.UpdateWords();
                this.PopulateHelpMenu();
                this.OnPropertyChanged("CultureInfo");

                // Mirrors the UI culture into the CSV culture: de becomes Deutsch, a tab, then
                // [de], which the SelectedCsvFormat setter then spreads to the mediator, the
                // controller, WPFLocalizeExtension and the current locator.
                this.SelectedCsvFormat = this.ConvertCultureString(this.cultureInfo);
            }
        }

        /// <summary>
        /// The list a CSV culture is picked from. Its setter raises the change inline instead of
        /// through OnPropertyChanged, with the same effect.
        /// </summary>
        public ObservableCollection<String> CsvFormats
        {
            get
            {
                return this.csvFormats;
            }

            set
            {
                // Replacing the list notifies bindings but leaves SelectedCsvFormat unchanged, so
                // the selection can name an entry the new list lacks.
                this.csvFormats = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CsvFormats"));
                }
            }
        }

        /// <summary>
        /// Applies a CSV culture. The raw value is stored and announced first, then parsed into a
        /// culture name, and that name is handed to four consumers in turn.
        /// </summary>
        public string SelectedCsvFormat
        {
            get
            {
                return this.selectedCsvFormat;
            }

            set
            {
                this.selectedCsvFormat = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedCsvFormat"));
                }

                // A null value throws here, after the field has changed and listeners have been
                // told. Deutsch, a tab, then [de] splits into two parts. A bare name such as fr
                // has no tab and gives a single part.
                string[] parts = this.selectedCsvFormat.Split('\t');
                string cultureCode = string.Empty;
                if (parts.Length == 1)
                {
                    // A single part is taken to be the culture name itself, so callers can pass fr
                    // directly.
                    cultureCode = parts[0];
                }
                else if (parts.Length == 2)
                {
                    cultureCode = parts[1];
                    // Trim removes characters only at the ends, so [en-GB] becomes en-GB after
                    // both trims. Brackets inside the native name are in the first part and are
                    // never looked at.
                    cultureCode = cultureCode.Trim('[');
                    cultureCode = cultureCode.Trim(']');
                }

                // The mediator is told before the controller, WPFLocalizeExtension and the locator
                // are updated. A name .NET does not recognise makes the CultureInfo constructor
                // throw CultureNotFoundException here, so none of those three changes.
                this.Mediator.SendMessage(this, new CultureInfo(cultureCode));
                // Each consumer gets its own CultureInfo instance built from the same name.
                this.controller.CsvCulture = new CultureInfo(cultureCode);
                // Switches the culture used by WPFLocalizeExtension markup bindings, so text bound
                // through that library follows this choice.
                LocalizeDictionary.Instance.Culture = new CultureInfo(cultureCode);
                // Throws when the data model has no current locator. Nothing in this setter
                // catches it, so the exception reaches whoever assigned the property.
                this.controller.ISeriesDataModel.CurrentLocator.SetCulture(new CultureInfo(cultureCode));
            }
        }

        /// <summary>
        /// gets or sets the software version
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                return this.softwareVersion;
            }

            // Set by UpdateWords on every culture change, replacing the value read at
            // construction.
            set
            {
                this.softwareVersion = value;
                this.OnPropertyChanged("SoftwareVersion");
            }
        }

        /// <summary>
        /// gets or sets content data grid
        /// </summary>
        public string ContentDataGrid
        {
            get
            {
                return this.contentDataGrid;
            }

            // This and the following label setters store the text and raise PropertyChanged with
            // the property's own name. That string must match the property name exactly, or bound
            // controls will not refresh.
            set
            {
                this.contentDataGrid = value;
                this.OnPropertyChanged("ContentDataGrid");
            }
        }

        /// <summary>
        /// gets or sets file data grid
        /// </summary>
        public string FileDataGrid
        {
            get
            {
                return this.fileDataGrid;
            }

            set
            {
                this.fileDataGrid = value;
                this.OnPropertyChanged("FileDataGrid");
            }
        }

        /// <summary>
        /// gets or sets report for view
        /// </summary>
        public string ReportForView
        {
            get
            {
                return this.reportForView;
            }

            set
            {
                this.reportForView = value;
                this.OnPropertyChanged("ReportForView");
            }
        }

        /// <summary>
        /// gets or sets export lsm
        /// </summary>
        public string ExportLsm
        {
            get
            {
                return this.exportLsm;
            }

            set
            {
                this.exportLsm = value;
                this.OnPropertyChanged("ExportLsm");
            }
        }

        /// <summary>
        /// gets or sets edit formats
        /// </summary>
        public string EditFormats
        {
            get
            {
                return this.editFormats;
            }

            set
            {
                this.editFormats = value;
                this.OnPropertyChanged("EditFormats");
            }
        }

        /// <summary>
        /// gets or sets export
        /// </summary>
        public string Export
        {
            get
            {
                return this.export;
            }

            set
            {
                this.export = value;
                this.OnPropertyChanged("Export");
            }
        }

        /// <summary>
        /// gets or sets export csv
        /// </summary>
        public string ExportCsv
        {
            get
            {
                return this.exportCsv;
            }

            set
            {
                this.exportCsv = value;
                this.OnPropertyChanged("ExportCsv");
            }
        }

        /// <summary>
        /// gets or sets gpx
        /// </summary>
        public string Gpx
        {
            get
            {
                return this.gpx;
            }

            set
            {
                this.gpx = value;
                this.OnPropertyChanged("Gpx");
            }
        }

        /// <summary>
        /// gets or sets line
        /// </summary>
        public string Line
        {
            get
            {
                return this.line;
            }

            set
            {
                this.line = value;
                this.OnPropertyChanged("Line");
            }
        }

        /// <summary>
        /// gets or sets circles
        /// </summary>
        public string Circles
        {
            get
            {
                return this.circles;
            }

            set
            {
                this.circles = value;
                this.OnPropertyChanged("Circles");
            }
        }

        /// <summary>
        /// gets or sets flags
        /// </summary>
        public string Flags
        {
            get
            {
                return this.flags;
            }

            set
            {
                this.flags = value;
                this.OnPropertyChanged("Flags");
            }
        }

        /// <summary>
        /// gets or sets lsm short
        /// </summary>
        public string LsmShort
        {
            get
            {
                return this.lsmShort;
            }

            set
            {
                this.lsmShort = value;
                this.OnPropertyChanged("LsmShort");
            }
        }

        /// <summary>
        /// gets or sets reports
        /// </summary>
        public string Reports
        {
            get
            {
                return this.reports;
            }

            set
            {
                this.reports = value;
                this.OnPropertyChanged("Reports");
            }
        }

        /// <summary>
        /// gets or sets view
        /// </summary>
        public string View
        {
            get
            {
                return this.view;
            }

            set
            {
                this.view = value;
                this.OnPropertyChanged("View");
            }
        }

        /// <summary>
        /// gets or sets locator
        /// </summary>
        public string Locator
        {
            get
            {
                return this.locator;
            }

            set
            {
                this.locator = value;
                this.OnPropertyChanged("Locator");
            }
        }

        /// <summary>
        /// gets or sets RefreshLocators
        /// </summary>
        public string RefreshLocators
        {
            get
            {
                return this.refreshLocators;
            }

            set
            {
                this.refreshLocators = value;
                this.OnPropertyChanged("RefreshLocators");
            }
        }

        /// <summary>
        /// gets or sets GetStatusFleet
        /// </summary>
        public string GetStatusFleet
        {
            get
            {
                return this.getStatusFleet;
            }

            set
            {
                this.getStatusFleet = value;
                this.OnPropertyChanged("GetStatusFleet");
            }
        }

        /// <summary>
        /// gets or sets GetStatusLocator
        /// </summary>
        public string GetStatusLocator
        {
            get
            {
                return this.getStatusLocator;
            }

            set
            {
                this.getStatusLocator = value;
                this.OnPropertyChanged("GetStatusLocator");
            }
        }

        /// <summary>
        /// gets or sets LastStatus
        /// </summary>
        public string LastStatus
        {
            get
            {
                return this.lastStatus;
            }

            set
            {
                this.lastStatus = value;
                this.OnPropertyChanged("LastStatus");
            }
        }

        /// <summary>
        /// gets or sets upload folder
        /// </summary>
        public string UploadFolder
        {
            get
            {
                return this.uploadFolder;
            }

            set
            {
                this.uploadFolder = value;
                this.OnPropertyChanged("UploadFolder");
            }
        }

        /// <summary>
        /// gets or sets upload file
        /// </summary>
        public string UploadFile
        {
            get
            {
                return this.uploadFile;
            }

            set
            {
                this.uploadFile = value;
                this.OnPropertyChanged("UploadFile");
            }
        }

        /// <summary>
        /// gets or sets change
        /// </summary>
        public string Change
        {
            get
            {
                return this.change;
            }

            set
            {
                this.change = value;
                this.OnPropertyChanged("Change");
            }
        }

        /// <summary>
        /// gets or sets maps
        /// </summary>
        public string Maps
        {
            get
            {
                return this.maps;
            }

            set
            {
                this.maps = value;
                this.OnPropertyChanged("Maps");
            }
        }

        /// <summary>
        /// gets or sets kml
        /// </summary>
        public string Kml
        {
            get
            {
                return this.kml;
            }

            set
            {
                this.kml = value;
                this.OnPropertyChanged("Kml");
            }
        }

        /// <summary>
        /// gets or sets export google html
        /// </summary>
        public string ExportGoogleHtml
        {
            get
            {
                return this.exportGoogleHtml;
            }

            set
            {
                this.exportGoogleHtml = value;
                this.OnPropertyChanged("ExportGoogleHtml");
            }
        }

        /// <summary>
        /// gets or sets create
        /// </summary>
        public string Create
        {
            get
            {
                return this.create;
            }

            set
            {
                this.create = value;
                this.OnPropertyChanged("Create");
            }
        }

        /// <summary>
        /// gets or sets download
        /// </summary>
        public string Download
        {
            get
            {
                return this.download;
            }

            set
            {
                this.download = value;
                this.OnPropertyChanged("Download");
            }
        }

        /// <summary>
        /// gets or sets all files
        /// </summary>
        public string AllFiles
        {
            get
            {
                return this.allFiles;
            }

            set
            {
                this.allFiles = value;
                this.OnPropertyChanged("AllFiles");
            }
        }

        /// <summary>
        /// gets or sets date
        /// </summary>
        public string Date
        {
            get
            {
                return this.date;
            }

            set
            {
                this.date = value;
                this.OnPropertyChanged("Date");
            }
        }

        /// <summary>
        /// gets or sets search
        /// </summary>
        public string Search
        {
            get
            {
                return this.search;
            }

            set
            {
                this.search = value;
                this.OnPropertyChanged("Search");
            }
        }

        /// <summary>
        /// gets or sets file range
        /// </summary>
        public string FileRange
        {
            get
            {
                return this.fileRange;
            }

            set
            {
                this.fileRange = value;
                this.OnPropertyChanged("FileRange");
            }
        }

        /// <summary>
        /// gets or sets edit
        /// </summary>
        public string Edit
        {
            get
            {
                return this.edit;
            }

            set
            {
                this.edit = value;
                this.OnPropertyChanged("Edit");
            }
        }

        /// <summary>
        /// gets or sets import folder
        /// </summary>
        public string ImportFolder
        {
            get
            {
                return this.importFolder;
            }

            set
            {
                this.importFolder = value;
                this.OnPropertyChanged("ImportFolder");
            }
        }

        /// <summary>
        /// gets or sets import file
        /// </summary>
        public string ImportFile
        {
            get
            {
                return this.importFile;
            }

            set
            {
                this.importFile = value;
                this.OnPropertyChanged("ImportFile");
            }
        }

        /// <summary>
        /// gets or sets quit application
        /// </summary>
        public string QuitApp
        {
            get
            {
                return this.quitApp;
            }

            set
            {
                this.quitApp = value;
                this.OnPropertyChanged("QuitApp");
            }
        }

        /// <summary>
        /// gets or sets help
        /// </summary>
        public string Help
        {
            get
            {
                return this.help;
            }

            set
            {
                this.help = value;
                this.OnPropertyChanged("Help");
            }
        }

        /// <summary>
        /// gets or sets home screen
        /// </summary>
        public string HomeScreen
        {
            get
            {
                return this.homeScreen;
            }

            set
            {
                this.homeScreen = value;
                this.OnPropertyChanged("HomeScreen");
            }
        }

        /// <summary>
        /// gets or sets unpair bluetooth
        /// </summary>
        public string UnpairBluetooth
        {
            get
            {
                return this.unpairBluetooth;
            }

            set
            {
                this.unpairBluetooth = value;
                this.OnPropertyChanged("UnpairBluetooth");
            }
        }

        /// <summary>
        /// gets or sets ready
        /// </summary>
        public string Ready
        {
            get
            {
                return this.ready;
            }

            set
            {
                this.ready = value;
                this.OnPropertyChanged("Ready");
            }
        }

        /// <summary>
        /// gets or sets csv file path
        /// </summary>
        public string CsvPath
        {
            get
            {
                return this.csvPath;
            }

            set
            {
                this.csvPath = value;
                this.OnPropertyChanged("CsvPath");
            }
        }

        /// <summary>
        /// gets or sets db file
        /// </summary>
        public string DbFile
        {
            get
            {
                return this.databaseFile;
            }

            set
            {
                this.databaseFile = value;
                this.OnPropertyChanged("DbFile");
            }
        }

        /// <summary>
        /// gets or sets data
        /// </summary>
        public string Data
        {
            get
            {
                return this.data;
            }

            set
            {
                this.data = value;
                this.OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// gets or sets import csv to db
        /// </summary>
        public string ImportCsvToDb
        {
            get
            {
                return this.importCsvToDb;
            }

            set
            {
                this.importCsvToDb = value;
                this.OnPropertyChanged("ImportCsvToDb");
            }
        }

        /// <summary>
        /// gets or sets language
        /// </summary>
        public string Language
        {
            get
            {
                return this.language;
            }

            set
            {
                this.language = value;
                this.OnPropertyChanged("Language");
            }
        }

        /// <summary>
        /// gets or sets fleet status
        /// </summary>
        public string FleetStatus
        {
            get
            {
                return this.fleetStatus;
            }

            set
            {
                this.fleetStatus = value;
                this.OnPropertyChanged("FleetStatus");
            }
        }

        /// <summary>
        /// gets or sets department
        /// </summary>
        public string Department
        {
            get
            {
                return this.department;
            }

            set
            {
                this.department = value;
                this.OnPropertyChanged("Department");
            }
        }

        /// <summary>
        /// gets or sets user name
        /// </summary>
        public string UserName
        {
            get
            {
                return this.userName;
            }

            set
            {
                this.userName = value;
                this.OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// gets or sets upload
        /// </summary>
        public string Upload
        {
            get
            {
                return this.upload;
            }

            set
            {
                this.upload = value;
                this.OnPropertyChanged("Upload");
            }
        }

        /// <summary>
        /// gets or sets frequency
        /// </summary>
        public string Frequency
        {
            get
            {
                return this.frequency;
            }

            set
            {
                this.frequency = value;
                this.OnPropertyChanged("Frequency");
            }
        }

        /// <summary>
        /// gets or sets sender department
        /// </summary>
        public string SenderDepartment
        {
            get
            {
                return this.senderDepartment;
            }

            set
            {
                this.senderDepartment = value;
                this.OnPropertyChanged("SenderDepartment");
            }
        }

        /// <summary>
        /// gets or sets sender name
        /// </summary>
        public string SenderName
        {
            get
            {
                return this.senderName;
            }

            set
            {
                this.senderName = value;
                this.OnPropertyChanged("SenderName");
            }
        }

        /// <summary>
        /// gets or sets start code
        /// </summary>
        public string StartCode
        {
            get
            {
                return this.startCode;
            }

            set
            {
                this.startCode = value;
                this.OnPropertyChanged("StartCode");
            }
        }

        /// <summary>
        /// gets or sets identification
        /// </summary>
        public string Identification
        {
            get
            {
                return this.identification;
            }

            set
            {
                this.identification = value;
                this.OnPropertyChanged("Identification");
            }
        }

        /// <summary>
        /// gets or sets use lsm
        /// </summary>
        public string UseLSM
        {
            get
            {
                return this.useLSM;
            }

            set
            {
                this.useLSM = value;
                this.OnPropertyChanged("UseLSM");
            }
        }

        /// <summary>
        /// gets or sets model
        /// </summary>
        public string Model
        {
            get
            {
                return this.model;
            }

            set
            {
                this.model = value;
                this.OnPropertyChanged("Model");
            }
        }

        /// <summary>
        /// gets or sets lsm full text
        /// </summary>
        public string LsmFull
        {
            get
            {
                return this.lsmFull;
            }

            set
            {
                this.lsmFull = value;
                this.OnPropertyChanged("LsmFull");
            }
        }

        /// <summary>
        /// gets or sets summary report
        /// </summary>
        public string SummaryReport
        {
            get
            {
                return this.summaryReport;
            }

            set
            {
                this.summaryReport = value;
                this.OnPropertyChanged("SummaryReport");
            }
        }

        /// <summary>
        /// gets or sets date from to
        /// </summary>
        public string DateFromTo
        {
            get
            {
                return this.dateFromTo;
            }

            set
            {
                this.dateFromTo = value;
                this.OnPropertyChanged("DateFromTo");
            }
        }

        /// <summary>
        /// gets or sets lat
        /// </summary>
        public string Lat
        {
            get
            {
                return this.lat;
            }

            set
            {
                this.lat = value;
                this.OnPropertyChanged("Lat");
            }
        }

        /// <summary>
        /// gets or sets average
        /// </summary>
        public string AveragePc
        {
            get
            {
                return this.averagePc;
            }

            set
            {
                this.averagePc = value;
                this.OnPropertyChanged("AveragePc");
            }
        }

        /// <summary>
        /// gets or sets goodpc
        /// </summary>
        public string GoodPc
        {
            get
            {
                return this.goodPc;
            }

            set
            {
                this.goodPc = value;
                this.OnPropertyChanged("GoodPc");
            }
        }

        /// <summary>
        /// gets or sets performance criteria
        /// </summary>
        public string PerformanceCriteria
        {
            get
            {
                return this.performanceCriteria;
            }

            set
            {
                this.performanceCriteria = value;
                this.OnPropertyChanged("PerformanceCriteria");
            }
        }

        /// <summary>
        /// gets or sets incident type
        /// </summary>
        public string IncidentType
        {
            get
            {
                return this.incidentType;
            }

            set
            {
                this.incidentType = value;
                this.OnPropertyChanged("IncidentType");
            }
        }

        /// <summary>
        /// gets or sets incident location
        /// </summary>
        public string IncidentLocation
        {
            get
            {
                return this.incidentLocation;
            }

            set
            {
                this.incidentLocation = value;
                this.OnPropertyChanged("IncidentLocation");
            }
        }

        /// <summary>
        /// gets or sets report for text
        /// </summary>
        public string ReportFor
        {
            get
            {
                return this.reportFor;
            }

            set
            {
                this.reportFor = value;
                this.OnPropertyChanged("ReportFor");
            }
        }

        /// <summary>
        /// gets or sets incident date time
        /// </summary>
        public string IncidentDateTime
        {
            get
            {
                return this.incidentDateTime;
            }

            set
            {
                this.incidentDateTime = value;
                this.OnPropertyChanged("IncidentDateTime");
            }
        }

        /// <summary>
        /// gets or sets incident range
        /// </summary>
        public string IncidentRange
        {
            get
            {
                return this.incidentRange;
            }

            set
            {
                this.incidentRange = value;
                this.OnPropertyChanged("IncidentRange");
            }
        }

        /// <summary>
        /// gets or sets incident report
        /// </summary>
        public string IncidentReport
        {
            get
            {
                return this.incidentReport;
            }

            set
            {
                this.incidentReport = value;
                this.OnPropertyChanged("IncidentReport");
            }
        }

        /// <summary>
        /// gets or sets overall progress
        /// </summary>
        public string OverallProgress
        {
            get
            {
                return this.overallProgress;
            }

            set
            {
                this.overallProgress = value;
                this.OnPropertyChanged("OverallProgress");
            }
        }

        /// <summary>
        /// gets or sets file progress
        /// </summary>
        public string FileProgress
        {
            get
            {
                return this.fileProgress;
            }

            set
            {
                this.fileProgress = value;
                this.OnPropertyChanged("FileProgress");
            }
        }

        /// <summary>
        /// gets or sets to
        /// </summary>
        public string To
        {
            get
            {
                return this.to;
            }

            set
            {
                this.to = value;
                this.OnPropertyChanged("To");
            }
        }

        /// <summary>
        /// gets or sets files on locator
        /// </summary>
        public string FilesOnLocator
        {
            get
            {
                return this.filesOnLocator;
            }

            set
            {
                this.filesOnLocator = value;
                this.OnPropertyChanged("FilesOnLocator");
            }
        }

        /// <summary>
        /// gets or sets transferred by
        /// </summary>
        public string TransferredBy
        {
            get
            {
                return this.transferredBy;
            }

            set
            {
                this.transferredBy = value;
                this.OnPropertyChanged("TransferredBy");
            }
        }

        /// <summary>
        /// gets or sets status
        /// </summary>
        public string Status
        {
            get
            {
                return this.status;
            }

            set
            {
                this.status = value;
                this.OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// gets or sets not connected
        /// </summary>
        public string NotConn
        {
            get
            {
                return this.notConn;
            }

            set
            {
                this.notConn = value;
                this.OnPropertyChanged("NotConn");
            }
        }

        /// <summary>
        /// gets or sets battery level
        /// </summary>
        public string BatteryLevel
        {
            get
            {
                return this.batteryLevel;
            }

            set
            {
                this.batteryLevel = value;
                this.OnPropertyChanged("BatteryLevel");
            }
        }

        /// <summary>
        /// gets or sets cal due date
        /// </summary>
        public string CalDue
        {
            get
            {
                return this.calDue;
            }

            set
            {
                this.calDue = value;
                this.OnPropertyChanged("CalDue");
            }
        }

        /// <summary>
        /// gets or sets date time
        /// </summary>
        public string DateTime
        {
            get
            {
                return this.dateTime;
            }

            // Inside this class the simple name DateTime means this string property, so any use of
            // the System.DateTime type here must be written out in full.
            set
            {
                this.dateTime = value;
                this.OnPropertyChanged("DateTime");
            }
        }

        /// <summary>
        /// gets or sets contact
        /// </summary>
        public string Contact
        {
            get
            {
                return this.contact;
            }

            set
            {
                this.contact = value;
                this.OnPropertyChanged("Contact");
            }
        }

        /// <summary>
        /// gets or sets connect locator
        /// </summary>
        public string ConnectLocator
        {
            get
            {
                return this.connectLocator;
            }

            set
            {
                this.connectLocator = value;
                this.OnPropertyChanged("ConnectLocator");
            }
        }

        /// <summary>
        /// gets or sets connected locator
        /// </summary>
        public string ConnectedLocator
        {
            get
            {
                return this.connectedLocator;
            }

            set
            {
                this.connectedLocator = value;
                this.OnPropertyChanged("ConnectedLocator");
            }
        }

        /// <summary>
        /// gets or sets connection
        /// </summary>
        public string Connection
        {
            get
            {
                return this.connection;
            }

            set
            {
                this.connection = value;
                this.OnPropertyChanged("Connection");
            }
        }

        /// <summary>
        /// gets or sets serial number
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }

            set
            {
                this.serialNumber = value;
                this.OnPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// gets or sets firmware version
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return this.firmwareVersion;
            }

            set
            {
                this.firmwareVersion = value;
                this.OnPropertyChanged("FirmwareVersion");
            }
        }

        /// <summary>
        /// gets or sets device
        /// </summary>
        public string Device
        {
            get
            {
                return this.device;
            }

            set
            {
                this.device = value;
                this.OnPropertyChanged("Device");
            }
        }

        /// <summary>
        /// gets or sets available
        /// </summary>
        public string Available
        {
            get
            {
                return this.available;
            }

            set
            {
                this.available = value;
                this.OnPropertyChanged("Available");
            }
        }

        /// <summary>
        /// gets or sets update
        /// </summary>
        public string Update
        {
            get
            {
                return this.update;
            }

            set
            {
                this.update = value;
                this.OnPropertyChanged("Update");
            }
        }

        /// <summary>
        /// gets or sets information
        /// </summary>
        public string Information
        {
            get
            {
                return this.information;
            }

            set
            {
                this.information = value;
                this.OnPropertyChanged("Information");
            }
        }

        /// <summary>
        /// gets or sets owner
        /// </summary>
        public string Owner
        {
            get
            {
                return this.owner;
            }

            set
            {
                this.owner = value;
                this.OnPropertyChanged("Owner");
            }
        }

        /// <summary>
        /// gets or sets user
        /// </summary>
        public string User
        {
            get
            {
                return this.user;
            }

            set
            {
                this.user = value;
                this.OnPropertyChanged("User");
            }
        }

        /// <summary>
        /// gets or sets phone
        /// </summary>
        public string Phone
        {
            get
            {
                return this.phone;
            }

            set
            {
                this.phone = value;
                this.OnPropertyChanged("Phone");
            }
        }

        /// <summary>
        /// gets or sets email
        /// </summary>
        public string Email
        {
            get
            {
                return this.email;
            }

            set
            {
                this.email = value;
                this.OnPropertyChanged("Email");
            }
        }

        /// <summary>
        /// gets or sets web address
        /// </summary>
        public string WebAddress
        {
            get
            {
                return this.webAddress;
            }

            set
            {
                this.webAddress = value;
                this.OnPropertyChanged("WebAddress");
            }
        }

        /// <summary>
        /// gets or sets maintenance
        /// </summary>
        public string Maintenance
        {
            get
            {
                return this.maintenance;
            }

            set
            {
                this.maintenance = value;
                this.OnPropertyChanged("Maintenance");
            }
        }

        /// <summary>
        /// gets or sets health check
        /// </summary>
        public string HealthCheck
        {
            get
            {
                return this.healthCheck;
            }

            set
            {
                this.healthCheck = value;
                this.OnPropertyChanged("HealthCheck");
            }
        }

        /// <summary>
        /// gets or sets last
        /// </summary>
        public string Last
        {
            get
            {
                return this.last;
            }

            set
            {
                this.last = value;
                this.OnPropertyChanged("Last");
            }
        }

        /// <summary>
        /// gets or sets next
        /// </summary>
        public string Next
        {
            get
            {
                return this.next;
            }

            set
            {
                this.next = value;
                this.OnPropertyChanged("Next");
            }
        }

        /// <summary>
        /// gets or sets monthly
        /// </summary>
        public string Monthly
        {
            get
            {
                return this.monthly;
            }

            set
            {
                this.monthly = value;
                this.OnPropertyChanged("Monthly");
            }
        }

        /// <summary>
        /// gets or sets daily
        /// </summary>
        public string Daily
        {
            get
            {
                return this.daily;
            }

            set
            {
                this.daily = value;
                this.OnPropertyChanged("Daily");
            }
        }

        /// <summary>
        /// gets or sets yearly
        /// </summary>
        public string Yearly
        {
            get
            {
                return this.yearly;
            }

            set
            {
                this.yearly = value;
                this.OnPropertyChanged("Yearly");
            }
        }

        /// <summary>
        /// gets or sets locked
        /// </summary>
        public string Locked
        {
            get
            {
                return this.locked;
            }

            set
            {
                this.locked = value;
                this.OnPropertyChanged("Locked");
            }
        }

        /// <summary>
        /// gets or sets calsafe
        /// </summary>
        public string CalSafe
        {
            get
            {
                return this.calSafe;
            }

            set
            {
                this.calSafe = value;
                this.OnPropertyChanged("CalSafe");
            }
        }

        /// <summary>
        /// gets or sets calibration
        /// </summary>
        public string Calibration
        {
            get
            {
                return this.calibration;
            }

            set
            {
                this.calibration = value;
                this.OnPropertyChanged("Calibration");
            }
        }

        /// <summary>
        /// gets or sets alerts
        /// </summary>
        public string Alerts
        {
            get
            {
                return this.alerts;
            }

            set
            {
                this.alerts = value;
                this.OnPropertyChanged("Alerts");
            }
        }

        /// <summary>
        /// gets or sets fault alert
        /// </summary>
        public string FaultAlert
        {
            get
            {
                return this.faultAlert;
            }

            set
            {
                this.faultAlert = value;
                this.OnPropertyChanged("FaultAlert");
            }
        }

        /// <summary>
        /// gets or sets swing alert
        /// </summary>
        public string SwingAlert
        {
            get
            {
                return this.swingAlert;
            }

            set
            {
                this.swingAlert = value;
                this.OnPropertyChanged("SwingAlert");
            }
        }

        /// <summary>
        /// gets or sets hazard zone
        /// </summary>
        public string HazardZone
        {
            get
            {
                return this.hazardZone;
            }

            set
            {
                this.hazardZone = value;
                this.OnPropertyChanged("HazardZone");
            }
        }

        /// <summary>
        /// gets or sets communication
        /// </summary>
        public string Communication
        {
            get
            {
                return this.communication;
            }

            set
            {
                this.communication = value;
                this.OnPropertyChanged("Communication");
            }
        }

        /// <summary>
        /// gets or sets settings
        /// </summary>
        public string Settings
        {
            get
            {
                return this.settings;
            }

            // Because this property is named Settings, the class reaches the application settings
            // as selmedex.Properties.Settings.Default; the short name would resolve to this
            // string.
            set
            {
                this.settings = value;
                this.OnPropertyChanged("Settings");
            }
        }

        /// <summary>
        /// gets or sets logo
        /// </summary>
        public string Logo
        {
            get
            {
                return this.logo;
            }

            set
            {
                this.logo = value;
                this.OnPropertyChanged("Logo");
            }
        }

        /// <summary>
        /// gets or sets select
        /// </summary>
        public string Select
        {
            get
            {
                return this.select;
            }

            set
            {
                this.select = value;
                this.OnPropertyChanged("Select");
            }
        }

        /// <summary>
        /// gets or sets reset
        /// </summary>
        public string Reset
        {
            get
            {
                return this.reset;
            }

            set
            {
                this.reset = value;
                this.OnPropertyChanged("Reset");
            }
        }

        /// <summary>
        /// gets or sets help items
        /// </summary>
        public ObservableCollection<MenuItem> HelpItems
        {
            get
            {
                return this.helpItems;
            }

            // Replacing the collection notifies bindings, but PopulateHelpMenu empties and refills
            // the existing one instead, so a bound menu keeps its ItemsSource.
            set
            {
                this.helpItems = value;
                this.OnPropertyChanged("HelpItems");
            }
        }

        /// <summary>
        /// gets or sets SelectedHelpItem
        /// </summary>
        public MenuItem SelectedHelpItem
        {
            get
            {
                return this.selecteHelpItem;
            }

            // Stores the selection and notifies listeners; the help commands do not read it,
            // because each menu item carries its own name as the command parameter.
            set
            {
                this.selecteHelpItem = value;
                this.OnPropertyChanged("SelectedHelpItem");
            }
        }

        /// <summary>
        /// gets or sets manage device
        /// </summary>
        public string ManageDevice
        {
            get
            {
                return this.manageDevice;
            }

            set
            {
                this.manageDevice = value;
                this.OnPropertyChanged("ManageDevice");
            }
        }

        /// <summary>
        /// gets or sets retrieve logs
        /// </summary>
        public string RetrieveLogs
        {
            get
            {
                return this.retrieveLogs;
            }

            set
            {
                this.retrieveLogs = value;
                this.OnPropertyChanged("RetrieveLogs");
            }
        }

        /// <summary>
        /// gets or sets percentage
        /// </summary>
        public string Percentage
        {
            get
            {
                return this.percentage;
            }

            set
            {
                this.percentage = value;
                this.OnPropertyChanged("Percentage");
            }
        }

        /// <summary>
        /// gets or sets from
        /// </summary>
        public string From
        {
            get
            {
                return this.from;
            }

            // From here on the setters raise PropertyChanged inline, with the same null check as
            // OnPropertyChanged; the two forms behave the same.
            set
            {
                this.from = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("From"));
                }
            }
        }

        /// <summary>
        /// gets or sets report settings
        /// </summary>
        public string ReportSettings
        {
            get
            {
                return this.reportSettings;
            }

            set
            {
                this.reportSettings = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ReportSettings"));
                }
            }
        }

        /// <summary>
        /// gets or sets custom formats
        /// </summary>
        public string CustomFormats
        {
            get
            {
                return this.customFormats;
            }

            set
            {
                this.customFormats = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CustomFormats"));
                }
            }
        }

        /// <summary>
        /// gets or sets separator
        /// </summary>
        public string Separator
        {
            get
            {
                return this.separator;
            }

            // Within this class the name Separator means this string, hiding the
            // System.Windows.Controls.Separator type from the imported namespace used for
            // MenuItem.
            set
            {
                this.separator = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Separator"));
                }
            }
        }

        /// <summary>
        /// gets or sets delete selected
        /// </summary>
        public string DeleteSelected
        {
            get
            {
                return this.deleteSelected;
            }

            set
            {
                this.deleteSelected = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DeleteSelected"));
                }
            }
        }

        /// <summary>
        /// gets or sets save
        /// </summary>
        public string Save
        {
            get
            {
                return this.save;
            }

            set
            {
                this.save = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Save"));
                }
            }
        }

        /// <summary>
        /// gets or sets close
        /// </summary>
        public string Close
        {
            get
            {
                return this.close;
            }

            set
            {
                this.close = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Close"));
                }
            }
        }

        /// <summary>
        /// gets or sets delete
        /// </summary>
        public string Delete
        {
            get
            {
                return this.delete;
            }

            set
            {
                this.delete = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Delete"));
                }
            }
        }

        /// <summary>
        /// gets or sets locator mode
        /// </summary>
        public string LocatorMode
        {
            get
            {
                return this.locatorMode;
            }

            set
            {
                this.locatorMode = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("LocatorMode"));
                }
            }
        }

        /// <summary>
        /// gets or sets transmitter details
        /// </summary>
        public string TransmitterDetails
        {
            get
            {
                return this.transmitterDetails;
            }

            set
            {
                this.transmitterDetails = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("TransmitterDetails"));
                }
            }
        }

        /// <summary>
        /// gets or sets created at
        /// </summary>
        public string CreatedAt
        {
            get
            {
                return this.createdAt;
            }

            set
            {
                this.createdAt = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CreatedAt"));
                }
            }
        }

        /// <summary>
        /// gets or sets resources
        /// </summary>
        public string Resources
        {
            get
            {
                return this.resources;
            }

            set
            {
                this.resources = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Resources"));
                }
            }
        }

        /// <summary>
        /// gets or sets DurationOfUse
        /// </summary>
        public string DurationOfUse
        {
            get
            {
                return this.durationOfUse;
            }

            set
            {
                this.durationOfUse = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DurationOfUse"));
                }
            }
        }

        /// <summary>
        /// gets or sets AverageScanDuration
        /// </summary>
        public string AverageScanDuration
        {
            get
            {
                return this.averageScanDuration;
            }

            set
            {
                this.averageScanDuration = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AverageScanDuration"));
                }
            }
        }

        /// <summary>
        /// gets or sets NumberOfScans
        /// </summary>
        public string NumberOfScans
        {
            get
            {
                return this.numberOfScans;
            }

            // UpdateWords fills this from UiStrings.NumScans, so the resource key and the property
            // name differ.
            set
            {
                this.numberOfScans = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("NumberOfScans"));
                }
            }
        }

        /// <summary>
        /// gets or sets ScansWithProductTestResults
        /// </summary>
        public string ScansWithProductTestResults
        {
            get
            {
                return this.scansWithProductTestResults;
            }

            set
            {
                this.scansWithProductTestResults = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ScansWithProductTestResults"));
                }
            }
        }

        /// <summary>
        /// gets or sets Mode
        /// </summary>
        public string Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                this.mode = value;

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Mode"));
                }
            }
        }

        /// <summary>
        /// gets or sets ScoreCriteria
        /// </summary>
        public string ScoreCriteria
        {
            get
            {
                return this.scoreCriteria;
            }

            set
            {
                this.scoreCriteria = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ScoreCriteria"));
                }
            }
        }

        /// <summary>
        /// gets or sets TransferToDXManager
        /// </summary>
        public string TransferToDXManager
        {
            get
            {
                return this.transferToDXManager;
            }

            set
            {
                this.transferToDXManager = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("TransferToDXManager"));
                }
            }
        }

        /// <summary>
        /// gets or sets ManagerFullName
        /// </summary>
        public string ManagerFullName
        {
            get
            {
                return this.managerFullName;
            }

            // UpdateWords fills this from UiStrings.DXManagerFull, not from a key with the same
            // name.
            set
            {
                this.managerFullName = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ManagerFullName"));
                }
            }
        }

        /// <summary>
        /// gets or sets OperatorName
        /// </summary>
        public string OperatorName
        {
            get
            {
                return this.operatorName;
            }

            set
            {
                this.operatorName = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("OperatorName"));
                }
            }
        }

        /// <summary>
        /// gets or sets Operator
        /// </summary>
        public string Operator
        {
            get
            {
                return this.operatorr;
            }

            // Backed by operatorr, because operator is a keyword.
            set
            {
                this.operatorr = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Operator"));
                }
            }
        }

        /// <summary>
        /// gets or sets DayUse
        /// </summary>
        public string DayUse
        {
            get
            {
                return this.dayUse;
            }

            set
            {
                this.dayUse = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DayUse"));
                }
            }
        }

        /// <summary>
        /// gets or sets IncidentPeriod
        /// </summary>
        public string IncidentPeriod
        {
            get
            {
                return this.incidentPeriod;
            }

            set
            {
                this.incidentPeriod = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IncidentPeriod"));
                }
            }
        }

        /// <summary>
        /// gets or sets DayDetail
        /// </summary>
        public string DayDetail
        {
            get
            {
                return this.dayDetail;
            }

            set
            {
                this.dayDetail = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DayDetail"));
                }
            }
        }

        /// <summary>
        /// gets or sets FileCount
        /// </summary>
        public string FileCount
        {
            get
            {
                return this.fileCount;
            }

            set
            {
                this.fileCount = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("FileCount"));
                }
            }
        }

        /// <summary>
        /// gets or sets Browse
        /// </summary>
        public string Browse
        {
            get
            {
                return this.browse;
            }

            set
            {
                this.browse = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Browse"));
                }
            }
        }

        /// <summary>
        /// gets or sets Password
        /// </summary>
        public string Password
        {
            get
            {
                return this.password;
            }

            set
            {
                this.password = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Password"));
                }
            }
        }

        /// <summary>
        /// gets or sets Login
        /// </summary>
        public string Login
        {
            get
            {
                return this.login;
            }

            set
            {
                this.login = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Login"));
                }
            }
        }

        /// <summary>
        /// gets or sets UploadTo
        /// </summary>
        public string UploadTo
        {
            get
            {
                return this.uploadTo;
            }

            set
            {
                this.uploadTo = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UploadTo"));
                }
            }
        }

        /// <summary>
        /// gets or sets UploadProgress
        /// </summary>
        public string UploadProgress
        {
            get
            {
                return this.uploadProgress;
            }

            set
            {
                this.uploadProgress = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UploadProgress"));
                }
            }
        }

        /// <summary>
        /// gets or sets LoginSuccessful
        /// </summary>
        public string LoginSuccessful
        {
            get
            {
                return this.loginSuccessful;
            }

            set
            {
                this.loginSuccessful = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("LoginSuccessful"));
                }
            }
        }

        /// <summary>
        /// gets or sets LoginFailed
        /// </summary>
        public string LoginFailed
        {
            get
            {
                return this.loginFailed;
            }

            set
            {
                this.loginFailed = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("LoginFailed"));
                }
            }
        }

        /// <summary>
        /// gets or sets Verification
        /// </summary>
        public string Verification
        {
            get
            {
                return this.verification;
            }

            set
            {
                this.verification = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Verification"));
                }
            }
        }

        /// <summary>
        /// gets or sets Certificates
        /// </summary>
        public string Certificates
        {
            get
            {
                return this.certificates;
            }

            set
            {
                this.certificates = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Certificates"));
                }
            }
        }

        /// <summary>
        /// gets or sets UTCTimeZone
        /// </summary>
        public string UTCTimeZone
        {
            get
            {
                return this.utcTimeZone;
            }

            set
            {
                this.utcTimeZone = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UTCTimeZone"));
                }
            }
        }

        /// <summary>
        /// gets or sets UpdateLocatorTime
        /// </summary>
        public string UpdateLocatorTime
        {
            get
            {
                return this.updateLocatorTime;
            }

            set
            {
                this.updateLocatorTime = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UpdateLocatorTime"));
                }
            }
        }

        /// <summary>
        /// gets or sets CsvFormat
        /// </summary>
        public string CsvFormat
        {
            get
            {
                return this.csvFormat;
            }

            set
            {
                this.csvFormat = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CsvFormat"));
                }
            }
        }

        /// <summary>
        /// gets or sets About
        /// </summary>
        public string About
        {
            get
            {
                return this.about;
            }

            set
            {
                this.about = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("About"));
                }
            }
        }

        /// <summary>
        /// Bound list of selectable UI languages. DisplaySupportedLanguages empties and refills
        /// this same instance on the UI thread instead of replacing it.
        /// </summary>
        public ObservableCollection<string> SupportedCultures
        {
            get
            {
                return this.supportedCultures;
            }

            set
            {
                this.supportedCultures = value;
                this.OnPropertyChanged("SupportedCultures");
            }
        }

        /// <summary>
        /// gets or sets UserGuide
        /// </summary>
        public string UserGuide
        {
            get
            {
                return this.userGuide;
            }

            set
            {
                this.userGuide = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UserGuide"));
                }
            }
        }

        /// <summary>
        /// gets or sets selected culture
        /// </summary>
        public string SelectedCulture
        {
            get
            {
                return this.selectedCulture;
            }

            // Where a user's language choice enters. The value must contain a tab followed by the
            // bracketed code, as in Deutsch, a tab, then [de]. Without a tab, the split gives one
            // element and parts[1] throws IndexOutOfRangeException after the field has already
            // been set.
            set
            {
                this.selectedCulture = value;

                string[] parts = this.selectedCulture.Split('\t');
                // Trim with both characters strips brackets from either end in one pass, so [de]
                // gives de.
                string lang = parts[1].Trim('[', ']');

                // Written before SetLanguage, so a later DisplaySupportedLanguages call selects
                // this language again. Assigning the property changes only the in-memory setting;
                // writing it to disk needs a Save call on the settings object.
                selmedex.Properties.Settings.Default.Language = lang;
                // SetLanguage logs errors instead of throwing, so the notification below is raised
                // even when an unknown code left the culture unchanged.
                this.SetLanguage(lang);
                this.OnPropertyChanged("SelectedCulture");
            }
        }

        /// <summary>
        /// Builds one MainMenuHelpCommand bound to this view model on first access. Every item from
        /// AddHelpMenuItem uses that instance and tells entries apart only by their
        /// CommandParameter, which is the item name.
        /// </summary>
        private MainMenuHelpCommand HelpMenuCommand
        {
            get 
            {
                if (this.helpMenuCommand == null)
                {
                    this.helpMenuCommand = new MainMenuHelpCommand(this);
                }

                return this.helpMenuCommand;
            }
        }

        /// <summary>
        /// Public, so other code can force any binding to refresh by name. With no subscribers the
        /// event is null and the call does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Rebuilds the language list from nine fixed culture names, keeping those with their own
        /// UI resource set. It then selects the entry that matches the saved language, which
        /// applies that language through SelectedCulture.
        /// </summary>
        public void DisplaySupportedLanguages()
        {
            // The list is filled on the UI thread after the caller returns: it is bound, and
            // SelectedCulture builds the help menu's MenuItems and sets the UI thread's culture.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Emptying first means repeated calls add no duplicates. Listeners see a reset,
                // then one add for each culture kept.
                this.supportedCultures.Clear();

                // Only these names can ever appear in SupportedCultures, whatever satellite
                // resources exist on disk.
                CultureInfo[] cultures = new [] { new CultureInfo("da"), new CultureInfo("de"), new CultureInfo("en"), new CultureInfo("en-GB"), new CultureInfo("es"), new CultureInfo("fr"), new CultureInfo("nl"), new CultureInfo("no"), new CultureInfo("sv")};
                foreach(var culture in cultures)
                {
                    // Any failure while checking one culture is swallowed, so the other candidates
                    // are still tried and that culture is simply left out.
                    try
                    {
                        // The first true loads the culture's resources if present. The false stops
                        // fallback to a parent or the neutral resources, so a culture without its
                        // own set returns null and is dropped. en-GB therefore appears only if it
                        // has its own set, not merely because en has one.
                        ResourceSet r = UiStrings.ResourceManager.GetResourceSet(culture, true, false);
                        if (r != null)
                        {
                            if (culture.ToString() != string.Empty)
                            {
                                // The same native name, tab, [name] form that the SelectedCulture
                                // setter parses.
                                this.supportedCultures.Add(culture.NativeName + "\t[" + culture.ToString() + "]");
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        // Goes over the entries added so far and compares each bracketed code with
                        // the saved Language setting. With de saved, the entry ending in [de]
                        // matches once it has been added.
                        for (int idx = 0; idx < this.supportedCultures.Count; idx++ )
                        {
                            string item = this.supportedCultures[idx];
                            string[] parts = this.supportedCultures[idx].Split('\t');
                            string langCode = parts[1].Trim('[', ']');
                            if (langCode == selmedex.Properties.Settings.Default.Language)
                            {
                                // Assigning SelectedCulture writes the same code back to the
                                // settings, sets this thread's cultures, reloads every label and
                                // rebuilds the help menu.
                                this.SelectedCulture = item;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The error is logged and the outer loop moves on to the next candidate
                        // culture.
                        ErrorLogger.Log("DisplaySupportedLanguages", ErrorLogger.LogType.Exception, e.Message);
                    }
                }
            }));
        }

        /// <summary>
        /// Applies a culture name such as en-GB. It builds the CultureInfo, sets the thread
        /// cultures, assigns the CultureInfo property and then sets the locator culture. Any
        /// exception on the way is logged and goes no further, so callers never see a failure.
        /// </summary>
        public void SetLanguage(string newLanguage)
        {
            try
            {
                // Built before anything changes, so an unknown name throws
                // CultureNotFoundException here and leaves the thread, the labels and the locator
                // as they were.
                CultureInfo culture = new CultureInfo(newLanguage);
                // Affects only the calling thread; when called through DisplaySupportedLanguages
                // that is the UI thread.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
                // The setter repeats the thread assignments, then runs UpdateWords,
                // PopulateHelpMenu and the SelectedCsvFormat chain. If that chain throws, for
                // example when there is no current locator, the catch below is reached with the
                // labels and the help menu already switched.
                this.CultureInfo = culture;
                // The SelectedCsvFormat chain inside the CultureInfo setter has already passed
                // this culture to the locator once.
                this.controller.ISeriesDataModel.CurrentLocator.SetCulture(culture);
            }
            catch (Exception e)
            {
                // Logged under this method's name; the previous language stays in effect wherever
                // the failure came before the change.
                ErrorLogger.Log("setLanguage", ErrorLogger.LogType.Exception, e.Message);
            }
        }

        /// <summary>
        /// Lists the PDF manuals for the current UI culture as help items, falls back to the top
        /// Help folder when none are found, and then appends About and User Guide.
        /// </summary>
        public void PopulateHelpMenu()
        {
            // Starts empty, so a missing language folder leaves the length at zero and the
            // fallback below is taken.
            string[] helpFiles = new string[0];
            // Clears the dictionary and the menu first, so only the manuals for the current language
            // remain.
            this.HelpFileDictionary.Clear();
            // Both collections are emptied before the try, so a failure inside it still leaves no
            // stale manuals from the previous language.
            this.HelpItems.Clear();
            try
            {
                // Relative to the process's current directory. UI culture de gives Help\de and
                // en-GB gives Help\en-GB. The name is used exactly as it is, with no fallback from
                // en-GB to en.
                string path = "Help\\" + Thread.CurrentThread.CurrentUICulture.Name;
                if (Directory.Exists(path))
                {
                    helpFiles = Directory.GetFiles(path, "*.pdf");
                }

                // Also taken when the language folder exists but holds no PDFs. If Help itself is
                // missing, GetFiles throws DirectoryNotFoundException, the outer catch logs it,
                // and the menu ends up with only About and User Guide.
                if (helpFiles.Length == 0)
                {
                    path = "Help";
                    helpFiles = Directory.GetFiles(path, "*.pdf");
                }

                for (int idx = 0; idx < helpFiles.Length; idx++)
                {
                    // Help\de\User Manual.pdf gives the text User Manual, then menuitemUser
                    // Manual, and after the replace below menuitemUser_Manual.
                    string itemText = Path.GetFileNameWithoutExtension(helpFiles[idx]);
                    string itemName = "menuitem" + itemText;
                    // Spaces become underscores because the name is assigned to the MenuItem's
                    // Name, which WPF checks as an identifier. Other characters, such as hyphens,
                    // pass through unchanged.
                    itemName = itemName.Replace(' ', '_');

                    try
                    {
                        // The dictionary comes first. A second file that yields the same name
                        // makes Add throw ArgumentException, and that file gets no menu item. If
                        // AddHelpMenuItem throws instead, the dictionary keeps an entry with no
                        // matching item.
                        this.HelpFileDictionary.Add(itemName, helpFiles[idx]);
                        // The header passed here is the full file path, not the short text, so the
                        // menu shows entries such as Help\de\User Manual.pdf.
                        this.AddHelpMenuItem(itemName, helpFiles[idx]);
                    }
                    catch (Exception e)
                    {
                        // A failure on one file is logged and the loop continues with the next.
                        ErrorLogger.Log("populateHelpMenu", ErrorLogger.LogType.Exception, e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when a directory lookup itself fails. The two fixed items below are
                // still added, because they sit outside the try.
                ErrorLogger.Log("populateHelpMenu", ErrorLogger.LogType.Exception, e.Message);
            }

            // The About and UserGuide entries follow the manuals.
            this.AddHelpMenuItem("menuitemAbout", this.About);
            // These headers come from labels set by UpdateWords, so this method must run after it.
            // Their names are not keys in HelpFileDictionary unless a PDF happens to produce the
            // same name.
            this.AddHelpMenuItem("menuitemUserGuide", this.UserGuide);
        }

        /// <summary>
        /// Reloads every label from the UiStrings resource class. Each assignment goes through its
        /// property setter, so PropertyChanged fires once per label. Adding a label takes a field,
        /// a property whose setter raises its own name, and a line here.
        /// </summary>
        private void UpdateWords()
        {
            // note---the OnPropertyChanged is how the screen is updated
            this.ConnectedLocator = UiStrings.ConnectedLocator;
            this.ConnectLocator = UiStrings.ConnectLocator;
            this.BatteryLevel = UiStrings.BatteryLevel;
            this.CalDue = UiStrings.CalDue;
            this.DateTime = UiStrings.DateTime;
            this.Contact = UiStrings.Contact;
            this.Connection = UiStrings.Connection;
            this.Model = UiStrings.Model;
            this.SerialNumber = UiStrings.SerialNumber;
            this.FirmwareVersion = UiStrings.FirmwareVersion;
            this.Device = UiStrings.Device;
            this.Available = UiStrings.Available;
            this.Update = UiStrings.Update;
            this.Information = UiStrings.Information;
            this.Owner = UiStrings.Owner;
            this.User = UiStrings.User;
            this.Phone = UiStrings.Phone;
            this.WebAddress = UiStrings.WebAddress;
            this.Maintenance = UiStrings.Maintenance;
            this.HealthCheck = UiStrings.HealthCheck;
            this.Last = UiStrings.Last;
            this.Next = UiStrings.Next;
            this.Monthly = UiStrings.Monthly;
            this.Daily = UiStrings.Daily;
            this.Yearly = UiStrings.Yearly;
            this.Locked = UiStrings.Locked;
            this.Calibration = UiStrings.Calibration;
            this.CalSafe = UiStrings.CalSafe;
            this.Alerts = UiStrings.Alerts;
            this.FaultAlert = UiStrings.FaultAlert;
            this.SwingAlert = UiStrings.SwingAlert;
            this.HazardZone = UiStrings.HazardZone;
            this.Communication = UiStrings.Communication;
            this.Logo = UiStrings.Logo;
            this.Settings = UiStrings.Settings;
            this.Select = UiStrings.Select;
            this.Reset = UiStrings.Reset;
            this.NotConn = UiStrings.NotConn;
            this.Status = UiStrings.Status;
            this.TransferredBy = UiStrings.TransferredBy;
            this.FilesOnLocator = UiStrings.FilesOnLocator;
            this.To = UiStrings.To;
            this.FileProgress = UiStrings.FileProgress;
            this.OverallProgress = UiStrings.OverallProgress;
            this.IncidentReport = UiStrings.IncidentReport;
            this.IncidentDateTime = UiStrings.IncidentDateTime;
            this.IncidentRange = UiStrings.IncidentRange;
            this.ReportFor = UiStrings.ReportFor;
            this.IncidentLocation = UiStrings.IncidentLocation;
            this.IncidentType = UiStrings.IncidentType;
            this.PerformanceCriteria = UiStrings.PerformanceCriteria;
            this.GoodPc = UiStrings.GoodPc;
            this.AveragePc = UiStrings.AveragePc;
            this.Lat = UiStrings.Lat;
            this.DateFromTo = UiStrings.DateFromTo;
            this.SummaryReport = UiStrings.SummaryReport;
            this.LsmFull = UiStrings.LsmFull;
            this.UseLSM = UiStrings.UseLSM;
            this.Identification = UiStrings.Identification;
            this.StartCode = UiStrings.StartCode;
            this.SenderName = UiStrings.SenderName;
            this.SenderDepartment = UiStrings.SenderDepartment;
            this.Frequency = UiStrings.Frequency;
            this.Upload = UiStrings.Upload;
            this.UserName = UiStrings.UserName;
            this.Department = UiStrings.Department;
            this.FleetStatus = UiStrings.FleetStatus;
            this.Language = UiStrings.Language;
            this.ImportCsvToDb = UiStrings.ImportCsvToDb;
            this.Data = UiStrings.Data;
            this.DbFile = UiStrings.DbFile;
            this.CsvPath = UiStrings.CsvPath;
            this.Ready = UiStrings.Ready;
            this.UnpairBluetooth = UiStrings.UnpairBluetooth;
            this.HomeScreen = UiStrings.HomeScreen;
            this.Help = UiStrings.Help;
            this.QuitApp = UiStrings.QuitApp;
            this.ImportFile = UiStrings.ImportFile;
            this.ImportFolder = UiStrings.ImportFolder;
            this.Edit = UiStrings.Edit;
            this.FileRange = UiStrings.FileRange;
            this.Search = UiStrings.Search;
            this.Date = UiStrings.Date;
            this.AllFiles = UiStrings.AllFiles;
            this.Download = UiStrings.Download;
            this.Create = UiStrings.Create;
            this.ExportGoogleHtml = UiStrings.ExportGoogleHtml;
            this.Kml = UiStrings.Kml;
            this.Maps = UiStrings.Maps;
            this.Change = UiStrings.Change;
            this.UploadFile = UiStrings.UploadFile;
            this.UploadFolder = UiStrings.UploadFolder;
            this.LastStatus = UiStrings.LastStatus;
            this.GetStatusLocator = UiStrings.GetStatusLocator;
            this.GetStatusFleet = UiStrings.GetStatusFleet;
            this.RefreshLocators = UiStrings.RefreshLocators;
            this.Locator = UiStrings.Locator;
            this.View = UiStrings.View;
            this.Reports = UiStrings.Reports;
            this.LsmShort = UiStrings.LsmShort;
            this.Flags = UiStrings.Flags;
            this.Circles = UiStrings.Circles;
            this.Line = UiStrings.Line;
            this.Gpx = UiStrings.Gpx;
            this.ExportCsv = UiStrings.ExportCsv;
            this.Export = UiStrings.Export;
            this.EditFormats = UiStrings.EditFormats;
            this.ExportLsm = UiStrings.ExportLsm;
            this.ReportForView = UiStrings.ReportForView;
            this.FileDataGrid = UiStrings.FileDataGrid;
            this.ContentDataGrid = UiStrings.ContentDataGrid;
            // Replaces the version text read when the view model was built with the text for the
            // new culture.
            this.SoftwareVersion = UiStrings.SoftwareVersion;
            this.ManageDevice = UiStrings.ManageDevice;
            this.RetrieveLogs = UiStrings.RetrieveLogs;
            this.Email = UiStrings.Email;
            this.Percentage = UiStrings.Percentage;
            this.From = UiStrings.From;
            this.ReportSettings = UiStrings.ReportSettings;
            this.CustomFormats = UiStrings.CustomFormats;
            this.Separator = UiStrings.Separator;
            this.DeleteSelected = UiStrings.DeleteSelected;
            this.Save = UiStrings.Save;
            this.Close = UiStrings.Close;
            this.Delete = UiStrings.Delete;
            this.TransmitterDetails = UiStrings.TransmitterDetails;
            this.CreatedAt = UiStrings.CreatedAt;
            this.Resources = UiStrings.Resources;
            this.DurationOfUse = UiStrings.DurationOfUse;
            this.AverageScanDuration = UiStrings.AverageScanDuration;
            // The resource key NumScans feeds the property NumberOfScans.
            this.NumberOfScans = UiStrings.NumScans;
            this.ScansWithProductTestResults = UiStrings.ScansWithProductTestResults;
            this.LocatorMode = UiStrings.LocatorMode;
            this.Mode = UiStrings.Mode;
            this.ScoreCriteria = UiStrings.ScoreCriteria;
            this.TransferToDXManager = UiStrings.TransferToDXManager;
            // The resource key DXManagerFull feeds the property ManagerFullName.
            this.ManagerFullName = UiStrings.DXManagerFull;
            this.OperatorName = UiStrings.OperatorName;
            this.Operator = UiStrings.Operator;
            this.DayUse = UiStrings.DayUse;
            this.IncidentPeriod = UiStrings.IncidentPeriod;
            this.DayDetail = UiStrings.DayDetail;
            this.FileCount = UiStrings.FileCount;
            this.Browse = UiStrings.Browse;
            this.Password = UiStrings.Password;
            this.Login = UiStrings.Login;
            this.UploadTo = UiStrings.UploadTo;
            this.UploadProgress = UiStrings.UploadProgress;
            this.LoginSuccessful = UiStrings.LoginSuccessful;
            this.LoginFailed = UiStrings.LoginFailed;
            this.Verification = UiStrings.Verification;
            this.Certificates = UiStrings.Certificates;
            this.UTCTimeZone = UiStrings.UTCTimeZone;
            this.UpdateLocatorTime = UiStrings.UpdateLocatorTime;
            this.CsvFormat = UiStrings.CsvFormat;
            // UserGuide and About come last. The CultureInfo setter calls PopulateHelpMenu
            // straight after this method, and it uses both as menu headers.
            this.UserGuide = UiStrings.UserGuide;
            this.About = UiStrings.About;
        }

        /// <summary>
        /// Creates one help entry. Name and CommandParameter both carry the item name, which for
        /// manuals is also the HelpFileDictionary key, so the shared command knows which entry was
        /// clicked. Header is the text shown in the menu.
        /// </summary>
        private void AddHelpMenuItem(string itemName, string itemText)
        {
            MenuItem mi = new MenuItem()
            { 
                Name = itemName,
                Command = this.HelpMenuCommand,
                Header = itemText, 
                CommandParameter = itemName };
            // Added to the existing bound collection, so the menu updates through the collection's
            // change events.
            this.HelpItems.Add(mi);
        }

        /// <summary>
        /// Formats a culture exactly as the constructor formats CsvFormats entries, so the result
        /// matches an item in that list. For example, fr becomes français, a tab, then [fr], and
        /// the SelectedCsvFormat parse gets fr back. Throws on a null culture.
        /// </summary>
        private string ConvertCultureString(CultureInfo culture)
        {
            return culture.NativeName + "\t[" + culture.ToString() + "]";
        }

        /// <summary>
        /// This view model only sends through the mediator; nothing is sent to it.
        /// </summary>
        public void Receive(object msg)
        {
        }
    }
}
