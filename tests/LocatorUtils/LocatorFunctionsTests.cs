/*
 * Pins down the conversion between decimal degrees and NMEA ddmm.mm values, and the KML colour
 * strings of the locator modes.
 */
using CalbeRel.LocatorUtils;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests.LocatorUtils
{
    [TestClass]
    public class LocatorFunctionsTests
    {
        [TestMethod]
        public void DegreesAndNmeaConvertBothWaysKeepingTheSign()
        {
            Assert.AreEqual(1230.0, LocatorFunctions.degreesToNmea(12.5), 1e-9);
            // For example, 0.51 degrees is 30.6 minutes, so -51.51 gives 51 and 30.6 as -5130.6,
            // with the sign kept on the whole value.
            Assert.AreEqual(-5130.6, LocatorFunctions.degreesToNmea(-51.51), 1e-9);
            Assert.AreEqual(12.5, LocatorFunctions.nmeaTodegrees(1230), 1e-9);
            Assert.AreEqual(-51.51, LocatorFunctions.nmeaTodegrees(-5130.6), 1e-9);
            // A null input gives 0.
            Assert.AreEqual(0.0, LocatorFunctions.degreesToNmea(null));
        }

        [TestMethod]
        public void KmlColourIsWrittenAlphaBlueGreenRed()
        {
            Assert.AreEqual("FF1400FF", LocatorModeColours.getKmlColourString(LocatorModeColours.Mode.Power));
            // The mode can be given as the enum or as a name; here the lower-case "radio" is
            // accepted.
            Assert.AreEqual("FFFF0080", LocatorModeColours.getKmlColourString("radio"));
        }
    }
}
