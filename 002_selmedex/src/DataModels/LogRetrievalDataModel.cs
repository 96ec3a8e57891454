using Selmedex.Data;
using System;
using System.ComponentModel;
using System.Data.SQLite;

namespace Selmedex.DataModels
{
    /// <summary>
    /// The data model for the I2 or I3 Locator Log Tab
    /// </summary>
    public class LogRetrievalDataModel : INotifyPropertyChanged
    {
        private bool importInProgress = false;
        private int overallDownloadProgress = 0;
        /// <summary>
        /// This folder is the starting point for the folder dialog and is replaced by the folder
        /// the user picks.
        /// </summary>
        private string folderName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\SelmeDexShield\LogFiles\";

        /// <summary>
        /// Default constructor
        /// </summary>
        public LogRetrievalDataModel()
        {
        }

        /// <summary>
        /// Raised when one of the properties in the I2 or I3 datamodel changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Is the current Import From Folder operation ongoing?
        /// </summary>
        public bool ImportInProgress
        {
            get
            {
                return importInProgress;
            }
            private set
            {
                importInProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImportInProgress"));
            }
        }

        /// <summary>
        /// The percentage complete for the current Import From Folder operation
        /// </summary>
        public int OverallDownloadProgress
        {
            get => overallDownloadProgress;
            set
            {
                overallDownloadProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OverallDownloadProgress"));
            }
        }

        /// <summary>
        /// Sends all the CSV files in a folder to the database
        /// </summary>
        /// <param name="culture">The culture info of the PC sending the information</param>
        public void ImportFolderToDatabase(System.Globalization.CultureInfo culture)
        {
            // The chosen folder is written back into folderName by ref, so the next import starts
            // from the same place.
            bool folderPicked = FolderBrowser.ShowDialogue(ref folderName, false);
            if (folderPicked == true)
            {
                // The import runs on its own thread so the UI stays responsive; the property
                // change events are raised from that thread.
                System.Threading.Thread theThread = new System.Threading.Thread(SendFolderToDb);
                theThread.Start(culture);
            }
        }

        /// <summary>
        /// Sends the selected folder (containing CSV files) to the database
        /// </summary>
        /// <param name="culture">The PC culture</param>
        public void SendFolderToDb(object culture)
        {
            // The success and failure counts are only tallied here and are not reported.
            int successCount = 0;
            int failureCount = 0;
            int count = 0;
            ImportInProgress = true;

            // Only files with a .CSV extension are read, and subfolders are not searched.
            string[] files = System.IO.Directory.GetFiles(folderName + "\\", "*.CSV");
            int totalfiles = files.Length;
            foreach(string file in files)
            {
                if (DataInterface.ImportCsvFileToDatabase(file, culture as System.Globalization.CultureInfo))
                {
                    successCount++;
                }
                else
                {
                    failureCount++;
                }
                count++;
                // For example, 3 of 8 files gives 300 / 8 = 37 percent. The loop body never runs
                // for an empty folder, so there is no division by zero.
                OverallDownloadProgress = ((count * 100) / totalfiles);
            }
            // Progress goes back to 0 when the import finishes, so the bar does not stay at 100.
            OverallDownloadProgress = 0;
            ImportInProgress = false;
        }
    }
}
