namespace CalbeRel.Locators.I2
{
    /// <summary>Holds a sample of the current environment for calibration by a service.</summary>
    public class CalibrationCapture
    {
        ///<summary>Frequencies available to the I2.</summary>
        public enum Frequency
        {
            /// <summary>
            /// None marks a capture with no frequency chosen and is the default for the field.
            /// </summary>
            None,
            f450,
            f540,
            f30k,
            f8k,
            f33k,
            f512,
            f640,
            f131k
        };

        /// <summary>Provides alternate calibration curves.</summary>
        public enum SaturationMode
        {
            /// <summary>
            /// Normal and Saturated choose which pair of line constants in ModeCalibrationConstants
            /// applies.
            /// </summary>
            Normal,
            Saturated
        };

        /// <summary>Capture frequency.</summary>
        public CalibrationCapture.Frequency frequency = CalibrationCapture.Frequency.None;

        /// <summary>Helmholtz switch setting.</summary>
        public int helmholtzSwitch = 0;
            
        /// <summary>Top aerial reading.</summary> 
        public double top = 0.0;
      
        /// <summary>Bottom aerial reading.</summary>
        public double bottom = 0.0;
         
        /// <summary>Top / bottom ratio.</summary>
        public double ratio = 0.0;

        /// <summary>Calibration curve.</summary>
        public SaturationMode satMode = SaturationMode.Normal;

        /// <summary>Ceate a new I2 calibration capture.</summary>
        /// <param name="freq">Capture frequency.</param>
        /// <param name="mode">Normal or Saturated.</param>
        /// <param name="switchPos">Active Helmholtz switch.</param>
        public CalibrationCapture(Frequency freq, SaturationMode mode, int switchPos)
        {
            // Top, bottom and ratio stay at 0.0 until the caller fills them in; the ratio is never
            // computed here from top and bottom.
            frequency = freq;
            helmholtzSwitch = switchPos;
            satMode = mode;
        }

        /// <summary>Simple x,y coordinates.</summary>
        public class Point
        {
            /// <summary>
            /// Fields are public with a parameterless constructor so XmlSerializer can round-trip a
            /// Point.
            /// </summary>
            public double x = 0.0;
            public double y = 0.0;

            ///<summary>Empty constructor required for XML </summary>
            public Point()
            {
            }

            /// <summary>Constructor with coordinates.</summary>
            public Point(double xcoord, double ycoord)
            {
                x = xcoord;
                y = ycoord;
            }
        }

    }
}
