/*
 * Immutable value holding one logged map position with its mode, hazard flag, signal, unit, line
 * or sonde label and an optional depth. The constructor copies each argument into a get-only
 * property.
 */
using System;

namespace Selmedex.Reporting
{
    public struct MapPoint
    {
        public MapPoint(double lat, double lon, DateTime logDateTime, string mode, bool hazard, int signal, string unit, string lineOrSonde, double? depth)
        {
            Latitude = lat;
            Longitude = lon;
            LogDateTime = logDateTime;
            Mode = mode;
            Hazard = hazard;
            Signal = signal;
            Unit = unit;
            LineOrSonde = lineOrSonde;
            Depth = depth ;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public DateTime LogDateTime { get; }

        public string Mode { get; }

        public bool Hazard { get; }

        public int Signal { get; }

        public string Unit { get; }

        public string LineOrSonde { get; }

        /// <summary>
        /// Nullable, so a point can carry no depth reading.
        /// </summary>
        public double? Depth { get; }
    }
}
