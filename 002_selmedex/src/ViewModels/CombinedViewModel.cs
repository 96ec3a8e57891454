/*
 * Builds one viewmodel for each tab and window around a single shared DeviceController and
 * connects them. Five of them (logs, data, reports, main window and settings) are registered with
 * one ConcreteMediator. The localisation viewmodel also receives that mediator but is not
 * registered with it. The static SetFormatFolders prepares the format folders, and the two format
 * editors receive the hub itself.
 */
using Selmedex.ViewModels.Mediator;

namespace Selmedex.ViewModels
{
    /// <summary>
    /// Hub for all the viewmodels of each tab and subviews
    /// </summary>
    public class CombinedViewModel
    {
        /// <summary>
        /// The same controller instance is handed to every viewmodel that takes one, so they all
        /// work on one device state.
        /// </summary>
        private DataModels.DeviceController model;

        public CombinedViewModel(DataModels.DeviceController m)
        {
            model = m;
            CalMasterVM = new CalMasterTabViewModel(model);
            ConcreteMediator mediatorHub = new ConcreteMediator();
            LocalisationVM = new LocalisationViewModel(model, mediatorHub);
            ManageDeviceVM = new ManageDeviceTabViewModel(model);
            RetrieveLogsVM = new RetrieveLogsViewModel(model, mediatorHub);
            // DataVM must exist before the next line, which passes it directly to the main window
            // viewmodel.
            DataVM = new DataTabViewModel(model, mediatorHub);
            SettingsVM = new SettingsTabViewModel(model, mediatorHub);
            ReportsVM = new ReportsTabViewModel(model, mediatorHub);
            MainWindowVM = new MainWindowViewModel(model, DataVM, mediatorHub);

            // Registration happens only after all mediator users are constructed, so no
            // constructor runs with a partly filled hub.
            mediatorHub.AddColleague(RetrieveLogsVM);
            mediatorHub.AddColleague(DataVM);
            mediatorHub.AddColleague(ReportsVM);
            mediatorHub.AddColleague(MainWindowVM);
            mediatorHub.AddColleague(SettingsVM);

            CsvFormatEditVM = new CsvFormatEditViewModel();

            // Depends on LocalisationVM, so it has to come after that viewmodel is built.
            ManagerWindowVM = new ManagerWindowViewModel(model, LocalisationVM);

            // The hub is passed while its constructor is still running: every property above is
            // set, but CustomShieldEditorVM is still null here.
            CustomBluetoothFormatEditorVM = new CustomBluetoothFormatEditorViewModel(this);
            CustomShieldEditorVM = new CustomShieldEditorViewModel(this);
        }

        /// <summary>
        /// Gives the CSV, shield and Bluetooth format stores each an existing folder of their own
        /// under dataFolder. Call it before the hub is built: the editors list their formats then.
        /// </summary>
        public static void SetFormatFolders(string dataFolder)
        {
            string csvFolder = System.IO.Path.Combine(dataFolder, "CsvFormats");
            string shieldFolder = System.IO.Path.Combine(dataFolder, "ShieldFormats");
            string bluetoothFolder = System.IO.Path.Combine(dataFolder, "BluetoothFormats");
            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // exists, so repeated calls are harmless.
            System.IO.Directory.CreateDirectory(csvFolder);
            System.IO.Directory.CreateDirectory(shieldFolder);
            System.IO.Directory.CreateDirectory(bluetoothFolder);
            CsvExporting.CustomCsv.SetFormatPath(csvFolder);
            ShieldEditor.CustomShield.SetFormatPath(shieldFolder);
            BluetoothFormatEditor.CustomBluetooth.SetFormatPath(bluetoothFolder);
        }

        #region Vm Property
        /// <summary>
        /// These two are only assigned in the constructor; the others can also be replaced from
        /// outside.
        /// </summary>
        public CalMasterTabViewModel CalMasterVM { get; private set; }
        public ManageDeviceTabViewModel ManageDeviceVM { get; private set; }
        public LocalisationViewModel LocalisationVM { get; set; }
        public MainWindowViewModel MainWindowVM { get; set; }
        public RetrieveLogsViewModel RetrieveLogsVM { get; set; }
        public SettingsTabViewModel SettingsVM { get; set; }
        public ReportsTabViewModel ReportsVM { get; set; }
        public DataTabViewModel DataVM { get; set; }
        public CsvFormatEditViewModel CsvFormatEditVM { get; set; }
        public ManagerWindowViewModel ManagerWindowVM { get; set; }
        public CustomBluetoothFormatEditorViewModel CustomBluetoothFormatEditorVM { get; set; }
        public CustomShieldEditorViewModel CustomShieldEditorVM { get; set; }
        #endregion
    }
}
