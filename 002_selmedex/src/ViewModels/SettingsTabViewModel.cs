/*
 * Backs the settings tab, whose two commands import a chosen CSV file or a folder into the
 * database through DeviceController. The culture passed with each import comes only from
 * CultureInfo messages received through the mediator, so it stays null until such a message
 * arrives.
 */
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Selmedex.ViewModels.Interfaces;
using Selmedex.Commands;
using Selmedex.DataModels;
using Selmedex.ViewModels.Mediator;
using System.Globalization;

namespace Selmedex.ViewModels
{
    public class SettingsTabViewModel : BaseColleague, IColleague, ISettingsTabViewModel
    {
        private DeviceController dataModel;

        private ImportFolderToDatabaseCommand<ISettingsTabViewModel> importFolderButtonCommand;
        private ImportFileToDatabaseCommand<ISettingsTabViewModel> importFileButtonCommand;
        private CultureInfo culture;

        public SettingsTabViewModel(DeviceController model, IMediator mediator) : base(mediator)
        {
            dataModel = model;
        }

        public ImportFolderToDatabaseCommand<ISettingsTabViewModel> ImportFolderButtonCommand
        {
            get
            {
                // Each command is created on first read, and the same instance is returned
                // afterwards.
                if (importFolderButtonCommand == null)
                {
                    importFolderButtonCommand = new ImportFolderToDatabaseCommand<ISettingsTabViewModel>(this);
                }

                return importFolderButtonCommand;
            }
        }

        public ImportFileToDatabaseCommand<ISettingsTabViewModel> ImportFileButtonCommand
        {
            get
            {
                if (importFileButtonCommand == null)
                {
                    importFileButtonCommand = new ImportFileToDatabaseCommand<ISettingsTabViewModel>(this);
                }

                return importFileButtonCommand;
            }
        }

        public void ImportFolderToDatabase()
        {
            dataModel.ImportFolderToDatabase(culture);
        }

        public void ImportFileToDatabase()
        {
            // "*.csv" is shown as the starting file name in the dialog.
            string fileName = "*.csv";
            // No dialog opens while an import is already in progress.
            if (dataModel.ImportInProgress)
                return;

            // On success the dialog writes the chosen path back into fileName, which then names
            // the file to import.
            if (! GetOpenFileName(ref fileName, "*.csv", "Text documents (.csv)|*.csv"))
                return;

            dataModel.ImportFileToDatabase(fileName, culture);
            
        }
        /// <summary>
        /// Returns true only when the dialog is confirmed; fileName is changed only in that case
        /// and otherwise keeps its value.
        /// </summary>
        public bool GetOpenFileName (ref string fileName, string extension, string filter)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                FileName = fileName,
                DefaultExt = extension,
                Filter = filter
            };

            bool? result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, and both null and false count as cancelled.
            if ((result == false) || (result == null))
                return false;

            fileName = dlg.FileName;

            return true;
        }

        /// <summary>
        /// Messages other than a CultureInfo are ignored, and a later culture replaces the earlier
        /// one.
        /// </summary>
        public void Receive(object msg)
        {
            if (msg is CultureInfo)
            {
                culture = msg as CultureInfo;
            }
        }
    }
}
