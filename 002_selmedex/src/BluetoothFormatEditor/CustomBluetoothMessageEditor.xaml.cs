/*
 * Code-behind for a window that edits custom Bluetooth CSV message formats. The first tab lists
 * the format names and the second shows a grid of all body fields beside the grid of fields in the
 * selected format. All state lives in the editor part of the shared CombinedViewModel: the field
 * list, the FormatNeedsSaving flag and the upload flag. Adding, removing or editing a field sets
 * FormatNeedsSaving, and only a successful SaveFormat clears it. While the flag is set, switching
 * to another format or closing the window asks whether to save first.
 */
using Selmedex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selmedex.BluetoothFormatEditor
{
    public partial class CustomBluetoothMessageEditor : Window
    {
        /// <summary>
        /// Only its CustomBluetoothFormatEditorVM part is read or changed in this window.
        /// </summary>
        CombinedViewModel viewModel;

        /// <summary>
        /// Set while the list selection is being put back after Cancel.
        /// </summary>
        bool revertingSelection;

        public CustomBluetoothMessageEditor(CombinedViewModel viewModel)
        {
            this.viewModel = viewModel;
            // DataContext is set before InitializeComponent, so the XAML bindings find the editor
            // view model as soon as they are created.
            this.DataContext = this.viewModel.CustomBluetoothFormatEditorVM;

            InitializeComponent();

            // configures the gui
            textSeparator.Text = this.viewModel.CustomBluetoothFormatEditorVM.CustomFieldList.Separator;
            // The view model outlives the window, so each opening closes itself and starts with no
            // upload chosen.
            this.viewModel.CustomBluetoothFormatEditorVM.CloseAction = Close;
            this.viewModel.CustomBluetoothFormatEditorVM.UploadActionSelected = false;
        }

        /// <summary>
        /// Reads the flag live from the view model, so after the window closes it tells whether
        /// UploadActionSelected was set since the constructor cleared it.
        /// </summary>
        public bool UploadOptionSelected()
        {
            return viewModel.CustomBluetoothFormatEditorVM.UploadActionSelected;
        }

        private void TabcontrolBluetoothFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // if no csv format is selected, redirect to the custom format choice view
            if (lbCustomFormatList.SelectedIndex < 0)
            {
                // Tab 1 is refused while no format is chosen; tab 0 is always allowed.
                if (tabcontrolBluetoothFormat.SelectedIndex == 1)
                {
                    // Setting the index back raises this handler again with tab 0, which skips
                    // this branch and shows the Upload button; then the outer call returns.
                    tabcontrolBluetoothFormat.SelectedIndex = 0;
                    MessageBox.Show(selmedex.StringTables.UiStrings.SelectFormatFile, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }

            // updates the buttons
            if (tabcontrolBluetoothFormat.SelectedIndex == 0)
            {
                // Tab 0 shows Upload and every other tab shows Save; Collapsed also frees the
                // hidden button's layout space.
                btnUpload.Visibility = Visibility.Visible;
                btnSave.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnUpload.Visibility = Visibility.Collapsed;
                btnSave.Visibility = Visibility.Visible;
            }

            // try statement for UpdateLayout to prevent exceptions
            try
            {
                datagridCustomBodyFieldList.UpdateLayout();
                // The first column of the custom field grid is set read-only on every tab change,
                // so cells in that column cannot be edited in place.
                datagridCustomBodyFieldList.Columns[0].IsReadOnly = true;
            }
            catch { }
        }

        private void LbCustomFormatList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no format selected, the tab handler sends the user back to tab 0 with an error.
            tabcontrolBluetoothFormat.SelectedIndex = 1;
        }

        private void BtnAmmendField_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves both add and remove, and the sender picks the branch; a sender
            // that is neither does nothing.
            int fullListIndex = datagridFullBodyFieldList.SelectedIndex;
            int customListIndex = datagridCustomBodyFieldList.SelectedIndex;

            try
            {
                // checks the requested action. prevents unwanted control actions
                if (sender == btnAddField || sender == datagridFullBodyFieldList)
                {
                    // Adding needs a field chosen in the full list; fullListIndex is only checked
                    // here and is not passed on.
                    if (fullListIndex < 0)
                    {
                        return;
                    }
                    if (customListIndex < 0)
                    {
                        // With no custom row selected, -1 becomes 0 before it is passed to
                        // InsertCustomField.
                        customListIndex = 0;
                    }

                    // Any pending cell edit is discarded first, since refreshing the item view
                    // during an edit transaction is not allowed.
                    datagridCustomBodyFieldList.CancelEdit();
                    datagridCustomBodyFieldList.Items.Refresh();

                    // adds the field and updates the safety csv format
                    viewModel.CustomBluetoothFormatEditorVM.InsertCustomField(customListIndex);
                    // The flag is set only after the insert returns; if the insert throws, the
                    // empty catch leaves the flag as it was.
                    viewModel.CustomBluetoothFormatEditorVM.FormatNeedsSaving = true;

                }
                if (sender == btnRemoveField || sender == datagridCustomBodyFieldList)
                {
                    // Removing needs a selected custom row; otherwise nothing changes.
                    if (customListIndex < 0)
                    {
                        return;
                    }

                    datagridCustomBodyFieldList.CancelEdit();
                    datagridCustomBodyFieldList.Items.Refresh();

                    // removes the field and updates the safety csv format
                    viewModel.CustomBluetoothFormatEditorVM.RemoveCustomField(customListIndex);
                    viewModel.CustomBluetoothFormatEditorVM.FormatNeedsSaving = true;
                }
            }
            catch { }
        }

        private void DatagridCustom_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // CellEditEnding is raised for cancelled edits as well as committed ones, so any edit
            // that ends marks the format for saving.
            viewModel.CustomBluetoothFormatEditorVM.FormatNeedsSaving = true;
        }

        /// <summary>
        /// Writes the current field list under formatName. The separator box was filled by hand in
        /// the constructor, so its text is copied into the field list before writing.
        /// </summary>
        private void SaveFormat(string formatName)
        {
            // updates the separator
            viewModel.CustomBluetoothFormatEditorVM.CustomFieldList.Separator = textSeparator.Text;

            // saves file
            if (CustomBluetooth.WriteCustomCsvFormat(formatName, viewModel.CustomBluetoothFormatEditorVM.CustomFieldList) != CustomBluetooth.Result.Ok)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.ErrorWriting, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The flag is cleared only after a successful write; on failure it stays set, so the
            // next format change or close asks again.
            viewModel.CustomBluetoothFormatEditorVM.FormatNeedsSaving = false;
        }

        /// <summary>
        /// With unsaved changes, prompts about the format being left, which is named by
        /// e.RemovedItems[0], before loading the new one.
        /// </summary>
        private void LbCustomFormatList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // shows the save prompt if anything has been changed
            if (viewModel.CustomBluetoothFormatEditorVM.FormatNeedsSaving)
            {
                // just refresh
                if (revertingSelection || (e.RemovedItems.Count != 0 && e.RemovedItems[0] == lbCustomFormatList.SelectedValue))
                {
                    // Returning here also skips the load, so a reverted selection keeps the
                    // edited, unsaved fields on screen.
                    return;

                    // actaully changed
                }
                else if (e.RemovedItems.Count != 0 && e.RemovedItems[0] != lbCustomFormatList.SelectedValue)
                {
                    MessageBoxResult SavePrompt = MessageBox.Show(string.Format(selmedex.StringTables.UiStrings.SaveFormat, e.RemovedItems[0]), selmedex.StringTables.UiStrings.Save, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                    // doesnt actually change formatting
                    if (SavePrompt == MessageBoxResult.Cancel)
                    {
                        // Cancel puts the previous format back as the selection; this raises the
                        // handler again, which returns early while revertingSelection is set.
                        revertingSelection = true;
                        lbCustomFormatList.SelectedValue = e.RemovedItems[0];
                        revertingSelection = false;
                        return;
                    }

                    // doesnt save changes
                    if (SavePrompt == MessageBoxResult.No)
                    {
                        // No discards the edits: the flag is cleared and the load below replaces
                        // the field list.
                        viewModel.CustomBluetoothFormatEditorVM.FormatNeedsSaving = false;
                    }
                    if (SavePrompt == MessageBoxResult.Yes)
                    {
                        // Yes saves under the name of the format being left, before the load below
                        // replaces the field list.
                        SaveFormat((string)e.RemovedItems[0]);
                    }
                }
            }

            // When there was nothing to leave (RemovedItems empty), no prompt is shown and the new
            // format loads at once; a cleared selection (-1) loads nothing.
            if (lbCustomFormatList.SelectedIndex >= 0)
            {
                viewModel.CustomBluetoothFormatEditorVM.LoadSelectedFormat((string)lbCustomFormatList.SelectedItem);
            }
        }

        /// <summary>
        /// Close() called through the view model's CloseAction raises this event too, so closing
        /// from the view model gets the same prompt.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // checks if any changed need to be saved when the window closes
            if (viewModel.CustomBluetoothFormatEditorVM.FormatNeedsSaving)
            {
                MessageBoxResult SavePrompt = MessageBox.Show(string.Format(selmedex.StringTables.UiStrings.SaveFormat, lbCustomFormatList.SelectedItem), selmedex.StringTables.UiStrings.Save, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                // doesnt close
                if (SavePrompt == MessageBoxResult.Cancel)
                {
                    // Cancel keeps the window open; No closes without saving and leaves the flag
                    // set.
                    e.Cancel = true;
                }
                else if (SavePrompt == MessageBoxResult.Yes)
                {
                    SaveFormat((string)lbCustomFormatList.SelectedItem);
                }
            }
        }
    }
}
