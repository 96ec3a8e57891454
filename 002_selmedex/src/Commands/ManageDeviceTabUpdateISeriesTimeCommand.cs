/*
 * Command that asks the manage-device view model to update the I-Series date and time, and ignores
 * its parameter.
 */
using System.Windows;
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class ManageDeviceTabUpdateISeriesTimeCommand: RelayCommand<ManageDeviceTabViewModel>
    { 
        public ManageDeviceTabUpdateISeriesTimeCommand(ManageDeviceTabViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            Model.UpdateISeriesDateTime();
        }
        
    }
} // End namespace.
