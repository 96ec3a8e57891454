/*
 * Code-behind for a window that picks a custom CSV format from a list and edits its header and
 * body fields, with list changes, loading and saving handed to the view model's CsvFormatEditVM.
 * Every field add, remove or cell edit sets FormatNeedsSaving. Moving to another format or closing
 * the window then asks whether to save, and SaveFormat clears the flag only after a successful
 * write.
 */
using Selmedex.CsvExporting;
using selmedex.StringTables;
using Selmedex.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Selmedex
{
    /// <summary>
    /// Interaction logic for CsvFormatEdit.xaml
    /// </summary>
    public partial class CsvFormatEdit : Window
    {
        private CombinedViewModel viewModel;

        /// <summary>
        /// Set while the list selection is being put back after Cancel.
        /// </summary>
        private bool revertingSelection;

        public CsvFormatEdit(CombinedViewModel viewModel)
        {
            this.viewModel = viewModel;
            // Assigned before InitializeComponent, so the XAML bindings see the edit view model as
            // they are created.
            this.DataContext = viewModel.CsvFormatEditVM;
            InitializeComponent();
        }

        /// <summary>
        /// Guards the second tab: with no format selected, choosing tab 1 snaps back to tab 0 and
        /// shows an error. Otherwise the first column of both custom field grids is made read-only
        /// after UpdateLayout, and the empty catch ignores the case where a grid has no column to
        /// index.
        /// </summary>
        private void TabcontrolCsvFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.lbCustomFormatList.SelectedIndex < 0)
            {
                if (this.tabcontrolCsvFormat.SelectedIndex == 1)
                {
                    this.tabcontrolCsvFormat.SelectedIndex = 0;
                    System.Windows.MessageBox.Show(UiStrings.SelectFormatFile, UiStrings.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }
            }
            try
            {
                this.datagridCustomHeaderFieldList.UpdateLayout();
                this.datagridCustomHeaderFieldList.Columns[0].IsReadOnly = true;
                this.datagridCustomBodyFieldList.UpdateLayout();
                this.datagridCustomBodyFieldList.Columns[0].IsReadOnly = true;
            }
            catch { }
        }

        /// <summary>
        /// Double-clicking a format jumps to the edit tab, and the tab handler still blocks the
        /// switch if nothing is selected.
        /// </summary>
        private void LbCustomFormatList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.tabcontrolCsvFormat.SelectedIndex = 1;
        }

        /// <summary>
        /// One handler for adding and removing on both the header and body lists, chosen by sender:
        /// the add buttons or the full grids insert, and the remove buttons or the custom grids
        /// remove. Only the custom grid's index is passed to the view model; the full grid's index
        /// only has to be set. Each branch marks the format unsaved, and any exception is
        /// swallowed.
        /// </summary>
        private void BtnAmmendField_Click(object sender, RoutedEventArgs e)
        {
            int mainHeaderSelection = this.datagridFullHeaderFieldList.SelectedIndex;
            int customHeaderSelection = this.datagridCustomHeaderFieldList.SelectedIndex;
            int mainBodySelection = this.datagridFullBodyFieldList.SelectedIndex;
            int customBodySelection = this.datagridCustomBodyFieldList.SelectedIndex;
            try
            {
                if (sender == this.btnAddHeaderField ||
                    sender == this.datagridFullHeaderFieldList)
                {
                    if (mainHeaderSelection < 0)
                    {
                        return;
                    }
                    if (customHeaderSelection < 0)
                    {
                        // With nothing selected in the custom list, the new field goes in at
                        // position 0; the body branch below follows the same rule.
                        customHeaderSelection = 0;
                    }
                    // Any pending cell edit is discarded, not committed, and the grid is refreshed
                    // before the list underneath changes.
                    this.datagridCustomHeaderFieldList.CancelEdit();
                    this.datagridCustomHeaderFieldList.Items.Refresh();
                    this.viewModel.CsvFormatEditVM.InsertCustomHeaderField(customHeaderSelection);
                    this.viewModel.CsvFormatEditVM.FormatNeedsSaving = true;
                }
                if (sender == this.btnRemoveHeaderField ||
                    sender == this.datagridCustomHeaderFieldList)
                {
                    if (customHeaderSelection < 0)
                    {
                        return;
                    }
                    this.datagridCustomHeaderFieldList.CancelEdit();
                    this.datagridCustomHeaderFieldList.Items.Refresh();
                    this.viewModel.CsvFormatEditVM.RemoveCustomHeaderField(customHeaderSelection);
                    this.datagridCustomHeaderFieldList.Items.Refresh();
                    this.viewModel.CsvFormatEditVM.FormatNeedsSaving = true;
                }
                if (sender == this.btnAddBodyField ||
                    sender == this.datagridFullBodyFieldList)
                {
                    if (mainBodySelection < 0)
                    {
                        return;
                    }
                    if (customBodySelection < 0)
                    {
                        customBodySelection = 0;
                    }
                    this.datagridCustomBodyFieldList.CancelEdit();
                    this.datagridCustomBodyFieldList.Items.Refresh();
                    this.viewModel.CsvFormatEditVM.InsertCustomBodyField(customBodySelection);
                    this.viewModel.CsvFormatEditVM.FormatNeedsSaving = true;
                }
                if (sender == this.btnRemoveBodyField ||
                    sender == this.datagridCustomBodyFieldList)
                {
                    if (customBodySelection < 0)
                    {
                        return;
                    }
                    this.datagridCustomBodyFieldList.CancelEdit();
                    this.datagridCustomBodyFieldList.Items.Refresh();
                    this.viewModel.CsvFormatEditVM.RemoveCustomBodyField(customBodySelection);
                    this.viewModel.CsvFormatEditVM.FormatNeedsSaving = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// WPF raises CellEditEnding for both committed and cancelled edits, so either one marks
        /// the format as needing a save.
        /// </summary>
        private void DatagridCustom_CellEditEnding(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            this.viewModel.CsvFormatEditVM.FormatNeedsSaving = true;
        }

        /// <summary>
        /// Writes the view model's current field list under the given name and clears the unsaved
        /// flag; a failed write is shown and leaves the flag set.
        /// </summary>
        private void SaveFormat(string formatName)
        {
            if (Selmedex.CsvExporting.CustomCsv.WriteCustomCsvFormat(formatName, this.viewModel.CsvFormatEditVM.CustomFieldList) != CustomCsv.Result.Ok)
            {
                System.Windows.MessageBox.Show(UiStrings.ErrorWriting, UiStrings.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            this.viewModel.CsvFormatEditVM.FormatNeedsSaving = false;
        }
        /// <summary>
        /// Runs on every change of the format list. If there are unsaved edits and the selection
        /// really moved, the user is asked about the format being left, which is named from
        /// RemovedItems[0]. The newly selected format is then loaded. Example: with edits to A
        /// pending, choosing B asks about A; Yes writes A and loads B, No drops the edits and loads
        /// B, and Cancel puts A back.
        /// </summary>
        private void LbCustomFormatList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.viewModel.CsvFormatEditVM.FormatNeedsSaving)
            {
                // Setting SelectedValue below raises this handler again while the flag is still
                // set. This early return stops that nested call from prompting or loading, so A's
                // unsaved edits stay in the view model.
                if (this.revertingSelection)
                {
                    return;
                }
                // No prompt is shown on the first selection, when nothing was removed, or when the
                // removed item is the same object as the new selection.
                if ((e.RemovedItems.Count > 0) && (e.RemovedItems[0] != this.lbCustomFormatList.SelectedValue))
                {
                    MessageBoxResult dialogResult = System.Windows.MessageBox.Show(string.Format(UiStrings.SaveFormat, e.RemovedItems[0]), 
                                                       UiStrings.Save, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
                    if (dialogResult == MessageBoxResult.Cancel)
                    {
                        this.revertingSelection = true;
                        this.lbCustomFormatList.SelectedValue = e.RemovedItems[0];
                        this.revertingSelection = false;
                        return;
                    }
                    if (dialogResult == MessageBoxResult.No)
                    {
                        // Choosing No throws away the edits by clearing the flag before the new
                        // format is loaded below.
                        this.viewModel.CsvFormatEditVM.FormatNeedsSaving = false;
                    }
                    if (dialogResult == MessageBoxResult.Yes)
                    {
                        SaveFormat((string)e.RemovedItems[0]);
                    }
                }
            }
            if (this.lbCustomFormatList.SelectedIndex >= 0)
            {
                this.viewModel.CsvFormatEditVM.LoadSelectedFormat((string)this.lbCustomFormatList.SelectedItem);
            }
        }

        /// <summary>
        /// Gives the same Yes/No/Cancel prompt on close, naming the format currently selected.
        /// Cancel sets e.Cancel to keep the window open, Yes saves under that name, and No closes
        /// without saving.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.viewModel.CsvFormatEditVM.FormatNeedsSaving)
            {
                MessageBoxResult dialogResult = System.Windows.MessageBox.Show(string.Format(UiStrings.SaveFormat, this.lbCustomFormatList.SelectedItem),
                                                       UiStrings.Save, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
                if (dialogResult == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (dialogResult == MessageBoxResult.Yes)
                {
                    SaveFormat((string)this.lbCustomFormatList.SelectedItem);
                }
            }
        }
    }
}
