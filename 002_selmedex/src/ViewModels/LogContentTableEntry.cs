/*
 * Holds the displayed values of one log record as bindable properties, in two groups: one named
 * with an ISeries prefix and one with an I2 suffix. Every setter stores the value and then raises
 * PropertyChanged with that property's own name, so a bound grid cell refreshes. There is no
 * equality check, so assigning the same value again still raises the event. All string fields
 * start as empty strings and the two battery fields start at zero, so a fresh row shows blanks
 * rather than null.
 */
using System.ComponentModel;

namespace Selmedex.ViewModels
{
	/// <summary>
	/// A table row whose columns bind by property name, which is why each setter passes its own
	/// exact name as the PropertyChangedEventArgs string; renaming a property without changing that
	/// string silently stops its cell from updating.
	/// </summary>
	public class LogContentTableEntry : INotifyPropertyChanged
	{
		/// <summary>
		/// Backing fields for the ISeries group; each is read and written only through the matching
		/// ISeries property below.
		/// </summary>
		private string timeISeries = string.Empty;
		private string dateISeries = string.Empty;
		private string calDueISeries = string.Empty;
		/// <summary>
		/// Battery is the only numeric field in this group, so its column binds to an int while the
		/// rest are text; it starts at 0 rather than empty.
		/// </summary>
		private int batteryISeries = 0;
		private string estISeries = string.Empty;
		private string modeISeries  = string.Empty;
		private string signalISeries  = string.Empty;
		private string hazardISeries  = string.Empty;
		private string unitISeries  = string.Empty;
		private string lineSondeModeISeries  = string.Empty;
		private string depthISeries  = string.Empty;
		private string latitudeISeries  = string.Empty;
		private string longitudeISeries = string.Empty;

		/// <summary>
		/// Backing fields for the I2 group, kept apart from the ISeries fields so one row type can
		/// carry either kind of record, with the unused group left at its defaults.
		/// </summary>
		private string dateI2 = string.Empty;
		private string calDueDateI2 = string.Empty;
		private string healthCheckI2 = string.Empty;
		/// <summary>
		/// Like batteryISeries, the one int in the I2 group; it starts at 0.
		/// </summary>
		private int batteryI2 = 0;
		private string detectionModeI2 = string.Empty;
		private string faultCodeI2 = string.Empty;
		private string hazardI2 = string.Empty;
		private string swingAlertI2 = string.Empty;
		private string locatorScaleI2 = string.Empty;
		private string numericScaleI2 = string.Empty;
		private string depthI2 = string.Empty;
		private string currentI2 = string.Empty;
		private string depthDetectionTypeModeI2 = string.Empty;
		private string latitudeI2 = string.Empty;
		private string longitudeI2 = string.Empty;
		private string numberOfSatellitesI2 = string.Empty;
		private string pointOfInterestI2 = string.Empty;



		/// <summary>
		/// Raised synchronously by each setter on whatever thread performs the assignment; it is
		/// null until something subscribes, hence the null-conditional Invoke in every setter.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
	
		/// <summary>
		/// Every property follows the same pattern: return the field, or assign the field and
		/// notify with a name that must match the property name exactly for bindings to refresh.
		/// </summary>
		public string	ISeriesTime														{ get { return timeISeries; } set { timeISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesTime")); } }
		public string	ISeriesDate 													{ get { return dateISeries; }	set { dateISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesDate")); } }
		public string	ISeriesCalDue 												{ get { return calDueISeries; } set { calDueISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesCalDue")); } }
		public string	ISeriesEST														{ get { return estISeries; } set { estISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesEST")); } }
		/// <summary>
		/// Declared after ISeriesEST although its field comes before estISeries; only the names
		/// matter for binding, so the declaration order has no effect.
		/// </summary>
		public int		ISeriesBattery												{ get { return batteryISeries; } set { batteryISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesBattery")); } }
		public string	ISeriesMode														{ get { return modeISeries; } set { modeISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesMode")); } }
		public string	ISeriesSignal													{ get { return signalISeries; }	set { signalISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesSignal")); } }
		public string	ISeriesHazard													{ get { return hazardISeries; } set { hazardISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesHazard")); } }
		public string	ISeriesUnit														{ get { return unitISeries; } set { unitISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesUnit")); } }
		public string	ISeriesLineSondeMode									{ get { return lineSondeModeISeries; } set { lineSondeModeISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesLineSondeMode")); } }
		public string	ISeriesDepth													{ get { return depthISeries; }	set { depthISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesDepth")); } }
		public string	ISeriesLatitude												{ get { return latitudeISeries; } set { latitudeISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesLatitude")); } }
		public string	ISeriesLongitude											{ get { return longitudeISeries; }	set { longitudeISeries = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ISeriesLongitude")); } }
											
		/// <summary>
		/// I2 properties use the suffix form (DateI2) where the other group uses a prefix
		/// (ISeriesDate); bindings must use these names exactly as written.
		/// </summary>
		public string	DateI2																{ get { return dateI2; } set { dateI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateI2")); } }
		public string	CalDueDateI2													{ get { return calDueDateI2; }	set { calDueDateI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalDueDateI2")); } }
		public string HealthCheckI2														{ get { return healthCheckI2; } set { healthCheckI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HealthCheckI2")); } }
		/// <summary>
		/// Battery for the I2 group is an int, so a blank value cannot be shown; a row with no
		/// battery value shows 0.
		/// </summary>
		public int BatteryI2																{ get { return batteryI2; } set { batteryI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BatteryI2")); } }
		public string	DetectionModeI2												{ get { return detectionModeI2; }	set { detectionModeI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DetectionModeI2")); } }
		public string FaultCodeI2															{ get { return faultCodeI2; } set { faultCodeI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FaultCodeI2")); } }
		public string	HazardI2															{ get { return hazardI2; }	set { hazardI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HazardI2")); } }
		public string	SwingAlertI2													{ get { return swingAlertI2; }	set { swingAlertI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SwingAlertI2")); } }
		public string	LocatorScaleI2												{ get { return locatorScaleI2; } set { locatorScaleI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LocatorScaleI2")); } }
		public string	NumericScaleI2												{ get { return numericScaleI2; }	set { numericScaleI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NumericScaleI2")); } }
		public string	DepthI2																{ get { return depthI2; }	set { depthI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DepthI2")); } }
		public string	CurrentI2															{ get { return currentI2; }	set { currentI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentI2")); } }
		public string	DepthDetectionTypeModeI2							{ get { return depthDetectionTypeModeI2; }	set { depthDetectionTypeModeI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DepthDetectionTypeModeI2")); } }
		public string	LatitudeI2														{ get { return latitudeI2; } set { latitudeI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LatitudeI2")); } }
		public string	LongitudeI2														{ get { return longitudeI2; }	set { longitudeI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LongitudeI2")); } }
		public string	NumberOfSatellitesI2									{ get { return numberOfSatellitesI2; }	set { numberOfSatellitesI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NumberOfSatellitesI2")); } }
		/// <summary>
		/// Last I2 property; a new column needs a field, a property and a notification string that
		/// matches the property name.
		/// </summary>
		public string	PointOfInterestI2											{ get { return pointOfInterestI2; }	set { pointOfInterestI2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PointOfInterestI2")); } }
	}
}
