using Selmedex.BluetoothFormatEditor;
using Selmedex.ShieldEditor;
using Selmedex.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Selmedex.Views
{
    /// <summary>
    /// Interaction logic for ManageDeviceView.xaml; its DataContext is the CombinedViewModel.
    /// </summary>
    public partial class ManageDeviceView : UserControl
    {
        public ManageDeviceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the Bluetooth format editor; when it was closed with Upload, the format it holds
        /// is sent to the locator.
        /// </summary>
        private void BluetoothFormatEditor_Click(object sender, RoutedEventArgs e)
        {
            CombinedViewModel viewModel = (CombinedViewModel)this.DataContext;
            CustomBluetoothMessageEditor editor = new CustomBluetoothMessageEditor(viewModel);
            editor.Owner = Window.GetWindow(this);
            editor.ShowDialog();
            if (editor.UploadOptionSelected())
            {
                viewModel.ManageDeviceVM.UploadCustomBluetoothStringToLocator(viewModel.CustomBluetoothFormatEditorVM.CustomFieldList);
            }
        }

        /// <summary>
        /// Opens the shield editor; when it was closed with Upload, the format it holds is sent to
        /// the locator.
        /// </summary>
        private void ShieldEditor_Click(object sender, RoutedEventArgs e)
        {
            CombinedViewModel viewModel = (CombinedViewModel)this.DataContext;
            CustomShieldEditor editor = new CustomShieldEditor(viewModel);
            editor.Owner = Window.GetWindow(this);
            editor.ShowDialog();
            if (editor.UploadOptionSelected())
            {
                viewModel.ManageDeviceVM.UploadShieldSettingsToLocator(viewModel.CustomShieldEditorVM.CustomFieldList);
            }
        }
    }
}
