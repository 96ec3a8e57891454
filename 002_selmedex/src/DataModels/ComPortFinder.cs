/*
 * Finds serial port names by asking WMI for Plug and Play devices whose Name contains a filter
 * text, then taking the text inside the parentheses of each device's Caption. The list overload
 * repeats that search for each filter and joins the results. GetSingleComPort uses the
 * single-filter search and picks a port only when exactly one device matches.
 */
using Selmedex.DataModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;

namespace Selmedex.DataModels
{
    public class ComPortFinder : IComPortFinder
    {
        public List<string> GetPortsFromRegistry(string filter)
        {
            List<string> comportNames = new List<string>();
            // search the registry for the com port
            string safeFilter = (filter ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            string query = string.Format("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%{0}%'", safeFilter);
            SelectQuery searchQuery = new SelectQuery(query);
            ManagementObjectSearcher searchProcedure = new ManagementObjectSearcher(searchQuery);

            try
            {
                ManagementObjectCollection portnames = searchProcedure.Get();
                if (portnames.Count <= 0)
                    return comportNames;

                // get the name of the port from the registry
                foreach (ManagementObject key in portnames)
                {
                    string value = key.GetPropertyValue("Caption").ToString();
                    try
                    {
                        // For a caption such as "USB Serial Device (COM5)", pFrom points just
                        // after '(' and pTo just before ')', so the substring is COM5. Without a
                        // ')' the length goes negative, Substring throws, and that device is
                        // skipped.
                        int pFrom = value.IndexOf('(') + 1;
                        int pTo = value.IndexOf(')') - 1;
                        string substring = value.Substring(pFrom, pTo - pFrom + 1);
                        comportNames.Add(substring);
                    }
                    catch
                    {
                        // string didn't contain the parenthesis.
                    }
                }
            }
            catch (Exception ex)
            {
                // A WMI failure is shown in a message box instead of being thrown, and the caller
                // still gets the names collected before it.
                MessageBox.Show("Error finding COM port:" + Environment.NewLine + ex.Message + Environment.NewLine + ex.InnerException?.ToString());
            }
            return comportNames;
        }
        public List<string> GetPortsFromRegistry(List<string> filters)
        {
            List<string> comports = new List<string>();

            // Results are appended in filter order, and duplicates are kept when a device matches
            // more than one filter.
            foreach (string f in filters)
            {
                List<string> p = GetPortsFromRegistry(f);
                foreach (string s in p)
                {
                    comports.Add(s);
                }
            }
            return comports;
        }
        /// <summary>
        /// comport is written only when exactly one port matches and is otherwise left as passed
        /// in. The returned count lets the caller tell none, one and several matches apart.
        /// </summary>
        public int GetSingleComPort(ref string comport, string searchString)
        {
            List<string> comPortNames = GetPortsFromRegistry(searchString);
            if (comPortNames.Count == 1)
            {
                // get the port number ready for connecting
                comport = comPortNames[0];
            }

            return comPortNames.Count;
        }
    }
}
