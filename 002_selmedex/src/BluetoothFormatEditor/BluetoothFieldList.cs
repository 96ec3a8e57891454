/*
 * Builds a new CustomBluetoothFormat holding every field code known here, each paired with a
 * readable label, with a comma separator. Each call returns a fresh object, so callers can edit
 * its Fields list without touching other copies.
 */
using System;

namespace Selmedex.BluetoothFormatEditor
{
    public class BluetoothFieldList
    {
        public static CustomBluetoothFormat GetFullFieldList()
        {
            CustomBluetoothFormat format = new CustomBluetoothFormat();

            format.Separator = ",";
            // The order of these calls is the output order: ConvertToLocatorFormatString joins
            // names in list order, so the first three entries give "DV,SN,SV".
            format.Fields.Add(new CustomBluetoothField("DV", "Short Device Name"));
            format.Fields.Add(new CustomBluetoothField("SN", "Serial Number"));
            format.Fields.Add(new CustomBluetoothField("SV", "Software Version"));
            format.Fields.Add(new CustomBluetoothField("TM", "Time"));
            format.Fields.Add(new CustomBluetoothField("DT", "Date"));
            format.Fields.Add(new CustomBluetoothField("CM", "Cal Remaining"));
            format.Fields.Add(new CustomBluetoothField("ST", "Self Test Result"));
            format.Fields.Add(new CustomBluetoothField("BT", "Battery Status"));
            format.Fields.Add(new CustomBluetoothField("MD", "Mode"));
            format.Fields.Add(new CustomBluetoothField("SS", "Signal Strength"));
            format.Fields.Add(new CustomBluetoothField("UM", "Units of Measurement"));
            format.Fields.Add(new CustomBluetoothField("DP", "Depth"));
            format.Fields.Add(new CustomBluetoothField("NP", "Numeric Peak"));
            format.Fields.Add(new CustomBluetoothField("UT", "Utility Type (Line/Sonde)"));
            format.Fields.Add(new CustomBluetoothField("PI", "Point of Interest"));
            format.Fields.Add(new CustomBluetoothField("MA", "Induced Current in mA"));

            return format;
        }
    }
}
