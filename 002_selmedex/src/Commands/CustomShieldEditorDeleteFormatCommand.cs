/*
 * Command that asks the custom shield editor view model to delete a format, and ignores the
 * command parameter.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CustomShieldEditorDeleteFormatCommand : RelayCommand<CustomShieldEditorViewModel>
    {
        public CustomShieldEditorDeleteFormatCommand(CustomShieldEditorViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.DeleteFormat();
        }
    }
} // End Namespace.
