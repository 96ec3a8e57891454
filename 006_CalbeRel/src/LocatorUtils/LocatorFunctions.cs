namespace CalbeRel.LocatorUtils
{
    using System;

    public class LocatorFunctions
    {
        /// <summary>
        /// Should convert degrees decimal format to NMEA format
        /// </summary>
        /// <param name="degrees">Input in degrees (decimal format)</param>
        /// <returns>Output in NMEA format</returns>
        /// <remarks>Per specification, NMEA format is ddmm.mmmmm</remarks>
        public static double degreesToNmea(double? degrees)
        {
            double t_deg;
            double t_dec;
            bool negative = false;

            // A null input returns 0, which cannot be told apart from a real zero coordinate.
            if (degrees == null)
            {
                return (0);
            }
            double t_nmea;
            if (degrees < 0)
            {
                negative = true;
                degrees *= -1;
            }

            // Sign is removed first so Floor truncates toward zero; flooring a negative value
            // would take the next lower whole degree.
            t_deg = Math.Floor((double)(degrees));
            t_dec = (double)(degrees - t_deg);
            
            // Whole degrees move to the hundreds and the fraction becomes minutes, e.g. 12.5 gives
            // 12*100 + 0.5*60 = 1230.
            t_nmea = (t_deg * 100) + (t_dec * 60);

            // Sign is restored last, so -12.5 gives -1230.
            if (negative)
            {
                t_nmea *= -1;
            }

            return (t_nmea);
        }

        /// <summary>
        /// Should convert NMEA format to degrees decimal
        /// </summary>
        /// <param name="nmea">Input in NMEA format</param>
        /// <returns>Output in degrees (decimal format)</returns>
        /// <remarks>Per specification, NMEA format is ddmm.mmmmm</remarks>
        public static double nmeaTodegrees(double? nmea)
        {
            double t_deg;
            double t_dec;
            bool negative = false;

            if (nmea == null)
            {
                return (0);
            }
            double t_value;
            if (nmea < 0)
            {
                negative = true;
                nmea *= -1;
            }

            // Dividing by 100 and flooring splits off the degrees, e.g. 1230 gives 12 degrees and
            // 30 minutes.
            t_deg = Math.Floor((double)(nmea / 100));
            t_dec = (double)(nmea-(t_deg*100));
            
            // Minutes are turned into a fraction of a degree, e.g. 12 + 30/60 = 12.5.
            t_value = t_deg + (t_dec / 60);

            if (negative)
            {
                t_value *= -1;
            }

            return (t_value);
        }
    }
}
