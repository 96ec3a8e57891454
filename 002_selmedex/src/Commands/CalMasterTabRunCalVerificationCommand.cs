/*
 * Command that asks the CalMasterTab view model to run calibration verification, and ignores
 * whatever parameter the binding passes.
 */
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class CalMasterTabRunCalVerificationCommand : RelayCommand<CalMasterTabViewModel>
    {
        public CalMasterTabRunCalVerificationCommand(CalMasterTabViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.RunCalibrationVerification();
        }
    }
} // End Namespace.
