namespace CalbeRel.LocatorUtils
{
    using System;

    /// <summary>
    /// An ARGB colour, written for KML as AABBGGRR hex.
    /// </summary>
    public class Colour
    {
        private int a, r, g, b;

        public Colour(int a, int r, int g, int b)
        {
            this.a = a;
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public string toKmlString()
        {
            return (String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", a, b, g, r));
        }
    }
}
