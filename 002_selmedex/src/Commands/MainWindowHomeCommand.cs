using Selmedex.Commands;
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class MainWindowHomeCommand : RelayCommand<MainWindowViewModel>
    {
        public MainWindowHomeCommand(MainWindowViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            // Home selects the manage-device tab, the same tab the manage-device menu command
            // selects, by passing the enum value as an int.
            Model.SelectTab((int)MainWindowViewModel.eTab.TAB_MANAGE_DEVICE);
        }
    }
} // End Namespace.
