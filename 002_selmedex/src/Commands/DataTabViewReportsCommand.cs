/*
 * Command that switches the data tab view model to its reports view, and ignores the command
 * parameter.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class DataTabViewReportsCommand : RelayCommand<DataTabViewModel>
    {
        public DataTabViewReportsCommand(DataTabViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.SwitchToReportsView();
        }
    }
} // End Namespace.
