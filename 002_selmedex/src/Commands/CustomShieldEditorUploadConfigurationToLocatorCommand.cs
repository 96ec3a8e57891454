/*
 * Command that closes the custom shield editor through its CloseAction and then sets
 * UploadActionSelected to true, in that order.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CustomShieldEditorUploadConfigurationToLocatorCommand : RelayCommand<CustomShieldEditorViewModel>
    {
        public CustomShieldEditorUploadConfigurationToLocatorCommand(CustomShieldEditorViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.CloseAction();
            Model.UploadActionSelected = true;
        }
    }
} // End Namespace.
