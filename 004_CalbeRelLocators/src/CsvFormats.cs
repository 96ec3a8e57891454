using System.Collections.Generic;

namespace CalbeRel.Locators {
  /// <summary>
  /// Describes custom CSV file format,
  /// contains names of the file fields to be used
  /// inside data file lines parser.
  /// </summary>
  public class CustomCsvFormat {
    /// <summary>
    /// List of field names to be parsed from Header section.
    /// Order of names should match to the order of fields in Header.
    /// </summary>
    public List<CustomField> headerFields = new List<CustomField>();
    /// <summary>
    /// List of field names to be parsed from Body section.
    /// Order of names should match to the order of fields in Body.
    /// </summary>
    public List<CustomField> bodyFields = new List<CustomField>();

    /// <summary>
    /// Comma is the default; set separator to use another delimiter.
    /// </summary>
    public CustomCsvFormat() {
      separator = ",";
    }

    /// <summary>
    /// Field separator character to be used
    /// i.e. "," or "\t"
    /// default = ","
    /// </summary>
    public string separator { get; set; }
  }

  /// <summary>
  /// Maps a fixed internal name to the label the file actually uses, so the parser can find fields
  /// under custom headings.
  /// </summary>
  public class CustomField {
    /// <summary>
    /// Unified name for the CSV file field
    /// i. e. "longitude"
    /// </summary>
    public string name { get; set; }

    /// <summary>
    /// Customized name(label) for the CSV file field
    /// </summary>
    public string label { get; set; }

    public CustomField() {}
    /// <summary>
    /// Either value may be null here; nothing is checked.
    /// </summary>
    public CustomField(string fieldName, string fieldLabel) {
      this.name = fieldName;
      this.label = fieldLabel;
    }
  }
}
