/*
 * Command that tells the custom shield editor view model to save the format, and ignores the
 * command parameter.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CustomShieldEditorSaveFormatCommand : RelayCommand<CustomShieldEditorViewModel>
    {
        public CustomShieldEditorSaveFormatCommand(CustomShieldEditorViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.SaveFormat();
        }
    }
} // End Namespace.
