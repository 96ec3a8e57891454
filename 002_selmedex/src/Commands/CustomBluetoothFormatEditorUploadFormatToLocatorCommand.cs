/*
 * Command that closes the Bluetooth format editor through its CloseAction and then sets
 * UploadActionSelected to true, so the flag changes only after CloseAction has returned.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CustomBluetoothFormatEditorUploadFormatToLocatorCommand : RelayCommand<CustomBluetoothFormatEditorViewModel>
    {
        public CustomBluetoothFormatEditorUploadFormatToLocatorCommand(CustomBluetoothFormatEditorViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.CloseAction();
            Model.UploadActionSelected = true;
        }
    }
} // End Namespace.
