/*
 * Immutable value holding one logged map position for the I2 format. It stores the detection mode
 * and frequency, the hazard as text, two integer scales, the unit, the depth detection type and an
 * optional depth. The constructor copies each argument into a matching get-only property, so a
 * value cannot change after it is built.
 */
using System;

namespace Selmedex.Reporting
{
    public struct MapPointI2
    {
        public MapPointI2(double lat, double lon, DateTime logDateTime, string detectionMode, string detectionFrequency, string hazard, int locatorScale, int numericScale, string unit, string depthDetectionTypeMode, double? depth)
        {
            Latitude = lat;
            Longitude = lon;
            LogDateTime = logDateTime;
            DetectionMode = detectionMode;
            DetectionFrequency = detectionFrequency;
            Hazard = hazard;
            LocatorScale = locatorScale;
            NumericScale = numericScale;
            Unit = unit;
            DepthDetectionTypeMode = depthDetectionTypeMode;
            Depth = depth;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public DateTime LogDateTime { get; }

        public string DetectionMode { get; }

        public string DetectionFrequency { get; }

        public string Hazard { get; }

        public int LocatorScale { get; }

        public int NumericScale { get; }

        public string Unit { get; }

        public string DepthDetectionTypeMode { get; }

        /// <summary>
        /// Nullable, so a point can carry no depth reading.
        /// </summary>
        public double? Depth { get; }
    }
}
