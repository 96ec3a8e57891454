/*
 * Device management tab contract: text properties for the device's identity, software versions and
 * owner contact details, three bools for the hazard strike choice, and commands for connect,
 * firmware update and settings update. Connect, UpdateFile and UpdateAlertSettings are the
 * matching actions, and PropertyChanged with OnPropertyChanged serves data binding.
 */
using CalbeRel.Locators.I2;
using Selmedex.Enumerations;
using System.ComponentModel;

namespace Selmedex.ViewModels.Interfaces
{
    public interface IManageDeviceTabViewModel
    {
        event PropertyChangedEventHandler PropertyChanged;

        string AvailableFirmwareVersion { get; set; }
        string BluetoothName { get; set; }
        Commands.ManageDeviceTabConnectCommand ConnectButtonCommand { get; }
        string Device { get; set; }
        string EmailAddress { get; set; }

        /// <summary>
        /// Three bools, one for each hazard strike distance, so each choice can be bound on its
        /// own.
        /// </summary>
        bool HazardStrikeOff { get; set; }
        bool HazardStrikePointFiveMetre { get; set; }
        bool HazardStrikePointThreeMetre { get; set; }
        string Owner { get; set; }
        string SerialNumber { get; set; }
        string SoftwareVersion { get; set; }
        string Telephone { get; set; }
        Commands.ManageDeviceTabUpdateFirmwareCommand UpdateFirmwareButtonCommand { get; }
        Commands.ManageDeviceTabUpdateSettingsCommand UpdateSettingsButtonCommand { get; }
        string Url { get; set; }
        string User { get; set; }

        void Connect();
        void OnPropertyChanged(string propertyName);
        void UpdateFile();
        void UpdateAlertSettings();
        
    }
}
