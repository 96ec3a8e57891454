/*
 * Holds one custom CSV format: a model name that defaults to "None", and header and body field
 * lists that both start empty.
 */
using Selmedex.Csv;
using System.Collections.Generic;

namespace Selmedex.CsvExporting
{
    public class CustomCsvFormat
    {
        public CustomCsvFormat()
        {
            this.HeaderFields = new List<CustomField>();
            this.BodyFields = new List<CustomField>();
            this.Model = "None";
        }

        public string Model { get; set; }
        public List<CustomField> HeaderFields { get; set; }
        public List<CustomField> BodyFields { get; set; }
    }
}
