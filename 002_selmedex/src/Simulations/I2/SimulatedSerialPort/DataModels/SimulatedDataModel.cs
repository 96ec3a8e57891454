/*
 * Groups the four simulated device data models into one object, each created by the constructor
 * and replaceable through its setter. SimulationController reads Inventory fields directly and
 * hands protocol messages to the Inventory, Configuration, Calibration or Logging handler. Logging
 * is typed by its interface and starts as a SimulatedLoggingDataModel.
 */
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Calibration;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Inventory;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging.Simulations;
using Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels
{
    public class SimulatedDataModel
    {
        public SimulatedDataModel() {
            this.Inventory = new InventoryDataModel();
            this.Configuration = new ConfigurationDataModel();
            this.Logging = new SimulatedLoggingDataModel();
            this.Calibration = new CalibrationDataModel();
        }

        public InventoryDataModel Inventory { get; set; }
        public ConfigurationDataModel Configuration { get; set; }
        public ILoggingDataModel Logging { get; set; }
        public CalibrationDataModel Calibration { get; set; }
    }
}
