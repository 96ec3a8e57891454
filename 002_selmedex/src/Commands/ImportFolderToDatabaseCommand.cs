/*
 * Generic command that asks its model to import a folder into the database, choosing the call by
 * which view-model interface the model implements.
 */
using Selmedex.ViewModels.Interfaces;

namespace Selmedex.Commands
{
    public class ImportFolderToDatabaseCommand<T> : RelayCommand<T>
    {
        public ImportFolderToDatabaseCommand(T model)
            : base(model)
        {
        }
        public override void Execute(object parameter)
        {
            // The settings interface is checked first; a model that implements neither does
            // nothing.
            if (Model is ISettingsTabViewModel)
            {
                (Model as ISettingsTabViewModel).ImportFolderToDatabase();
            }
            else if (Model is IRetrieveLogsViewModel)
            {
                (Model as IRetrieveLogsViewModel).ImportFolderToDatabase();
            }
        }
    }
}
