/*
 * Command that asks the custom Bluetooth format editor view model to create a format, and ignores
 * the parameter passed by the binding.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CustomBluetoothFormatEditorCreateFormatCommand : RelayCommand<CustomBluetoothFormatEditorViewModel>
    {
        public CustomBluetoothFormatEditorCreateFormatCommand(CustomBluetoothFormatEditorViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.CreateFormat();
        }
    }
} // End Namespace.
