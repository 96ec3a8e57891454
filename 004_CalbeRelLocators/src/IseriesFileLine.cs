using System;

namespace CalbeRel.Locators {
  /// <summary>
  /// One parsed line of the instrument log; the nullable fields stay null when a line does not
  /// carry them.
  /// </summary>
  public class IseriesFileLine {
    /// <summary>
    /// Time and date taken from the beginning of the line of the CSV file.
    /// </summary>
    public DateTime logDateTime { get; set; }

    /// <summary>
    /// Months left before calibration is due.
    /// </summary>
    public int calDueMonths { get; set; }

    /// <summary>
    /// Estimate Performed Date: date of the last performed calibration.
    /// </summary>
    public string estPerformed { get; set; }

    /// <summary>
    /// Power Level: shows estimate of remaining battery level, in percent.
    /// </summary>
    public int batteryLevel { get; set; }

    /// <summary>
    /// Mode: name of the current operational mode.
    /// </summary>
    public string mode { get; set; }

    /// <summary>
    /// Frequency: operating frequency in kHz or Hz if mode is Power.
    /// </summary>
    public int signal { get; set; }

    /// <summary>
    /// Hazardous: is this operation dangerous.
    /// </summary>
    public bool hazard { get; set; }

    /// <summary>
    /// Unit ID: Identifier of the unit as given by the user, limited to 10 characters.
    /// </summary>
    public string unit { get; set; }

    /// <summary>
    /// Line or Transmitter ID: identifier of the line or transmitter as given by user.
    /// </summary>
    public string lineOrSonde { get; set; }

    /// <summary>
    /// Depth: depth in meters or feet (def: m).
    /// </summary>
    public double? depth { get; set; }

    /// <summary>
    /// Latitude: latitude in decimal degrees (def: dd.dddd).
    /// </summary>
    public double? latitude { get; set; }

    /// <summary>
    /// Longitude: longitude in decimal degrees (def: ddd.dddd).
    /// </summary>
    public double? longitude { get; set; }
  }
}
