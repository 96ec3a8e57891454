using Microsoft.Win32;
using Selmedex.CsvExporting;
using selmedex.StringTables;
using Selmedex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using WPFLocalizeExtension.Engine;

namespace Selmedex.Views
{
    /// <summary>
    /// Interaction logic for DataView.xaml; its DataContext is the CombinedViewModel.
    /// </summary>
    public partial class DataView : UserControl
    {
        public DataView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the custom CSV format editor.
        /// </summary>
        private void EditFormats_Click(object sender, RoutedEventArgs e)
        {
            CombinedViewModel viewModel = (CombinedViewModel)this.DataContext;
            CsvFormatEdit editor = new CsvFormatEdit(viewModel);
            editor.Owner = Window.GetWindow(this);
            editor.ShowDialog();
        }

        /// <summary>
        /// Exports the selected log as a CSV file in the custom format whose menu item was clicked,
        /// in the culture chosen for CSV files.
        /// </summary>
        private void ExportCsv_Click(object sender, RoutedEventArgs e)
        {
            CombinedViewModel viewModel = (CombinedViewModel)this.DataContext;
            MenuItem item = e.OriginalSource as MenuItem;
            // The Export item itself is a leaf only while no format exists.
            if (item == null || item == sender)
            {
                return;
            }
            string formatName = (string)item.Header;
            if (viewModel.DataVM.SelectedLog == null)
            {
                MessageBox.Show(UiStrings.NoLogFileSelected, UiStrings.ExportCsv, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            CustomCsvFormat format = new CustomCsvFormat();
            if (CustomCsv.ReadCustomCsvFormat(formatName, format) != CustomCsv.Result.Ok)
            {
                MessageBox.Show(UiStrings.FailedReadFormat, UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog() { DefaultExt = ".csv", Filter = "CSV Files (*.csv)|*.csv", FileName = formatName };
            if (dialog.ShowDialog() == true)
            {
                // LocalisationViewModel.SelectedCsvFormat sets this culture together with the
                // controller's CSV culture.
                if (!CsvExport.WriteCustomCsvFile(dialog.FileName, viewModel.DataVM.SelectedLog.ActivityID, format, LocalizeDictionary.Instance.Culture))
                {
                    MessageBox.Show(UiStrings.ErrorWriting, UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Opens the DX Manager window with the logs selected in the upper table.
        /// </summary>
        private void TransferToManager_Click(object sender, RoutedEventArgs e)
        {
            CombinedViewModel viewModel = (CombinedViewModel)this.DataContext;
            viewModel.ManagerWindowVM.ResetToInitialState();
            viewModel.ManagerWindowVM.AddLogs(viewModel.DataVM.SelectedLogs);
            ManagerWindow window = new ManagerWindow();
            window.DataContext = viewModel;
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }
    }
}
