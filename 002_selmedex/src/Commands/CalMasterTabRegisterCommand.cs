/*
 * Command that opens the registration window through the CalMasterTab view model, and ignores the
 * command parameter.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CalMasterTabRegisterCommand : RelayCommand<CalMasterTabViewModel>
    {
        public CalMasterTabRegisterCommand(CalMasterTabViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.ShowRegistrationWindow();
        }
    }
}// End Namespace.
