/*
 * Immutable pairing of a field's internal name with the heading label shown for it in CSV field
 * lists.
 */
namespace Selmedex.Csv
{
    public struct CustomField
    {
        public CustomField(string fieldName, string fieldLabel)
        {
            Name = fieldName;
            Label = fieldLabel;
        }
        public string Name { get; }
        public string Label { get; }
    }
}
