/*
 * Command that calls the CalMasterTab view model's ShowForgotDetailsWindow whenever it executes,
 * and ignores the command parameter.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CalMasterTabForgotDetailsCommand : RelayCommand<CalMasterTabViewModel>
    {
         public CalMasterTabForgotDetailsCommand(CalMasterTabViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.ShowForgotDetailsWindow();
        }
    }
} // End Namespace.
