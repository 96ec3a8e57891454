/*
 * Command that asks the custom Bluetooth format editor view model to save the format, and ignores
 * the parameter passed by the binding.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CustomBluetoothFormatEditorSaveFormatCommand : RelayCommand<CustomBluetoothFormatEditorViewModel>
    {
        public CustomBluetoothFormatEditorSaveFormatCommand(CustomBluetoothFormatEditorViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.SaveFormat();
        }
    }
} // End Namespace.
