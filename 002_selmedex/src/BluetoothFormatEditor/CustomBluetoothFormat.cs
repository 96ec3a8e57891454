using System.Collections.Generic;

namespace Selmedex.BluetoothFormatEditor
{
    /// <summary>
    /// Standard .NET class standing for custom csv format.
    /// </summary>
    /// <seealso cref="Selmedex.BluetoothFormatEditor.CustomBluetoothFormat" />
    public class CustomBluetoothFormat
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomBluetoothFormat"/> class.
        /// </summary>
        public CustomBluetoothFormat()
        {
            Separator = ",";
            Fields = new List<CustomBluetoothField>();
        }
        /// <summary>
        /// Gets or sets the separator.
        /// </summary>
        /// <value>
        /// The separator.
        /// </value>
        public string Separator { get; set; }
        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        /// <value>
        /// The fields.
        /// </value>
        public List<CustomBluetoothField> Fields { get; set; }

        /// <summary>
        /// Creates the locator string format based on the custom CSV format.
        /// That string then can be used in command protocol.
        /// </summary>
        /// <returns></returns>
        public string ConvertToLocatorFormatString()
        {
            string format = string.Empty;
            // With no fields this loop is skipped and the indexing below throws, so at least one
            // field is required; with DV and SN and "," the result is "DV,SN".
            for (int i = 0; i < Fields.Count - 1; i++)
            {
                format += Fields[i].Name + Separator;
            }
            format += Fields[Fields.Count - 1].Name;
            return format;
        }
    }
}
