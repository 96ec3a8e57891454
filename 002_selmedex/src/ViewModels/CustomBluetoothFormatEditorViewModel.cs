/*
 * Backs a WPF editor for named Bluetooth formats. It lists the saved format names, lets the user
 * build an ordered field list from a full set of available fields, and creates, loads, saves or
 * deletes a format through the static CustomBluetooth helpers. The chosen fields are held twice:
 * in the model CustomFieldList.Fields, which is what gets written, and in the observable
 * CustomFieldsList. InsertCustomField and RemoveCustomField change both at the same index so they
 * stay aligned. LoadSelectedFormat fills the model first and then rebuilds the observable copy and
 * the separator, while SaveFormat copies the separator back into the model before writing. After a
 * create or delete, the name list is fetched again and replaced with a new collection so its
 * binding refreshes.
 */
using Selmedex.BluetoothFormatEditor;
using Selmedex.Commands;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Selmedex.ViewModels
{
    public class CustomBluetoothFormatEditorViewModel : INotifyPropertyChanged
    {
        private CombinedViewModel combinedViewModel;
        private string customFormatName;
        private ObservableCollection<string> customFormats;
        private string selectedCustomFormat;
        private ObservableCollection<CustomBluetoothField> fullFieldsList;
        private CustomBluetoothField selectedField;
        /// <summary>
        /// Observable copy of the chosen fields, index-aligned with customFieldList.Fields; the two
        /// names differ by one letter, so check which one an edit touches.
        /// </summary>
        private ObservableCollection<CustomBluetoothField> customFieldsList;
        private CustomBluetoothFormat customFieldList;
        private CustomBluetoothFormatEditorCreateFormatCommand createButtonCommand;
        private CustomBluetoothFormatEditorDeleteFormatCommand deleteButtonCommand;
        private CustomBluetoothFormatEditorSaveFormatCommand saveButtonCommand;
        private CustomBluetoothFormatEditorUploadFormatToLocatorCommand uploadButtonCommand;
        /// <summary>
        /// Separator shown for editing; it reaches the model only when SaveFormat copies this field
        /// into CustomFieldList.Separator.
        /// </summary>
        private string textSeperator = string.Empty;
        private string formatActionButtonText = string.Empty;

        public CustomBluetoothFormatEditorViewModel(CombinedViewModel vm)
        {
            this.combinedViewModel = vm;
            // The full field set is copied into a new collection once here; the chosen list starts
            // empty with a fresh model, so nothing is loaded until LoadSelectedFormat runs.
            this.FullFieldsList = new ObservableCollection<CustomBluetoothField>(BluetoothFieldList.GetFullFieldList().Fields);
            this.CustomFieldsList = new ObservableCollection<CustomBluetoothField>();
            this.CustomFieldList = new CustomBluetoothFormat();
            var formats = CustomBluetooth.GetCustomBluetoothFormats();
            this.CustomFormats = new ObservableCollection<string>(formats);

            this.UploadActionSelected = false;
        }

        #region INotifyPropertyChange

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChange

        public ObservableCollection<string> CustomFormats
        {
            get
            {
                return customFormats;
            }
            set
            {
                // Assigning a new collection raises PropertyChanged so bindings switch to it;
                // CreateFormat and DeleteFormat rely on this by replacing the list instead of
                // editing it.
                customFormats = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFormats)));
            }
        }

        /// <summary>
        /// Target name for DeleteFormat and SaveFormat; null or empty makes both show an
        /// information box and stop, while a name made of spaces passes that test.
        /// </summary>
        public string SelectedCustomFormat
        {
            get
            {
                return selectedCustomFormat;
            }
            set
            {
                selectedCustomFormat = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedCustomFormat)));
            }
        }

        /// <summary>
        /// Name typed for a new format; CreateFormat acts only when it is non-null and at least one
        /// character long.
        /// </summary>
        public string CustomFormatName
        {
            get { return customFormatName; }
            set
            {
                customFormatName = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFormatName)));
            }
        }

        public ObservableCollection<CustomBluetoothField> FullFieldsList
        {
            get { return fullFieldsList; }
            set
            {
                fullFieldsList = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(FullFieldsList)));
            }
        }

        /// <summary>
        /// Field that InsertCustomField places; the same object reference goes into both lists, and
        /// no null check is made there.
        /// </summary>
        public CustomBluetoothField SelectedField
        {
            get { return selectedField; }
            set
            {
                selectedField = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedField)));
            }
        }

        public ObservableCollection<CustomBluetoothField> CustomFieldsList
        {
            get { return customFieldsList; }
            set
            {
                customFieldsList = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFieldsList)));
            }
        }

        public CustomBluetoothFormat CustomFieldList
        {
            get { return customFieldList; }
            set
            {
                customFieldList = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFieldList)));
            }
        }

        public CustomBluetoothFormatEditorCreateFormatCommand CreateButtonCommand
        {
            get
            {
                // Created on the first read, and the same instance is returned after that; each
                // command receives this view model in its constructor.
                if (createButtonCommand == null)
                {
                    createButtonCommand = new CustomBluetoothFormatEditorCreateFormatCommand(this);
                }
                return createButtonCommand;
            }
        }

        public CustomBluetoothFormatEditorDeleteFormatCommand DeleteButtonCommand
        {
            get
            {
                if (deleteButtonCommand == null)
                {
                    deleteButtonCommand = new CustomBluetoothFormatEditorDeleteFormatCommand(this);
                }
                return deleteButtonCommand;
            }
        }

        public CustomBluetoothFormatEditorSaveFormatCommand SaveButtonCommand
        {
            get
            {
                if (saveButtonCommand == null)
                {
                    saveButtonCommand = new CustomBluetoothFormatEditorSaveFormatCommand(this);
                }
                return saveButtonCommand;
            }
        }

        public CustomBluetoothFormatEditorUploadFormatToLocatorCommand UploadButtonCommand
        {
            get
            {
                if (uploadButtonCommand == null)
                {
                    uploadButtonCommand = new CustomBluetoothFormatEditorUploadFormatToLocatorCommand(this);
                }
                return uploadButtonCommand;
            }
        }

        /// <summary>
        /// Plain flag without change notification; SaveFormat clears it after a write that returns
        /// Result.Ok.
        /// </summary>
        public bool FormatNeedsSaving
        {
            get;
            set;
        }

        public Action CloseAction
        {
            get;
            set;
        }

        /// <summary>
        /// Set false in the constructor; as an auto-property it raises no PropertyChanged, so a
        /// bound control does not see a change made from code.
        /// </summary>
        public bool UploadActionSelected
        {
            get;
            set;
        }

        public string TextSeperator
        {
            get
            {
                return textSeperator;
            }
            set
            {
                textSeperator = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TextSeperator)));
            }
        }

        public string FormatActionButtonText
        {
            get
            {
                return formatActionButtonText;
            }
            set
            {
                formatActionButtonText = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(FormatActionButtonText)));
            }
        }

        /// <summary>
        /// Inserts SelectedField at index into the model first and then into the observable list,
        /// so index must lie from 0 to the list's count; with fields [A, B, C], index 1 gives [A,
        /// X, B, C] in both, and index 3 appends X.
        /// </summary>
        public void InsertCustomField(int index)
        {
            this.CustomFieldList.Fields.Insert(index, this.SelectedField);
            this.CustomFieldsList.Insert(index, this.SelectedField);

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFieldsList)));
        }

        /// <summary>
        /// Removes the same position from the model and the observable list; index must be from 0
        /// to count minus one, so on [A, B, C] an index of 2 leaves [A, B] in both.
        /// </summary>
        public void RemoveCustomField(int customBodyIndex)
        {
            this.CustomFieldList.Fields.RemoveAt(customBodyIndex);
            this.CustomFieldsList.RemoveAt(customBodyIndex);

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFieldsList)));
        }

        /// <summary>
        /// Creates an empty format under CustomFormatName if no listed name matches it, then
        /// replaces CustomFormats with a fresh read; with "Alpha" already listed, "alpha" is
        /// refused with no message.
        /// </summary>
        internal void CreateFormat()
        {
            try
            {
                if (CustomFormatName != null && CustomFormatName.Length > 0)
                {
                    string fileName = CustomFormatName;
                    // The name test is a case-insensitive match against the names read from
                    // disk.
                    if (CustomFormats.Contains(fileName, StringComparer.OrdinalIgnoreCase) == false)
                    {
                        // A new, empty CustomBluetoothFormat is written, not the fields currently
                        // being edited in CustomFieldList.
                        var csvFormat = new CustomBluetoothFormat();

                        CustomBluetooth.WriteCustomCsvFormat(fileName, csvFormat);

                        // re-read folder...
                        var formats = CustomBluetooth.GetCustomBluetoothFormats();
                        this.CustomFormats = new ObservableCollection<string>(formats);
                    }
                }
            }
            catch
            {
                // Any exception from the name test, the write or the re-read ends here with no
                // message, and CustomFormats keeps its earlier collection.
                ;
            }
        }

        /// <summary>
        /// Order matters: the read fills the existing CustomFieldList, and only after it can the
        /// observable list and separator be rebuilt from the model; doing them first would show the
        /// previous format.
        /// </summary>
        internal void LoadSelectedFormat(string selectedItem)
        {
            CustomBluetooth.ReadCustomBluetoothFormat(selectedItem, CustomFieldList);
            // A new collection is built from the model's fields so the two lists start aligned and
            // the binding gets one PropertyChanged.
            this.CustomFieldsList = new ObservableCollection<CustomBluetoothField>(this.CustomFieldList.Fields);

            // Set through the property so bindings are notified of the loaded separator.
            this.TextSeperator = CustomFieldList.Separator;
        }

        /// <summary>
        /// Deletes the selected format after confirmation and re-reads the names; No and Cancel
        /// both leave the file and the list untouched.
        /// </summary>
        internal void DeleteFormat()
        {
            if (SelectedCustomFormat == null || SelectedCustomFormat == string.Empty)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.SelectFormatFile, selmedex.StringTables.UiStrings.Delete, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                if (MessageBox.Show(string.Format(selmedex.StringTables.UiStrings.DeleteFormat, SelectedCustomFormat), "Delete", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    CustomBluetooth.DeleteCustomCsvFormat(SelectedCustomFormat);

                    var formats = CustomBluetooth.GetCustomBluetoothFormats();
                    // Replaced as a new collection so the deleted name drops out of the bound
                    // list; SelectedCustomFormat still holds the old name.
                    this.CustomFormats = new ObservableCollection<string>(formats);
                }
            }
        }

        /// <summary>
        /// Writes the edited model under SelectedCustomFormat after a Yes; any other answer writes
        /// nothing and leaves FormatNeedsSaving as it was.
        /// </summary>
        internal void SaveFormat()
        {
            if (SelectedCustomFormat == null || SelectedCustomFormat == string.Empty)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.SelectFormatFile, selmedex.StringTables.UiStrings.Save, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                if (MessageBox.Show(string.Format(selmedex.StringTables.UiStrings.SaveFormat, this.SelectedCustomFormat), selmedex.StringTables.UiStrings.Save, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this.CustomFieldList.Separator = this.textSeperator;  // now that we have the same seperator for input and output
                    // The separator is copied just before this write, so a later TextSeperator
                    // edit needs another save to reach the file.
                    if (CustomBluetooth.WriteCustomCsvFormat(this.SelectedCustomFormat, this.CustomFieldList) != CustomBluetooth.Result.Ok)
                    {
                        MessageBox.Show(selmedex.StringTables.UiStrings.ErrorWriting, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    // Cleared only after a write that succeeds; a failed write keeps the flag.
                    FormatNeedsSaving = false;
                }
            }
        }
    }
}
