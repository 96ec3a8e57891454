namespace Selmedex.BluetoothFormatEditor
{
    /// <summary>
    /// Read-only data structure for the custom csv field storage.
    /// </summary>
    public struct CustomBluetoothField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomBluetoothField"/> struct.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="fieldLabel">The field label.</param>
        public CustomBluetoothField(string fieldName, string fieldLabel)
        {
            // The struct can't change once built, so editing a field means replacing it in the
            // list.
            Name = fieldName;
            Label = fieldLabel;
        }
        /// <summary>
        /// Gets the name of the field.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        public string Name { get; }
        /// <summary>
        /// Gets the field label.
        /// </summary>
        /// <value>
        /// The field label.
        /// </value>
        public string Label { get; }
    }
}
