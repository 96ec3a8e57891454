/*
 * Joins the ToString text of each service log into one bracketed, comma-separated string: an empty
 * list gives "[]" and a single log gives "[x]" with no comma.
 */
using CalbeRel.Locators.I2.Csv;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Inventory;
using System.Collections.Generic;

namespace Selmedex.Simulations.I2.DataModels.Inventory
{
    public class ServiceLogsFormatter
    {
        public string GetFormattedString(List<ServiceLog> logs) {
            string str = "[";
            if (logs.Count > 0)
            {
                for (int i = 0; i < logs.Count - 1; i++)
                {
                    str += logs[i].ToString() + ",";
                }
                str += logs[logs.Count - 1].ToString();
            }
            str += "]";
            return str;
        }
    }
}
