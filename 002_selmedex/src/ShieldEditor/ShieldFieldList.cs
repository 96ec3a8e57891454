namespace Selmedex.ShieldEditor
{
    public class ShieldFieldList
    {
        /// <summary>
        /// This is the master list the editor picks fields from. A new locator field must be added
        /// here to become selectable.
        /// </summary>
        public static CustomShieldFormat GetFullFieldList()
        {
            // don't forget to add it here if adding a new display format

            CustomShieldFormat returnValue = new CustomShieldFormat {Separator = ","};

            returnValue.Fields.Add(new CustomShieldField("RTC", "Real Time Clock"));
            returnValue.Fields.Add(new CustomShieldField("CAL", "Calibration Date"));
            
            return returnValue;
        }
    }
}
