using Selmedex.DataModels;
using Selmedex.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Selmedex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: builds the device controller and the view models on
    /// the UI thread, and releases the device and saves the settings on exit.
    /// </summary>
    public partial class MainWindow : Window
    {
        private DeviceController controller;
        private CombinedViewModel viewModel;

        public MainWindow()
        {
            InitializeComponent();

            // Each format store gets its own folder before the editors read their lists.
            CombinedViewModel.SetFormatFolders(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"));
            this.controller = new DeviceController(new ComPortFinder());
            this.viewModel = new CombinedViewModel(this.controller);
            this.DataContext = this.viewModel;

            // Fills the language list; the saved language then sets the labels, the help menu
            // and the CSV culture.
            this.viewModel.LocalisationVM.DisplaySupportedLanguages();
            this.controller.BluetoothManager.LoadBluetooth();
        }

        /// <summary>
        /// A tab header click changes SelectedTabIndex only; the menu highlight follows here.
        /// </summary>
        private void TabControlMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == this.tabControlMain)
            {
                this.viewModel.MainWindowVM.SelectTab();
            }
        }

        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.controller.DisconnectDevice();
            this.controller.BluetoothManager.UnloadBluetooth();
            selmedex.Properties.Settings.Default.Save();
        }
    }
}
