/*
 * Command that asks the custom shield editor view model to create a new format, and ignores the
 * command parameter.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CustomShieldEditorCreateFormatCommand : RelayCommand<CustomShieldEditorViewModel>
    {
        public CustomShieldEditorCreateFormatCommand(CustomShieldEditorViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.CreateFormat();
        }
    }
} // End Namespace.
