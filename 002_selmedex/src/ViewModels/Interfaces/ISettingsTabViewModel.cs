/*
 * Settings tab contract with the same file and folder database import pair, its commands typed on
 * this interface.
 */
using Selmedex.Commands;
namespace Selmedex.ViewModels.Interfaces
{
    public interface ISettingsTabViewModel
    {
        ImportFolderToDatabaseCommand<ISettingsTabViewModel> ImportFolderButtonCommand { get; }
        ImportFileToDatabaseCommand<ISettingsTabViewModel> ImportFileButtonCommand { get; }

        void ImportFolderToDatabase();
        void ImportFileToDatabase();
    }
}
