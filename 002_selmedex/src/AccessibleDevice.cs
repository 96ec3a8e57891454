/*
 * Holds what the application knows about one reachable device: its kind, how it is connected, the
 * serial port or Bluetooth name used to reach it, and identity and status values kept as strings.
 * CopyTo transfers these values onto another instance.
 */
using Selmedex.DataModels;

namespace Selmedex
{
    public class AccessibleDevice
    {
        public enum DeviceType
        {
            /// <summary>
            /// NONE is 0, which is the value a new instance holds until a type is set.
            /// </summary>
            NONE = 0,
            IS,
            DD,
            DA
        };

        public enum ConnectionType
        {
            NONE = 0,
            BT,
            USB
        };

        public DeviceType DevType { get; set; }
        public ConnectionType ConnType { get; set; }
        public string SerialPort { get; set; }
        public string BtName { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public string CalDue { get; set; }
        public string BatteryLevel { get; set; }
        public string Id { get; set; }
        public string SystemTime { get; set; }
        public string HealthCheckDate { get; set; }

        /// <summary>
        /// Copy device properties to other object 
        /// </summary>
        /// <param name="dev"></param>
        public void CopyTo(AccessibleDevice dev)
        {
            // Id is not copied, so the target keeps its own Id and takes every other property from
            // this instance.
            dev.DevType = DevType;
            dev.ConnType = ConnType;
            dev.SerialPort = SerialPort;
            dev.BtName = BtName;
            dev.Model = Model;
            dev.SerialNumber = SerialNumber;
            dev.SoftwareVersion = SoftwareVersion;
            dev.CalDue = CalDue;
            dev.BatteryLevel = BatteryLevel;            
            dev.SystemTime = SystemTime;
            dev.HealthCheckDate = HealthCheckDate;
        }
    }

}
