/*
 * Log retrieval contract: commands and methods to import a file or folder into the database, enter
 * download mode, download or abort, and search for logs on one date or across a date range.
 */
using Selmedex.DataModels;
using Selmedex.Enumerations;
using System;
using System.ComponentModel;

namespace Selmedex.ViewModels.Interfaces
{
    public interface IRetrieveLogsViewModel
    {
        event PropertyChangedEventHandler PropertyChanged;

        Commands.ImportFolderToDatabaseCommand<IRetrieveLogsViewModel> ImportFolderButtonCommand { get; }
        Commands.ImportFileToDatabaseCommand<IRetrieveLogsViewModel> ImportFileButtonCommand { get; }

        void ImportFolderToDatabase();
        void ImportFileToDatabase();

        void EnterDownloadMode();
        void AbortDownload();
        void DownloadLogs();
        /// <summary>
        /// selectedDate is nullable, so callers may pass no date.
        /// </summary>
        void SearchForLogFilesOnDate(Nullable<DateTime> selectedDate);
        void SearchForLogsInDateRange();
    }
}
