/*
 * Runs a WPF dialog for choosing, editing and saving custom shield formats, bound to the
 * CustomShieldEditorVM part of a shared CombinedViewModel. Selecting a name in the format list
 * calls the view model's LoadSelectedFormat. The second tab edits the loaded format by moving
 * fields between the full list and the custom list. Each edit sets FormatNeedsSaving, and that
 * flag decides whether switching formats or closing the window first asks to save. Saving copies
 * the separator text box into the model and writes the model through
 * CustomShield.WriteCustomCsvFormat.
 */
namespace Selmedex.ShieldEditor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using selmedex.StringTables;
    using ViewModels;

    public partial class CustomShieldEditor : Window
    {
        private CombinedViewModel viewModel = null;

        /// <summary>
        /// Set while the list selection is being put back after Cancel.
        /// </summary>
        private bool revertingSelection;

        public CustomShieldEditor(CombinedViewModel viewModel)
        {
            this.viewModel = viewModel;
            this.DataContext = this.viewModel.CustomShieldEditorVM;
            this.InitializeComponent();
            // The separator box is filled here by hand and read back only in SaveFormat, so the
            // model sees separator edits only at save time.
            this.textSeparator.Text = this.viewModel.CustomShieldEditorVM.CustomFieldList.Separator;

            // The view model outlives the window, so each opening closes itself and starts with no
            // upload chosen.
            this.viewModel.CustomShieldEditorVM.CloseAction = Close;
            this.viewModel.CustomShieldEditorVM.UploadActionSelected = false;
        }
        
        /// <summary>
        /// Returns the flag the constructor cleared, so it reflects only choices made while this
        /// window was open.
        /// </summary>
        public bool UploadOptionSelected()
        {
            return this.viewModel.CustomShieldEditorVM.UploadActionSelected;
        }

        private void TabcontrolShieldFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lbCustomFormatList.SelectedIndex < 0)
            {
                // The second tab is the editor. If no format is selected, the tab switch is undone
                // and the user is told to pick one.
                if (this.tabcontrolShieldFormat.SelectedIndex == 1)
                {
                    this.tabcontrolShieldFormat.SelectedIndex = 0;
                    MessageBox.Show(UiStrings.SelectFormatFile, UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }

            // Upload shows on the list tab and Save shows on the editor tab, never both at once.
            if (this.tabcontrolShieldFormat.SelectedIndex == 0)
            {
                this.btnUpload.Visibility = Visibility.Visible;
                this.btnSave.Visibility = Visibility.Collapsed;                
            }
            else
            {
                this.btnUpload.Visibility = Visibility.Collapsed;
                this.btnSave.Visibility = Visibility.Visible;
            }           

            try
            {
                // Columns[0] does not exist until the grid has generated its columns. The empty
                // catch keeps the tab switch in effect in that case.
                this.datagridCustomBodyFieldList.UpdateLayout();
                this.datagridCustomBodyFieldList.Columns[0].IsReadOnly = true;
            }
            catch
            {
            }
        }

        private void LbCustomFormatList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Setting the tab raises TabcontrolShieldFormat_SelectionChanged, which opens the
            // editor only if an item is selected.
            this.tabcontrolShieldFormat.SelectedIndex = 1;
        }

        /// <summary>
        /// Shared by the add and remove buttons and by both grids, with the sender choosing the
        /// action. Adding needs a selected row in the full list, and removing needs a selected row
        /// in the custom list.
        /// </summary>
        private void BtnAmmendField_Click(object sender, RoutedEventArgs e)
        {
            int sourceIndex = this.datagridFullBodyFieldList.SelectedIndex;
            int destinationIndex = this.datagridCustomBodyFieldList.SelectedIndex;            

            try
            {
                if (sender == this.btnAddField || sender == this.datagridFullBodyFieldList)
                {
                    if (sourceIndex < 0)
                    {
                        return;
                    }

                    if (destinationIndex < 0)
                    {
                        // With no row selected in the custom list, the new field goes in at the
                        // top.
                        destinationIndex = 0;
                    }

                    // Any open cell edit is cancelled before the list changes, because WPF does
                    // not allow items to be refreshed while an edit is in progress.
                    this.datagridCustomBodyFieldList.CancelEdit();
                    this.datagridCustomBodyFieldList.Items.Refresh();
                    // Only the destination position is passed; sourceIndex is used only in the
                    // check above.
                    this.viewModel.CustomShieldEditorVM.InsertCustomField(destinationIndex);
                    this.viewModel.CustomShieldEditorVM.FormatNeedsSaving = true;
                }
                if (sender == this.btnRemoveField || sender == this.datagridCustomBodyFieldList)
                {
                    if (destinationIndex < 0)
                    {
                        return;
                    }
                    this.datagridCustomBodyFieldList.CancelEdit();
                    this.datagridCustomBodyFieldList.Items.Refresh();
                    this.viewModel.CustomShieldEditorVM.RemoveCustomField(destinationIndex);
                    this.viewModel.CustomShieldEditorVM.FormatNeedsSaving = true;
                }
            }
            catch
            {
            }
        }

        private void DatagridCustom_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Any finished cell edit marks the format dirty, even if the value did not change.
            this.viewModel.CustomShieldEditorVM.FormatNeedsSaving = true;
        }

        private void SaveFormat(string formatName)
        {
            this.viewModel.CustomShieldEditorVM.CustomFieldList.Separator = this.textSeparator.Text;
            // If the write fails, the flag stays set, so the next format switch or close asks
            // again.
            if (CustomShield.WriteCustomCsvFormat(formatName, this.viewModel.CustomShieldEditorVM.CustomFieldList) != CustomShield.Result.Ok)
            {
                MessageBox.Show(UiStrings.ErrorWriting, UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            this.viewModel.CustomShieldEditorVM.FormatNeedsSaving = false;
        }

        private void LbCustomFormatList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.viewModel.CustomShieldEditorVM.FormatNeedsSaving)
            {
                // Resetting the selection on Cancel raises this handler again, with the new item
                // removed and the old one selected. Returning here stops the prompt from repeating.
                if (e.RemovedItems.Count != 0)
                {
                    if (this.revertingSelection || e.RemovedItems[0] == this.lbCustomFormatList.SelectedValue)
                    {
                        return;
                    }
                }

                if (e.RemovedItems.Count != 0)
                {
                    if (e.RemovedItems[0] != this.lbCustomFormatList.SelectedValue)
                    {
                        // For example, with unsaved edits to A, choosing B prompts about A. Cancel
                        // puts A back and keeps the edits. No drops the edits and loads B. Yes
                        // saves the current model under A's name and then loads B.
                        MessageBoxResult saveResult = MessageBox.Show(string.Format(UiStrings.SaveFormat, e.RemovedItems[0]), UiStrings.Save, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (saveResult == MessageBoxResult.Cancel)
                        {
                            // The flag is raised only during the assignment. The assignment
                            // re-enters this handler synchronously, and the re-entered call
                            // returns at the check above.
                            this.revertingSelection = true;
                            this.lbCustomFormatList.SelectedValue = e.RemovedItems[0];
                            this.revertingSelection = false;
                            return;
                        }
                        if (saveResult == MessageBoxResult.No)
                        {
                            this.viewModel.CustomShieldEditorVM.FormatNeedsSaving = false;
                        }
                        if (saveResult == MessageBoxResult.Yes)
                        {
                            SaveFormat((string)e.RemovedItems[0]);
                        }
                    }
                }
            }

            // Reached after No or Yes, when nothing was dirty, and on the first selection. The
            // first selection has an empty RemovedItems and so never prompts.
            if (!(this.lbCustomFormatList.SelectedIndex < 0))
            {
                this.viewModel.CustomShieldEditorVM.LoadSelectedFormat((string)this.lbCustomFormatList.SelectedItem);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.viewModel.CustomShieldEditorVM.FormatNeedsSaving)
            {
                // The prompt names the selected format, which is the one currently loaded and
                // being edited.
                MessageBoxResult closeResult = MessageBox.Show(string.Format(UiStrings.SaveFormat, this.lbCustomFormatList.SelectedItem), UiStrings.Save, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (closeResult == MessageBoxResult.Cancel)
                {
                    // Setting Cancel keeps the window open with the edits intact. Choosing No
                    // closes the window without saving.
                    e.Cancel = true;
                }
                else if (closeResult == MessageBoxResult.Yes)
                {
                    SaveFormat((string)this.lbCustomFormatList.SelectedItem);
                }
            }
        }
    }
}
