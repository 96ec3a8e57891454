/*
 * Command that takes the PasswordBox given as the command parameter, reads its Password text and
 * passes that text to the CalMasterTab view model's Login.
 */
using Selmedex.ViewModels;
using System.Windows.Controls;

namespace Selmedex.Commands
{
    public class CalMasterTabLoginCommand : RelayCommand<CalMasterTabViewModel>
    {
        public CalMasterTabLoginCommand(CalMasterTabViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            PasswordBox passwordBox = parameter as PasswordBox;
            Model.Login(passwordBox.Password);
        }
    }
} // End Namespace.
