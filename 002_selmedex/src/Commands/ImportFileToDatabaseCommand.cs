/*
 * Generic command that calls ImportFileToDatabase on its model if the model implements
 * ISettingsTabViewModel, and otherwise if it implements IRetrieveLogsViewModel. A model of any
 * other type makes execution do nothing.
 */
using Selmedex.ViewModels;
using Selmedex.ViewModels.Interfaces;

namespace Selmedex.Commands
{
    public class ImportFileToDatabaseCommand<T> : RelayCommand<T>
    {
        public ImportFileToDatabaseCommand(T model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            if ((Model as ISettingsTabViewModel) != null)
            {
                (Model as ISettingsTabViewModel).ImportFileToDatabase();
            }
            else if ((Model as IRetrieveLogsViewModel) != null)
            {
                (Model as IRetrieveLogsViewModel).ImportFileToDatabase();
            }
        }
    }
} // End Namespace.
