/*
 * Maps a locator mode, given either as the Mode enum or as text, to a KML colour string. Both
 * overloads cover the same seven modes and read the same static Colour field for each, so changing
 * one field changes both paths. Any mode that matches no case returns the fallback string set at
 * the start of each method.
 */
namespace CalbeRel.LocatorUtils
{
    using System;

    public class LocatorModeColours
    {
        /// <summary>
        /// Values outside the seven named members, such as an integer cast to Mode, fall to default
        /// and return the fallback.
        /// </summary>
        public static string getKmlColourString(Mode mode)
        {
            string t_colour = "FF000000";

            switch (mode)
            {
                case Mode.Power:
                    t_colour = PowerColour.toKmlString();
                    break;
                case Mode.Radio:
                    t_colour = RadioColour.toKmlString();
                    break;
                case Mode.F8kHz:
                    t_colour = F8kHzColour.toKmlString();
                    break;
                case Mode.F33kHz:
                    t_colour = F33kHzColour.toKmlString();
                    break;
                case Mode.Auto:
                    t_colour = AutoColour.toKmlString();
                    break;
                case Mode.F512Hz:
                    t_colour = F512HzColour.toKmlString();
                    break;
                case Mode.F640Hz:
                    t_colour = F640HzColour.toKmlString();
                    break;
                default:
                    break;
            }

            return (t_colour);
        }

        /// <summary>
        /// ToUpper makes matching case-insensitive, so "power" and "Power" both pick PowerColour.
        /// Frequency modes are matched without the F prefix, for example "8kHz". A null mode throws
        /// on the ToUpper call.
        /// </summary>
        public static string getKmlColourString(string mode)
        {
            string t_colour = "FF000000";

            switch (mode.ToUpper())
            {
                case "POWER":
                    t_colour = PowerColour.toKmlString();
                    break;
                case "RADIO":
                    t_colour = RadioColour.toKmlString();
                    break;
                case "8KHZ":
                    t_colour = F8kHzColour.toKmlString();
                    break;
                case "33KHZ":
                    t_colour = F33kHzColour.toKmlString();
                    break;
                case "AUTO":
                    t_colour = AutoColour.toKmlString();
                    break;
                case "512HZ":
                    t_colour = F512HzColour.toKmlString();
                    break;
                case "640HZ":
                    t_colour = F640HzColour.toKmlString();
                    break;
                default:
                    break;
            }

            return (t_colour);
        }


        /// <summary>
        /// The fields are static and not readonly, so reassigning one changes the colour for every
        /// later call to either overload.
        /// </summary>
        private static Colour PowerColour = new Colour(255,255,0,20);
        private static Colour RadioColour = new Colour(255,128,0,255);
        private static Colour F8kHzColour = new Colour(255, 255, 120, 20);
        private static Colour F33kHzColour = new Colour(255, 0, 240, 20);
        private static Colour AutoColour = new Colour(255,0,0,255);
        private static Colour F512HzColour = new Colour(255, 20,120,240);
        private static Colour F640HzColour = new Colour(255,255,240,20);

        /// <summary>
        /// Member order sets the underlying values, from Power as 0 to F640Hz as 6, so reordering
        /// changes what a cast integer selects.
        /// </summary>
        public enum Mode
        {
            Power,
            Radio,
            F8kHz,
            F33kHz,
            Auto,
            F512Hz,
            F640Hz
        }
    }
}
