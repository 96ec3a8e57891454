/*
 * Edits named custom CSV formats, holding each format's chosen header and body fields twice: in
 * the CustomFieldList format object and in the bound CustomHeaderFieldsList and
 * CustomBodyFieldsList collections, which the insert and remove methods change together at the
 * same index. Choosing a model refills the full field catalogues for that model and, when it
 * differs from the format's model, empties the chosen fields. Creating, deleting and saving go
 * through CustomCsv, and after a create or delete the list of format names is read again and
 * swapped into CustomFormats so bindings refresh. The button properties lazily build command
 * objects that receive this view model.
 */
using Selmedex.Commands;
using Selmedex.Csv;
using Selmedex.CsvExporting;
using selmedex.StringTables;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Selmedex.ViewModels
{
    /// <summary>
    /// The viewmodel used to create, edit, save and delete custom CSV formats.
    /// </summary>
    public class CsvFormatEditViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<String> models;
        private String selectedModel;
        private String customFormatName;
        private ObservableCollection<String> customFormats;
        private String selectedCustomFormat;
        /// <summary>
        /// Catalogue of every header field the selected model offers; fields are picked from here
        /// into the custom list.
        /// </summary>
        private ObservableCollection<CustomField> fullHeaderFieldsList;
        private CustomField selectedHeaderField;
        /// <summary>
        /// Bound copy of the chosen header fields; must stay the same length and order as
        /// customFieldList.HeaderFields.
        /// </summary>
        private ObservableCollection<CustomField> customHeaderFieldsList;
        private ObservableCollection<CustomField> fullBodyFieldsList;
        private CustomField selectedBodyField;
        private ObservableCollection<CustomField> customBodyFieldsList;
        /// <summary>
        /// The format being edited; its HeaderFields and BodyFields are the lists that get written
        /// to disk by SaveFormat.
        /// </summary>
        private CustomCsvFormat customFieldList;
        private CsvFormatEditCreateFormatCommand createButtonCommand;
        private CsvFormatEditDeleteFormatCommand deleteButtonCommand;
        private CsvFormatEditSaveFormatCommand saveButtonCommand;

        public CsvFormatEditViewModel()
        {
            // SelectedModel only tests for "DD", so any entry other than a DD one gets the ISeries
            // catalogue.
            Models = new ObservableCollection<string>(){ "ISeries", "DD"};
            FullHeaderFieldsList = new ObservableCollection<CustomField>();
            CustomHeaderFieldsList = new ObservableCollection<CustomField>();
            FullBodyFieldsList = new ObservableCollection<CustomField>();
            CustomBodyFieldsList = new ObservableCollection<CustomField>();
            CustomFieldList = new CustomCsvFormat();
            // Format names are read once here and then again only after a create or delete.
            string[] customFormatStrings = CustomCsv.GetCustomCsvFormats();
            CustomFormats = new ObservableCollection<string>(customFormatStrings);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<String> CustomFormats
        {
            get { return customFormats; }
            set
            {
                customFormats = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomFormats"));
            }
        }

        public ObservableCollection<String> Models
        {
            get { return models; }
            set
            {
                models = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Models"));
            }
        }

        public String SelectedModel
        {
            get { return selectedModel; }
            set
            {
                // An unchanged value skips all list work, but PropertyChanged is still raised
                // below.
                if (selectedModel != value)
                {
                    selectedModel = value;

                    // The old catalogue is cleared before being replaced; the value must not be
                    // null here because Contains is called on it.
                    FullHeaderFieldsList.Clear();
                    // For example "DD" loads the DD header and body catalogues, while "ISeries"
                    // falls to the else branch.
                    if (selectedModel.Contains("DD"))
                    {
                        FullHeaderFieldsList = new ObservableCollection<CustomField>(LocatorFileFieldListDD.GetFullFieldList().HeaderFields);
                        FullBodyFieldsList = new ObservableCollection<CustomField>(LocatorFileFieldListDD.GetFullFieldList().BodyFields);
                    }
                    else
                    {
                        FullHeaderFieldsList = new ObservableCollection<CustomField>(LocatorFileFieldListISeries.GetFullFieldList().HeaderFields);
                        FullBodyFieldsList = new ObservableCollection<CustomField>(LocatorFileFieldListISeries.GetFullFieldList().BodyFields);
                    }

                    // When LoadSelectedFormat has already set CustomFieldList.Model, this branch
                    // is skipped and the loaded fields are kept; a user switching models lands
                    // here and loses the chosen fields, which belong to the other model's
                    // catalogue.
                    if (selectedModel != CustomFieldList.Model)
                    {
                        CustomFieldList.Model = selectedModel;
                        CustomHeaderFieldsList.Clear();
                        CustomBodyFieldsList.Clear();
                        CustomFieldList.HeaderFields.Clear();
                        CustomFieldList.BodyFields.Clear();
                    }
                }

                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedModel"));
            }
        }

        public String SelectedCustomFormat
        {
            get { return selectedCustomFormat; }
            set
            {
                selectedCustomFormat = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedCustomFormat"));
            }
        }

        public String CustomFormatName
        {
            get { return customFormatName; }
            set
            {
                customFormatName = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomFormatName"));
            }
        }

        public ObservableCollection<CustomField> FullHeaderFieldsList 
        {
            get { return fullHeaderFieldsList; }
            set
            {
                fullHeaderFieldsList = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("FullHeaderFieldsList"));
            }
        }

        public CustomField SelectedHeaderField
        {
            get { return selectedHeaderField; }
            set
            {
                selectedHeaderField = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedHeaderField"));
            }
        }

        public ObservableCollection<CustomField> CustomHeaderFieldsList 
        {
            get { return customHeaderFieldsList; }
            set
            {
                customHeaderFieldsList = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomHeaderFieldsList"));
            }
        }

        public ObservableCollection<CustomField> FullBodyFieldsList 
        {
            get { return fullBodyFieldsList; }
            set
            {
                fullBodyFieldsList = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("FullBodyFieldsList"));
            }
        }

        public CustomField SelectedBodyField
        {
            get { return selectedBodyField; }
            set
            {
                selectedBodyField = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedBodyField"));
            }
        }

        public ObservableCollection<CustomField> CustomBodyFieldsList 
        {
            get { return customBodyFieldsList; }
            set
            {
                customBodyFieldsList = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomBodyFieldsList"));
            }
        }

        public CustomCsvFormat CustomFieldList 
        {
            get { return customFieldList; }
            set 
            { 
                customFieldList = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomFieldList"));
            }
        }

        /// <summary>
        /// Built on first read and the same instance returned afterwards; the other two command
        /// properties follow the same pattern.
        /// </summary>
        public CsvFormatEditCreateFormatCommand CreateButtonCommand 
        {
            get
            {
                if (createButtonCommand == null)
                {
                    createButtonCommand = new CsvFormatEditCreateFormatCommand(this);
                }

                return createButtonCommand;
            }
        }
        public CsvFormatEditDeleteFormatCommand DeleteButtonCommand
        {
            get
            {
                if (deleteButtonCommand == null)
                {
                    deleteButtonCommand = new CsvFormatEditDeleteFormatCommand(this);
                }

                return deleteButtonCommand;
            }
        }
        public CsvFormatEditSaveFormatCommand SaveButtonCommand
        {
            get
            {
                if (saveButtonCommand == null)
                {
                    saveButtonCommand = new CsvFormatEditSaveFormatCommand(this);
                }

                return saveButtonCommand;
            }
        }
        /// <summary>
        /// Set to false only after a successful save in this class; it raises no change
        /// notification.
        /// </summary>
        public bool FormatNeedsSaving
        {
            get;
            set;
        }

        /// <summary>
        /// Inserts the current SelectedHeaderField, whatever it is, into both lists at the same
        /// position; index must be valid for both, from 0 up to their count.
        /// </summary>
        public void InsertCustomHeaderField(int index)
        {
            CustomFieldList.HeaderFields.Insert(index, SelectedHeaderField);
            CustomHeaderFieldsList.Insert(index, SelectedHeaderField);

            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CustomHeaderFieldsList"));
        }

        /// <summary>
        /// Removes the same position from both lists so they stay aligned; the index must exist in
        /// both.
        /// </summary>
        public void RemoveCustomHeaderField(int customHeaderIndex)
        {
            CustomFieldList.HeaderFields.RemoveAt(customHeaderIndex);
            CustomHeaderFieldsList.RemoveAt(customHeaderIndex);

            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CustomHeaderFieldsList"));
        }

        /// <summary>
        /// Body counterpart of InsertCustomHeaderField, using SelectedBodyField and the body lists.
        /// </summary>
        public void InsertCustomBodyField(int index)
        {
            CustomFieldList.BodyFields.Insert(index, SelectedBodyField);
            CustomBodyFieldsList.Insert(index, SelectedBodyField);

            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CustomBodyFieldsList"));
        }

        public void RemoveCustomBodyField(int customBodyIndex)
        {
            CustomFieldList.BodyFields.RemoveAt(customBodyIndex);
            CustomBodyFieldsList.RemoveAt(customBodyIndex);

            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CustomBodyFieldsList"));
        }

        /// <summary>
        /// Tell the ViewModel to order the CustomCsv class to create a new Format file.
        /// </summary>
        internal void CreateFormat()
        {
            // Any exception from the check, the write or the re-read is swallowed, leaving
            // CustomFormats as it was.
            try
            {
                // Names are compared ignoring case, so with "Report" already listed, "report"
                // creates nothing; null or empty names are also skipped.
                if (CustomFormatName != null && CustomFormatName.Length > 0 && !CustomFormats.Contains(CustomFormatName, StringComparer.OrdinalIgnoreCase))
                {
                    // A new format starts as a default CustomCsvFormat with no chosen fields, not
                    // as a copy of the one being edited.
                    CustomCsvFormat customCsvFormat = new CustomCsvFormat();
                    CustomCsv.WriteCustomCsvFormat(CustomFormatName, customCsvFormat);

                    string[] customFormatStrings = CustomCsv.GetCustomCsvFormats();
                    CustomFormats = new ObservableCollection<string>(customFormatStrings);
                }
            }
            catch { }
        }

        /// <summary>
        /// The format is read into the existing CustomFieldList object, whose fields are then
        /// copied into fresh bound collections.
        /// </summary>
        internal void LoadSelectedFormat(string selectedItem)
        {
            CustomCsv.ReadCustomCsvFormat(selectedItem, CustomFieldList);
            CustomHeaderFieldsList = new ObservableCollection<CustomField>(CustomFieldList.HeaderFields);
            CustomBodyFieldsList = new ObservableCollection<CustomField>(CustomFieldList.BodyFields);
            // Set last, after CustomFieldList.Model already holds the read model, so the
            // SelectedModel setter refills only the catalogues and does not clear the fields just
            // loaded.
            SelectedModel = CustomFieldList.Model;
        }

        internal void DeleteFormat()
        {
            // Null or empty selection shows a prompt and deletes nothing.
            if (SelectedCustomFormat == null || SelectedCustomFormat == String.Empty)
            {
                MessageBox.Show(UiStrings.SelectFormatFile, UiStrings.Delete, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Only Yes deletes; No and Cancel both leave the file and the list unchanged.
            if (MessageBox.Show(string.Format(UiStrings.DeleteFormat, SelectedCustomFormat), "Delete", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                CustomCsv.DeleteCustomCsvFormat(SelectedCustomFormat);
                // The name list is read again so the deleted format disappears from the bound
                // collection.
                string[] customFormatStrings = CustomCsv.GetCustomCsvFormats();
                CustomFormats = new ObservableCollection<string>(customFormatStrings);
            }
        }

        internal void SaveFormat()
        {
            // Same guard as DeleteFormat: nothing is written without a selected format name.
            if (SelectedCustomFormat == null || SelectedCustomFormat == String.Empty)
            {
                MessageBox.Show(UiStrings.SelectFormatFile, UiStrings.Save, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (MessageBox.Show(String.Format(UiStrings.SaveFormat, SelectedCustomFormat), UiStrings.Save, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Copies the current model into the format so the saved file records the model the
                // fields were picked from.
                CustomFieldList.Model = SelectedModel;
                // Any result other than Ok shows an error and returns, leaving FormatNeedsSaving
                // as it was.
                if (CustomCsv.WriteCustomCsvFormat(SelectedCustomFormat, CustomFieldList) != CustomCsv.Result.Ok)
                {
                    MessageBox.Show(UiStrings.ErrorWriting, UiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                FormatNeedsSaving = false;
            }
        }
    }
}
