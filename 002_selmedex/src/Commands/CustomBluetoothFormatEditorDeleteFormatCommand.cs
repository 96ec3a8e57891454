/*
 * Command that asks the custom Bluetooth format editor view model to delete a format, and ignores
 * the parameter passed by the binding.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CustomBluetoothFormatEditorDeleteFormatCommand : RelayCommand<CustomBluetoothFormatEditorViewModel>
    {
        public CustomBluetoothFormatEditorDeleteFormatCommand(CustomBluetoothFormatEditorViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.DeleteFormat();
        }
    }
} // End Namespace.
