/*
 * Backs a WPF editor for named shield formats in the same way. It lists saved names from
 * CustomShield and offers the full field set from ShieldFieldList. It keeps the chosen fields both
 * in the CustomShieldFormat model that is written and in an observable copy for binding. Insert
 * and remove calls change both lists at one index, loading fills the model before rebuilding the
 * copy and separator, and saving copies the separator back before the write. Create and delete end
 * by fetching the names again and assigning a new collection, which raises PropertyChanged for the
 * list.
 */
using Selmedex.Commands;
using Selmedex.ShieldEditor;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Selmedex.ViewModels
{
    public class CustomShieldEditorViewModel : INotifyPropertyChanged
    {
        private CombinedViewModel combinedViewModel;
        private string customFormatName;
        private ObservableCollection<string> customFormats;
        private string selectedCustomFormat;
        private ObservableCollection<CustomShieldField> fullFieldsList;
        private CustomShieldField selectedField;
        /// <summary>
        /// Observable list of chosen fields; entry i here matches entry i of customFieldList.Fields
        /// as long as changes go through InsertCustomField and RemoveCustomField.
        /// </summary>
        private ObservableCollection<CustomShieldField> customFieldsList;
        private CustomShieldFormat customFieldList;
        private CustomShieldEditorCreateFormatCommand createButtonCommand;
        private CustomShieldEditorDeleteFormatCommand deleteButtonCommand;
        private CustomShieldEditorSaveFormatCommand saveButtonCommand;
        private CustomShieldEditorUploadConfigurationToLocatorCommand uploadButtonCommand;
        /// <summary>
        /// Edited separator; the model's Separator is set from it only inside SaveFormat.
        /// </summary>
        private string textSeperator = string.Empty;
        private string formatActionButtonText = string.Empty;

        public CustomShieldEditorViewModel(CombinedViewModel vm)
        {
            this.combinedViewModel = vm;
            // Fills the available-field list once and starts with an empty chosen list and a blank
            // model, then loads the saved names.
            this.FullFieldsList = new ObservableCollection<CustomShieldField>(ShieldFieldList.GetFullFieldList().Fields);
            this.CustomFieldsList = new ObservableCollection<CustomShieldField>();
            this.CustomFieldList = new CustomShieldFormat();
            var formats = CustomShield.GetCustomShieldFormats();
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
                // Each notifying setter raises the event on every assignment, even of an unchanged
                // value.
                customFormats = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFormats)));
            }
        }

        /// <summary>
        /// Name that DeleteFormat and SaveFormat act on; null or empty stops both with an
        /// information box.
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

        public ObservableCollection<CustomShieldField> FullFieldsList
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
        /// InsertCustomField adds this exact reference to both lists, so later edits to that field
        /// object show in both.
        /// </summary>
        public CustomShieldField SelectedField
        {
            get { return selectedField; }
            set
            {
                selectedField = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedField)));
            }
        }

        public ObservableCollection<CustomShieldField> CustomFieldsList
        {
            get { return customFieldsList; }
            set
            {
                customFieldsList = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFieldsList)));
            }
        }

        public CustomShieldFormat CustomFieldList
        {
            get { return customFieldList; }
            set
            {
                customFieldList = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFieldList)));
            }
        }

        public CustomShieldEditorCreateFormatCommand CreateButtonCommand
        {
            get
            {
                // Built lazily on the first read, then reused; the command is given this view
                // model.
                if (createButtonCommand == null)
                {
                    createButtonCommand = new CustomShieldEditorCreateFormatCommand(this);
                }
                return createButtonCommand;
            }
        }

        public CustomShieldEditorDeleteFormatCommand DeleteButtonCommand
        {
            get
            {
                if (deleteButtonCommand == null)
                {
                    deleteButtonCommand = new CustomShieldEditorDeleteFormatCommand(this);
                }
                return deleteButtonCommand;
            }
        }

        public CustomShieldEditorSaveFormatCommand SaveButtonCommand
        {
            get
            {
                if (saveButtonCommand == null)
                {
                    saveButtonCommand = new CustomShieldEditorSaveFormatCommand(this);
                }
                return saveButtonCommand;
            }
        }

        public CustomShieldEditorUploadConfigurationToLocatorCommand UploadButtonCommand
        {
            get
            {
                if (uploadButtonCommand == null)
                {
                    uploadButtonCommand = new CustomShieldEditorUploadConfigurationToLocatorCommand(this);
                }
                return uploadButtonCommand;
            }
        }

        /// <summary>
        /// Auto-property without notification; SaveFormat sets it false only when the write returns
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
        /// Starts false; changes raise no PropertyChanged.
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
        /// Inserts into the model first, then into the observable list, both at index, which must
        /// be from 0 to count; with [A, B] and index 0 the result is [X, A, B] in both.
        /// </summary>
        public void InsertCustomField(int index)
        {
            this.CustomFieldList.Fields.Insert(index, this.SelectedField);
            this.CustomFieldsList.Insert(index, this.SelectedField);

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFieldsList)));
        }

        /// <summary>
        /// Removes one position from each list; on [A, B, C] an index of 0 leaves [B, C]. Index
        /// must be below the count.
        /// </summary>
        public void RemoveCustomField(int customBodyIndex)
        {
            this.CustomFieldList.Fields.RemoveAt(customBodyIndex);
            this.CustomFieldsList.RemoveAt(customBodyIndex);

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(CustomFieldsList)));
        }

        /// <summary>
        /// Creates an empty shield format only when CustomFormatName is non-empty and not already
        /// listed, then re-reads the names; an existing name leads to no action and no message.
        /// </summary>
        internal void CreateFormat()
        {
            try
            {
                if (CustomFormatName != null && CustomFormatName.Length > 0)
                {
                    string fileName = CustomFormatName;
                    // The match ignores case, so with "Main" listed, a new name "MAIN" is refused.
                    if (CustomFormats.Contains(fileName, StringComparer.OrdinalIgnoreCase) == false)
                    {
                        var csvFormat = new CustomShieldFormat();

                        // Writes a fresh empty format, not the fields in CustomFieldList.
                        CustomShield.WriteCustomCsvFormat(fileName, csvFormat);

                        // re-read folder...
                        var formats = CustomShield.GetCustomShieldFormats();
                        this.CustomFormats = new ObservableCollection<string>(formats);
                    }
                }
            }
            catch
            {
                // Every exception in the create path is absorbed without a message, leaving the
                // name list as it was.
                ;
            }
        }

        /// <summary>
        /// Reads into the existing model object, then builds a new observable copy of its fields
        /// and shows its separator; the copy must follow the read or it would hold the previous
        /// format's fields.
        /// </summary>
        internal void LoadSelectedFormat(string selectedItem)
        {
            CustomShield.ReadCustomShieldFormat(selectedItem, CustomFieldList);
            this.CustomFieldsList = new ObservableCollection<CustomShieldField>(this.CustomFieldList.Fields);

            // Set through the property so bindings receive PropertyChanged for the separator.
            this.TextSeperator = CustomFieldList.Separator;
        }

        /// <summary>
        /// Asks for confirmation and deletes only on Yes, then assigns a fresh name list; a null or
        /// empty selection shows an information box instead.
        /// </summary>
        internal void DeleteFormat()
        {
            if (SelectedCustomFormat == null || SelectedCustomFormat == string.Empty)
            {
                MessageBox.Show(selmedex.StringTables.UiStrings.SelectFormatFile, selmedex.StringTables.UiStrings.Delete, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                if (MessageBox.Show(string.Format(selmedex.StringTables.UiStrings.DeleteFormat, SelectedCustomFormat), "Delete", MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    CustomShield.DeleteCustomCsvFormat(SelectedCustomFormat);

                    var formats = CustomShield.GetCustomShieldFormats();
                    this.CustomFormats = new ObservableCollection<string>(formats);
                }
            }
        }

        /// <summary>
        /// Confirms, copies the separator into the model, then writes; a write that does not return
        /// Result.Ok shows an error box and returns early.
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
                    // Result.Ok is the only outcome counted as success; any other value goes to
                    // the error box.
                    if (CustomShield.WriteCustomCsvFormat(this.SelectedCustomFormat, this.CustomFieldList) != CustomShield.Result.Ok)
                    {
                        MessageBox.Show(selmedex.StringTables.UiStrings.ErrorWriting, selmedex.StringTables.UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    // The flag is reset only after a write that succeeds.
                    FormatNeedsSaving = false;
                }
            }
        }
    }
}
