/*
 * Command that turns the view model's two hazard strike flags into one HazardStrike value, then
 * sends that value with the swing alert flag to UpdateAlertSettings.
 */
using Selmedex.Models.DDLocator.Configuration;
using Selmedex.ViewModels;
using System.Windows;

namespace Selmedex.Commands
{
    public class ManageDeviceTabUpdateAlertSettingsCommand : RelayCommand<ManageDeviceTabViewModel>
    {
        public ManageDeviceTabUpdateAlertSettingsCommand(ManageDeviceTabViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            HazardStrike selectedHazardStrikeDistance;
            // The half-metre flag is tested first, so it wins when both flags are true. When
            // neither is true the value falls back to ZERO_METRE.
            if (Model.HazardStrikePointFiveMetre == true)
            {
                selectedHazardStrikeDistance = HazardStrike.POINT_FIVE_METRE;
            }
            else if (Model.HazardStrikePointThreeMetre == true)
            {
                selectedHazardStrikeDistance = HazardStrike.POINT_THREE_METRE;
            }
            else
            {
                selectedHazardStrikeDistance = HazardStrike.ZERO_METRE;
            }

            Model.UpdateAlertSettings(Model.SwingAlert, selectedHazardStrikeDistance);
        }
    }
} // End Namespace.
